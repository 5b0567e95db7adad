/*
 * Shows the character model on the result screen with the same idle loop as the main model: after
 * 6 idle seconds it plays animation 27, and at 9 seconds it returns to animation 1 and restarts
 * the timer. It has no word bubble, shadow or motion calls. The only way back into idle is
 * SetIdle, which OnEnable also calls.
 */
using UnityEngine;

public class GameModelResult : MonoBehaviour {

    private bool isIdle = true;
    private Animator animator;
    private GameObject modelObj;

    private bool isIdle_1 = true;
    private float cdTime;

    void Start() {

        cdTime = 0;
        GameObject model = AssetManager.GetModel("Character/Character");
        modelObj = Instantiate(model, transform);
        modelObj.transform.SetAsFirstSibling();
        animator = modelObj.GetComponent<Animator>();
        SetIdle();
    }

    /// <summary>
    /// On the first enable the model is not spawned yet, so only the idle flag is set; Start
    /// applies the animation.
    /// </summary>
    private void OnEnable() {
        SetIdle();
    }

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
                cdTime = 0;
                isIdle_1 = true;
            }
        }
    }

    public void SetIdle() {
        isIdle = true;
        if (modelObj != null) {
            animator.SetInteger("animation", 1);
        }
    }
}
