/*
 * On click, calls PanelManager.Clear, which deactivates every active panel and then raises
 * onClose. The listener is removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelClose : MonoBehaviour
{
    Button button;

    void Awake()
    {
        button = GetComponent<Button>();
        button.onClick.AddListener(OnClick);
    }

    void OnClick()
    {
        PanelManager.Clear();
    }

    void OnDestroy()
    {
        button.onClick.RemoveListener(OnClick);
        button = null;
    }
}
