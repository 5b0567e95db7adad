/*
 * Drives the main character figure: it loads the character model, loops an idle animation and
 * shows an effect when a motion is requested. Awake publishes the component through the static
 * instance and caches the word bubble and shadow, and Start spawns the model and puts it in the
 * idle state. SetMotion and PlayAnimation leave idle; Update either returns to SetIdle 1.4 seconds
 * after a timed motion or, while idle, plays animation 27 for a few seconds out of every nine.
 * Shadow pulses are DOTween loops that SetShadowScale stops and resets before it starts another.
 */
using DG.Tweening;
using UnityEngine;

[XLua.LuaCallCSharp(XLua.GenFlag.No)]
public class GameModel : MonoBehaviour {

    /// <summary>
    /// Gates the idle cycle in Update; only SetMotion and PlayAnimation clear it, and SetIdle sets
    /// it again.
    /// </summary>
    private bool isIdle = true;
    private Animator animator;
    private GameObject modelObj;

    private UISprite uiSprite;
    private UnityEngine.UI.Image imageBg;
    private UnityEngine.UI.Image image;
    /// <summary>
    /// True while the next idle event due is the switch to animation 27; false while waiting to
    /// switch back to 1.
    /// </summary>
    private bool isIdle_1 = true;
    private Transform shadowTrans;
    private bool isMagnify = true;
    private Vector3 originScale;
    private float cdTime;

    private bool isWordWaitIdle;
    private float waitCountTime;

    /// <summary>
    /// Awake runs before the first OnEnable, so shadowTrans and originScale are ready when OnEnable
    /// calls SetIdle.
    /// </summary>
    private void Awake() {
        instance = this;
        uiSprite = transform.GetComponent<UISprite>();
        imageBg = transform.Find("Bubble").GetComponent<UnityEngine.UI.Image>();
        image = transform.Find("Bubble/Word").GetComponent<UnityEngine.UI.Image>();
        shadowTrans = transform.Find("Shadow");
        originScale = shadowTrans.localScale;
    }

    void Start() {

        cdTime = 0;

        GameObject model = AssetManager.GetModel("Character/Character");
        modelObj = Instantiate(model, transform);
        // First sibling puts the model ahead of the bubble and shadow in the hierarchy.
        modelObj.transform.SetAsFirstSibling();
        animator = modelObj.GetComponent<Animator>();
        SetIdle();
    }

    public void ShowModel(bool isShow) {
        gameObject.SetActive(isShow);
    }

    private void OnEnable() {
        SetIdle();
    }

    /// <summary>
    /// Idle cycle example: from cdTime 0, animation 27 starts at 6 seconds and idle 1 returns at 9,
    /// when the timer restarts; SetIdle does not reset cdTime, so a cycle resumes where it left
    /// off.
    /// </summary>
    private void Update() {
        if (isIdle) {
            cdTime += (Time.deltaTime);
            if (cdTime >= 6f && isIdle_1) {
                if (modelObj != null) {
                    animator.SetInteger("animation", 27);
                }
                isIdle_1 = false;
            }
            else if (cdTime >= 9) {
                if (modelObj != null) {
                    animator.SetInteger("animation", 1);
                }
                cdTime = 0f;
                isIdle_1 = true;
            }
        }

        // Runs whether or not the model is idle, so a timed motion falls back to idle 1.4 seconds
        // after SetCountTime.
        if (isWordWaitIdle) {
            waitCountTime += (Time.deltaTime);
            if (waitCountTime >= 1.4f) {
                SetIdle();
                isWordWaitIdle = false;
            }
        }
    }

    public void SetIdle() {
        isIdle = true;
        if (modelObj != null) {
            animator.SetInteger("animation", 1);
        }
        // Index 1 matches no pulse case, so this only stops any pulse and restores the shadow's
        // original scale.
        SetShadowScale(1);
    }

