/*
 * Static Show and Clear forward to the single PanelManager stored in Awake, so calling them
 * earlier throws. Panels live under target as name + "Panel". ShowPanel reactivates an existing
 * panel or instantiates AssetManager.GetPanel(name), and does nothing when no prefab exists.
 * Clearing deactivates children without destroying them.
 */
using UnityEngine;
using System;

public class PanelManager : MonoBehaviour
{
    /// <summary>
    /// Raised only by the static Clear, after panels are hidden; ShowPanel with clear set does not
    /// raise it.
    /// </summary>
    public static System.Action onClose;

    public Transform target;

    static PanelManager instance { get; set; }

    public static void Show(string name, bool clear)
    {
        instance.ShowPanel(name, clear);
    }

    public static void Clear()
    {
        instance.ClearPanels();

        if (onClose != null)
        {
            onClose.Invoke();
        }
    }

    void Awake()
    {
        instance = this;
        target = (target == null) ? transform : target;
    }

    /// <summary>
    /// 显示普通面板
    /// </summary>
    /// <param name="name"></param>
    /// <param name="clear"></param>
    public void ShowPanel(string name, bool clear)
    {
        if (clear)
        {
            ClearPanels();
        }

        // The lookup is by child name, so a second show of the same name reuses the first
        // instance.
        var panel = target.Find(name + "Panel");

        if (panel != null)
        {
            panel.gameObject.SetActive(true);
            return;
        }

        var prefab = AssetManager.GetPanel(name);

        if (prefab == null) return;

        panel = Instantiate(prefab, target, false).transform;
        panel.name = name + "Panel";
    }

    public void ClearPanels()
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
