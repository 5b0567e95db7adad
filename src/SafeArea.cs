/*
 * Fits this RectTransform's anchors to the screen safe area, optionally ignoring either axis.
 * OnEnable and every Update call UpdateSafeArea, which rewrites anchors only when the area differs
 * from the stored one. GetSafeArea returns Screen.safeArea, except in the editor with a simulated
 * device chosen. In that case it scales that device's stored normalized portrait or landscape rect
 * by the screen size.
 */
using UnityEngine;

public class SafeArea : MonoBehaviour
{
    Rect safeArea = new Rect(0, 0, 0, 0); // safeArea
    /// <summary>
    /// ignoreX defaults to true, so by default only vertical insets are applied.
    /// </summary>
    public bool ignoreX = true, ignoreY = false; // ignore axis

    /// <summary>
    /// 模拟器0:none, 1:真机分辨率 , 2:神贼6Max 真机分辨率
    /// </summary>
    public enum SimDevice
    {
        None,
        iPhoneX,
        iPhoneXsMax
    }

    /// <summary>
    /// Static, so one choice applies to every SafeArea in the editor.
    /// </summary>
    public static SimDevice Sim = SimDevice.None; //模拟器=选择机型

    // ### real NormalizedPosition of device [start point(x,y) + size(Width,Height)] ###
    static Rect[] NSA_iPhoneX = new Rect[]
    {
        new Rect(0f, 0f, 1f, 0.9458128f), //Portrait
        new Rect(0.054187194f, 0.056f, 0.89162564f, 0.944f) //Landscape
    };

    static Rect[] NSA_iPhoneXsMax = new Rect[]
    {
        new Rect(0f, 0f, 1f, 0.95089287f), //Portrait
        new Rect(0.04910714f, 0.050724637f, 0.90178573f, 0.9492754f) //Landscape
    };

    void Awake()
    {
    }


    void OnEnable()
    {
        UpdateSafeArea();
    }



    // Update is called once per frame
    void Update()
    {
        UpdateSafeArea();
    }



    protected Rect GetSafeArea()
    {
        Rect _safeArea = Screen.safeArea;
        // Editor Simulator Logic
        if (Application.isEditor && Sim != SimDevice.None)
        {
            //由模拟机型选择来使用
            Rect fakeView = new Rect(0, 0, Screen.width, Screen.height);

            switch (Sim)
            {
                case SimDevice.iPhoneX:
                    //分为横向 纵向
                    if (Screen.height > Screen.width)
                    {
                        fakeView = NSA_iPhoneX[0];
                    }
                    else
                    {
                        fakeView = NSA_iPhoneX[1];
                    }
                    break;
                case SimDevice.iPhoneXsMax:
                    if (Screen.height > Screen.width)
                    {
                        fakeView = NSA_iPhoneXsMax[0];
                    }
                    else
                    {
                        fakeView = NSA_iPhoneXsMax[1];
                    }
                    break;
                default:
                    break;
            }

            // Normalized to pixels; e.g. rect (0, 0, 1, 0.9) on a 1000x2000 screen gives (0, 0,
            // 1000, 1800).
            _safeArea = new Rect
            (
                Screen.width * fakeView.x,
                Screen.height * fakeView.y,
                Screen.width * fakeView.width,
                Screen.height * fakeView.height
            );

        }
        //设备真机安全区域：使用Screen.safeArea
        return _safeArea;
    }

    /// <summary>
    /// 更新安全区域：不会破坏背景，只破坏改变了尺寸的组件自身
    /// </summary>
    public void UpdateSafeArea()
    {
        Rect safeArea = GetSafeArea();

        // Skips a zero-size screen, which would divide by zero below.
        if (Screen.width == 0 || Screen.height == 0) return;

        if (safeArea != this.safeArea)
        {
            // Stores the area before the ignore adjustments, so the next comparison uses the raw
            // value.
            this.safeArea = safeArea;

            if (ignoreX)
            {
                safeArea.x = 0;
                safeArea.width = Screen.width;
            }
            if (ignoreY)
            {
                safeArea.y = 0;
                safeArea.height = Screen.height;
            }

            RectTransform rectTransform = transform as RectTransform;

            // Example on 1000x2000 with area y 0 and height 1800: anchorMin is (0, 0) and
            // anchorMax is (1, 0.9).
            Vector2 anchorMin = safeArea.position;
            Vector2 anchorMax = safeArea.position + safeArea.size;
            anchorMin.x /= Screen.width;
            anchorMin.y /= Screen.height;
            anchorMax.x /= Screen.width;
            anchorMax.y /= Screen.height;

            rectTransform.anchorMin = anchorMin;
            rectTransform.anchorMax = anchorMax;
        }
    }
}