    /// <summary>
    /// With no model yet, this only leaves idle and nothing brings it back except an outside
    /// SetIdle call.
    /// </summary>
    public void SetMotion(int index) {
        isIdle = false;
        if (modelObj != null) {
            // Hides any earlier bubble and cancels its pending return to idle before the new
            // motion is chosen.
            SetWordActive(false);
            isWordWaitIdle = false;
            // Only indexes 11, 5, 18 and 28 show a word sprite, play a sound and start the timed
            // return to idle; any other index stays out of idle until SetIdle is called.
            switch (index) {
                case 11:
                    SetWordActive(true);
                    image.sprite = uiSprite.sprites[0];
                    AudioPlayer.instance.Play("good", 1f);
                    SetCountTime();
                    break;
                case 5:
                    SetWordActive(true);
                    image.sprite = uiSprite.sprites[1];
                    AudioPlayer.instance.Play("cool", 1f);
                    SetCountTime();
                    break;
                case 18:
                    SetWordActive(true);
                    image.sprite = uiSprite.sprites[2];
                    AudioPlayer.instance.Play("great", 1f);
                    SetCountTime();
                    break;
                case 28:
                    SetWordActive(true);
                    image.sprite = uiSprite.sprites[3];
                    AudioPlayer.instance.Play("perfect", 1f);
                    SetCountTime();
                    break;
            }
            SetShadowScale(index);
            animator.SetInteger("animation", index);
        }
    }

    /// <summary>
    /// Unlike SetMotion, this leaves the bubble and shadow alone but still returns to idle after
    /// 1.4 seconds.
    /// </summary>
    public void PlayAnimation(int index) {
        isIdle = false;
        if (modelObj != null) {
            animator.SetInteger("animation", index);
        }
        SetCountTime();
    }

    /// <summary>
    /// Pulses use uniform scale from originScale.x. Example for 18: isMagnify true is flipped to
    /// false, so the shadow shrinks to 0.8x in 0.1 s and then alternates between full and 0.8x.
    /// </summary>
    private void SetShadowScale(int index) {
        shadowTrans.DOKill();
        shadowTrans.localScale = originScale;
        switch (index) {
            case 18:
                isMagnify = true;
                DoCircleScale(0.8f, 0.1f);
                break;
            // Setting false here means the first tween targets full size, which is already
            // current, so the shadow holds for 0.3 s before shrinking to 0.55x.
            case 28:
                isMagnify = false;
                DoCircleScale(0.55f, 0.3f);
                break;
            case 10:
                isMagnify = false;
                DoCircleScale(0.55f, 0.4f);
                break;
        }
    }

    /// <summary>
    /// Each completion starts the opposite tween, so the pulse repeats until DOKill in
    /// SetShadowScale stops it.
    /// </summary>
    private void DoCircleScale(float scale, float time) {
        isMagnify = !isMagnify;
        float scaleFloat = isMagnify ? originScale.x : originScale.x * scale;
        shadowTrans.DOScale(scaleFloat, time).OnComplete(() => {
            DoCircleScale(scale, time);
        });
    }

    private void SetWordActive(bool isActive) {

        imageBg.gameObject.SetActive(isActive);
        if (isActive) {
            SetImageTween();
        }
    }

    private void SetCountTime() {
        isWordWaitIdle = true;
        waitCountTime = 0f;
    }

    /// <summary>
    /// The rotation to zero works as a 0.6 second timer: the bubble pops in over 0.1 s, stays, then
    /// shrinks to zero over 0.1 s.
    /// </summary>
    private void SetImageTween() {
        Transform transformImageBg = imageBg.transform;
        transformImageBg.DOKill();
        transformImageBg.localScale = Vector3.zero;
        transformImageBg.DOScale(new Vector3(0.005f, 0.005f, -0.005f), 0.1f);
        transformImageBg.DORotate(Vector3.zero, 0.6f).OnComplete(() => {
            imageBg.transform.DOScale(0f, 0.1f);
        });
    }

    public static GameModel instance { get; private set; }
}
