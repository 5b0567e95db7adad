/*
 * Shows 3D panels as children of target, named name + "Panel3D", through a single instance stored
 * in Awake. ShowPanel3D can deactivate all children first, then either reactivates an existing
 * child or instantiates AssetManager.GetPanel3D(name). A newly created panel's MainlandPanel3D
 * becomes the one GetLevelScreenPoint queries. Clearing only deactivates children, so later shows
 * reuse them.
 */
using UnityEngine;
using UnityEngine.UI;

public class Panel3DManager : MonoBehaviour
{
    public Transform target;
    public MainlandPanel3D mainlandPanel3D; //用来获取等级小块的位置

    public static GameObject Show(string name, bool clear)
    {
        return instance.ShowPanel3D(name, clear);
    }

    /// <summary>
    /// 等级图块的位置点
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public static Vector2 GetLevelScreenPoint(int index)
    {
        // Unity's null check returns zero when no MainlandPanel3D is set or its object was
        // destroyed.
        if (!instance.mainlandPanel3D) return Vector2.zero;
        return instance.mainlandPanel3D.GetLevelScreenPoint(index);
    }

    public static void Clear()
    {
        instance.ClearPanel3Ds();
    }

    static Panel3DManager instance { get; set; }

    void Awake()
    {
        instance = this;

        // Falls back to this object's own transform.
        target = (target == null) ? transform : target;
    }

    /// <summary>
    /// 显示无限旋转
    /// </summary>
    /// <param name="name"></param>
    /// <param name="clear"></param>
    /// <returns></returns>
    public GameObject ShowPanel3D(string name, bool clear)
    {
        if (clear)
        {
            ClearPanel3Ds();
        }

        var panel3D = target.Find(name + "Panel3D");

        if (panel3D != null)
        {
            panel3D.gameObject.SetActive(true);
            return panel3D.gameObject;
        }

        var prefab = AssetManager.GetPanel3D(name);

        // Returns null and creates nothing when no prefab exists for the name.
        if (prefab == null) return null;

        panel3D = Instantiate(prefab, target, false).transform;
        panel3D.name = name + "Panel3D";
        // Reassigned only for new instances; reactivated panels leave the previous reference in
        // place.
        this.mainlandPanel3D = panel3D.GetComponent<MainlandPanel3D>();

        return panel3D.gameObject;
    }

    public void ClearPanel3Ds()
    {
        foreach (Transform child in target)
        {
            if (child.gameObject.activeSelf)
            {
                child.gameObject.SetActive(false);
            }
        }
    }

}
