/*
 * On click, shows the SceneManager scene named by target, or by this object's name when target is
 * null, hiding other scenes first. The listener is removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

public class SceneButton : MonoBehaviour
{
    Button button;

    public string target;

    void Awake()
    {
        button = GetComponent<Button>();
        button.onClick.AddListener(OnClick);
    }

    void OnClick()
    {
        SceneManager.Show(target == null ? gameObject.name : target, true);
    }

    void OnDestroy()
    {
        button.onClick.RemoveListener(OnClick);
        button = null;
    }
}
