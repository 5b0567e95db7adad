/*
 * Scales this UI element uniformly so it fully covers its parent's rect. It starts from the width
 * ratio and switches to the height ratio if the width ratio leaves the height short.
 */
using UnityEngine;

public class BackgroundResizer : MonoBehaviour
{
    void Start()
    {
        RectTransform canvasRect = transform.parent.GetComponent<RectTransform>();
        RectTransform rectTransform = GetComponent<RectTransform>();

        Rect rect = canvasRect.rect;
        Vector2 sizeDelta = rectTransform.sizeDelta;

        float scale = rect.width / sizeDelta.x;
        // Example: parent 1920x1080 and element 1000x500 give a width scale of 1.92, which makes
        // the height 960. That is below 1080, so the scale becomes 2.16.
        if(sizeDelta.y * scale < rect.height)
        {
            scale = rect.height / sizeDelta.y;
        }
        rectTransform.localScale = new Vector3(scale, scale, 1);
    }
}
