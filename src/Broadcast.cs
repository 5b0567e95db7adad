/*
 * Scrolls a row of pooled message items leftward, then releases them and calls a finish callback.
 * Show is static, callable from Lua, and starts ShowBroadcast on the single instance stored in
 * Awake. ShowBroadcast builds one item per message and widens each to its text after a frame. It
 * then shows the background and places the row at its start position. From then on, Update moves
 * the row left each frame until it reaches endPos, and MoveOver hides the background, returns the
 * items to the pool and fires the callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using XLua;



/// <summary>
/// 广播是在系统3D UI下的 识图 ，很无聊的一个设计，甚至可以说是蛋疼的设计
/// </summary>
[LuaCallCSharp(GenFlag.No)]
public class Broadcast : MonoBehaviour
{
    #region Field
    /// <summary>
    /// Scroll speed in anchored-position units per second.
    /// </summary>
    public float sensitivity = 150;

    /// <summary>
    /// Assigned in Awake; Show dereferences it, so calling Show before any Broadcast has awoken
    /// throws.
    /// </summary>
    static Broadcast instance { get; set; }
    /// <summary>
    /// Pooled items of the current broadcast; MoveOver releases them all and empties the list.
    /// </summary>
    List<GameObject> prefabs = new List<GameObject>();

    public RectTransform foregroundLayer;
    public GameObject bgImage;

    public Action finishCallBack;

    public RectTransform target;

    Vector2 endPos;
    Vector2 currentPos;
    bool isStart = false;

    #endregion

    #region Call LuaFunction
    public static void Show(string[] messages, Action finishCallBack)
    {
        instance.StartCoroutine(instance.ShowBroadcast(messages, finishCallBack));
    }
    #endregion

    #region Unity_Function


    // Use this for initialization
    private void Awake()
    {

        instance = this;
    }
    // Update is called once per frame
    void Update()
    {
        if(isStart){
            float t = sensitivity * Time.deltaTime;
            currentPos.x -= t;
            target.anchoredPosition = currentPos;

            // Stops within 1 unit of endPos or once past it, because a large frame step can jump
            // over the tolerance window.
            if(IsEqual(endPos.x,currentPos.x,1) || currentPos.x <= endPos.x){
                MoveOver();
            }
        }
    }
    #endregion

    void MoveOver(){
        bgImage.SetActive(false);
        isStart = false;
        foreach(var go in prefabs){
            GameObjectPool.Instance.ReleaseObject(go);
        }
        prefabs.Clear();

        // The callback is cleared after the call, so it fires once per broadcast.
        if(finishCallBack != null){
            finishCallBack();
        }
        finishCallBack = null;
    }

    bool IsEqual(float a, float b,float epsilon = 1f)
    {
        if (a >= b - epsilon && a <= b + epsilon)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// 生成背景lays
    /// </summary>
    public IEnumerator ShowBroadcast(string[] messages, Action finishCallBack)
    {
        // Overwrites any callback stored by an earlier call.
        this.finishCallBack = finishCallBack;

        foreach (var msg in messages)
        {
            GameObject go = GameObjectPool.Instance.GetPrefabToGame("Prefab/Common/Broadcast", Vector2.zero, Vector2.zero, this.target);
            RectTransform broadcast = go.transform.GetComponent<RectTransform>();

            Text message = broadcast.Find("messageText").GetComponent<Text>();
            message.text = msg;
            var messageRect = message.GetComponent<RectTransform>();
            yield return new WaitForEndOfFrame();
            // Reads the text rect only after the end-of-frame wait, then sets the item width to
            // that text width plus 10.
            broadcast.sizeDelta = new Vector2(messageRect.sizeDelta.x + 10, broadcast.sizeDelta.y);
            prefabs.Add(go);
        }
        yield return new WaitForEndOfFrame();

        bgImage.SetActive(true);
        //开始播放
        isStart = true;
        // endPos.x is the negative of the row's scaled width; for example, width 600 at scale 1
        // stops the row at x = -600.
        endPos = new Vector2(-this.target.sizeDelta.x * this.target.localScale.x, this.target.sizeDelta.y);

        float parentCurrentWidth = this.target.transform.parent.GetComponent<RectTransform>().sizeDelta.x;


        // Starts the row at x equal to the foreground layer width plus the target's parent width,
        // keeping its current y.
        this.target.anchoredPosition = new Vector2(foregroundLayer.sizeDelta.x + parentCurrentWidth, this.target.anchoredPosition.y);
        currentPos = this.target.anchoredPosition;




    }


}
