/*
 * Drives one grid tile: its value, layer count and mask flag, and the sprites, effects and tweens
 * that display them. Value 0 means empty and hides the whole GameObject. Values 1–49 are
 * clickable, and 99 replaces the background with its own sprite. The board must call Show first to
 * give the tile its index, position and board. A press reaches the board-wired handler only for
 * clickable, unlayered tiles, and Explore wears one layer off each neighbour through Hit.
 */
using System;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.U2D;
using UnityEngine.UI;

public class GameCell : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public SpriteAtlas spriteAtlas;
    public Image backgroundImage;
    public Image contentImage;
    public GameObject hintObject;
    public Text layerText;
    public GameObject selectObject;
    public Animation selectAnim;
    public Image maskImage;
    public string contentPath;

    private GameBoard board { get; set; }

    public int index { get; private set; }

    public (int, int) position { get; private set; }
    private int value { get; set; }
    private int layer { get; set; }

    private bool isMask { get; set; }
    
    

    public bool clickable
    {
        get { return value > 0 && value < 50; }
    }
    
    public bool empty
    {
        get { return value == 0; }
    }

    public bool selecting
    {
        get { return selectObject.activeSelf; }
    }
    
    public Action<GameCell> handler { get; set; }

    public List<GameCell> neighbors
    {
        get { return board.NeighborCells(this); }
    }

    /// <summary>
    /// Resets the scale whenever a tile is re-shown, so it does not reappear at a leftover press or
    /// animation scale. OnDisable also hides any selection.
    /// </summary>
    private void OnEnable()
    {
        transform.localScale = Vector3.one;
    }
    
    private void OnDisable()
    {
        transform.localScale = Vector3.one;
        selectObject.SetActive(false);
    }

    public int GetValue()
    {
        return value;
    }

    /// <summary>
    /// Returns the previous value, which the board's SetCell and SwapCell rely on. Setting 0
    /// deactivates the GameObject, so empty cells get no pointer events.
    /// </summary>
    public int SetValue(int value)
    {
        var temp = this.value;
        this.value = value;
        gameObject.SetActive(value != 0);
        ShowContent();
        
        return temp;
    }

    public int GetLayer()
    {
        return layer;
    }
    
    /// <summary>
    /// Reaching 0 plays the dissolve effect. The effect is destroyed when a 0.4 s rotate-to-zero
    /// tween completes.
    /// </summary>
    public void SetLayer(int value)
    {
        layer = value;
        ShowLayer();
        if(layer == 0)
            ShowBreakIce();
    }
    
    public bool GetMask()
    {
        if (!this.isMask)
            return false;
        return true;
    }

    public void SetMask(bool mask)
    {
        this.isMask = mask;
        ShowMask();
    }

    public void Explore()
    {
        foreach (var c in neighbors)
        {
            c.Hit(this);
        }
    }

    public void HintOn()
    {
        hintObject.SetActive(true);
    }

    public void HintOff()
    {
        hintObject.SetActive(false);
    }

    /// <summary>
    /// Removes one layer from a non-empty clickable cell that still has one. For example, 2 becomes
    /// 1, and 1 becomes 0, which triggers the dissolve.
    /// </summary>
    public void Hit(GameCell cell)
    {
        if (empty)
        {
            return;
        }

        if (!clickable)
        {
            return;
        }

        if (layer == 0)
        {
            return;
        }

        SetLayer(layer - 1);
    }

    public void Show(GameBoard board, int index, int value)
    {
        this.board = board;
        this.index = index;
        position = board.IndexToPosition(index);
        
        name = index.ToString();
        gameObject.SetActive(value != 0);
        this.value = value;
        ShowBackground();
        ShowContent();
        ShowLayer();
        ShowMask();
    }

    private void ShowBackground()
    {
        // Alternates two background sprites in a checkerboard pattern: (x + y) % 2 + 2 gives 2 or
        // 3. For example, (1,2) gives 3, which selects Game/ui_img_battle_003.
        backgroundImage.sprite = AssetManager.GetSprite(string.Format("Game/ui_img_battle_{0:000}", (position.Item1 + position.Item2) % 2 + 2));
    }
    
    /// <summary>
    /// contentPath keeps the last non-empty icon path even after the cell has been emptied.
    /// </summary>
    private void ShowContent()
    {
        if (value != 0)
        {
            contentPath = string.Format("Game/ui_icon_battle_{0:000}", value);
        }

        contentImage.sprite = value == 0 ? null : AssetManager.GetSprite(string.Format("Game/ui_icon_battle_{0:000}", value));
        if (value == 99)
        {
            contentPath = "Game/ui_icon_battle_099";
            backgroundImage.sprite = AssetManager.GetSprite(contentPath);
            contentImage.enabled = false;
        }
        else
        {
            contentImage.enabled = true;
        }
    }

    private void ShowLayer()
    {
        layerText.text = layer.ToString();
        layerText.gameObject.SetActive(layer != 0);
    }
    
    private void ShowBreakIce()
    {
        var obj = AssetManager.GetEffect($"Dissolve_");
        var effect = Instantiate(obj, transform);
        transform.DORotate(Vector3.zero, 0.4f, RotateMode.Fast).OnComplete(() => { Destroy(effect);});
    }

    private void ShowMask()
    {
        maskImage.gameObject.SetActive(this.isMask);
    }
    
    public void Clear()
    {
        board = null;
        transform.SetParent(null, false);
        GameObject.Destroy(gameObject);
    }

    public void SelectOn()
    {
        if (selecting)
        {
            return;
        }
        
        selectObject.SetActive(true);
        selectAnim.Play();
    }

    public void SelectOff()
    {
        if (!selecting)
        {
            return;
        }

        selectObject.SetActive(false);
        selectAnim.Stop();
    }

    public void OnPointerDown(PointerEventData data)
    {
        if (handler == null)
        {
            return;
        }

        if (!clickable)
        {
            return;
        }
        
        if(layer > 0)
        {
            return;
        }
        
        handler(this);
        // Shrinks the tile to 0.9 while pressed; OnPointerUp bounces it back.
        transform.localScale = new Vector3(0.9f, 0.9f, 1f);
        OnShowMask();
    }
    
    /// <summary>
    /// Stops any bounce still running so two never overlap, then scales to 1.05 in 0.15 s and back
    /// to 1 in 0.08 s. This runs even when the press was ignored.
    /// </summary>
    public void OnPointerUp(PointerEventData data)
    {
        if (waitUpCoroutine != null)
        {
            StopCoroutine(waitUpCoroutine);
        }
        waitUpCoroutine = StartCoroutine(OnWaitUp());
    }
    
    Coroutine waitUpCoroutine;
    
    private IEnumerator OnWaitUp()
    {
        transform.DOScale(1.05f, 0.15f);
        yield return new WaitForSeconds(0.15f);
        transform.DOScale(1f, 0.08f);
    }
    
    /// <summary>
    /// Acts only on masked tiles: after killing running mask tweens, it fades the mask out over
    /// 0.15 s, holds for 0.5 s and fades it back in over 0.15 s.
    /// </summary>
    void OnShowMask()
    {
        if (maskImage.gameObject.activeSelf)
        {
            maskImage.DOKill(false);
            Sequence sequence = DOTween.Sequence();
            sequence.Append(maskImage.DOFade(0.0f,0.15f)); 
            sequence.AppendInterval(0.5f);
            sequence.Append(maskImage.DOFade(1.0f,0.15f));
        }
    }
    
}
