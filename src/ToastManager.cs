/*
 * Shows short-lived text toasts. Awake registers the newest instance as the static target of Show.
 * Each toast is a prefab copy, parented under target, that slides up, fades and destroys itself.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

[XLua.LuaCallCSharp(XLua.GenFlag.No)]
public class ToastManager : MonoBehaviour
{
    public Transform target;
    public GameObject prefab;

    private static ToastManager instance
    {
        get;
        set;
    }

    public static void Show(string message)
    {
        instance.ShowToast(message);
    }

    void Awake()
    {
        instance = this;

        target = (target == null) ? this.transform : target;
    }

    public void ShowToast(string message)
    {
        GameObject toast = Instantiate(prefab);
        var rect = toast.GetComponent<RectTransform>();
        var text = toast.GetComponentInChildren<Text>();
        rect.SetParent(target.transform, false);
        // Timeline: the toast rises to y 600 over 0.2 s, moves to 700 from 1.5 s, and fades its
        // image and text from 1.65 s. The text fade's completion destroys the toast at about 1.75
        // s.
        rect.DOAnchorPosY(600, 0.2f);
        rect.GetComponent<Image>().DOFade(0, 0.1f).SetDelay(1.65f);
        rect.DOAnchorPosY(700, 0.2f).SetDelay(1.5f);
        text.text = message;
        text.DOFade(0, 0.1f).SetDelay(1.65f).OnComplete(() =>
        {
            DestroyImmediate(toast);
        });
    }
}
