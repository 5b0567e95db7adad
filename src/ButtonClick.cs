/*
 * Plays the click sound on every press of the attached Button. When animate is on, it also pulses
 * the scale up to 1.2 and back over two 0.08 s yoyo loops. A non-null clicking tween blocks new
 * pulses until OnComplete clears it.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class ButtonClick : MonoBehaviour
{
    public bool animate = true;

    Button button;

    Tweener clicking;

    void Awake()
    {
        button = GetComponent<Button>();
        button.onClick.AddListener(OnClick);
    }

    public void OnClick()
    {
        AudioPlayer.instance.PlayButtonClick();

        if(!animate || clicking != null)
        {
            return;
        }
        clicking = transform.DOScale(new Vector3(1.2f, 1.2f, 1f), 0.08f).SetLoops(2, LoopType.Yoyo).OnComplete
        (
            () => 
            {
                clicking = null;
            }
        );
    }

    void OnDestroy()
    {
        button.onClick.RemoveListener(OnClick);
        button = null;
    }
}
