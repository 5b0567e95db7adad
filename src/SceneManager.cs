/*
 * Lua-callable static Show and Clear forward to the single SceneManager stored in Awake. Scenes
 * live under target as name + "Scene". ShowScene optionally deactivates all children, then
 * reactivates an existing scene of that name or instantiates AssetManager.GetScene(name), doing
 * nothing without a prefab. Nothing is destroyed, and unlike PanelManager no close event is
 * raised.
 */
using UnityEngine;
using XLua;

[LuaCallCSharp(GenFlag.No)]

public class SceneManager : MonoBehaviour
{
    public Transform target;

    static SceneManager instance { get; set; }

    public static void Show(string name, bool clear)
    {
        instance.ShowScene(name, clear);
    }

    public static void Clear()
    {
        instance.ClearScenes();
    }

    void Awake()
    {
        instance = this;
        target = (target == null) ? transform : target;
    }

    /// <summary>
    /// 窗口只能存在一个实例
    /// </summary>
    /// <param name="name"></param>
    public void ShowScene(string name, bool clear)
    {
        if (clear)
        {
            ClearScenes();
        }

        //SceneState 实例
        var scene = target.Find(name + "Scene");
        //如果有实例 那么设置为ture
        if (scene != null)
        {
            // Reusing the existing child keeps a single instance per name.
            scene.gameObject.SetActive(true);
            return;
        }
        //加载prefab 将一切转换为uGUI的方式
        var prefab = AssetManager.GetScene(name);

        if (prefab == null) return;

        scene = Instantiate(prefab, target, false).transform;
        scene.name = name + "Scene";

    }

    public void ClearScenes()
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
