/*
 * Runs one pair-matching session on a GameBoard. Board clicks arrive in OnCell, which keeps a
 * selected cell and, when a second cell with the same value is clicked, asks Play to link them
 * through board.Connect; Play scores the match with a decaying combo and starts a gravity move.
 * Hint, boom and shuffle each spend one count through getUpdateCount, then act on a random pair
 * from board.routers. Update watches for an empty board to schedule Result, which either calls
 * Show for the next stage or settles the game, and it auto-shuffles when no pair is left.
 * isCouldBtnClick and isDeadRefresh are shared gates that animations clear and restore.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class Game : MonoBehaviour
{
    public static Game instance { get; private set; }
    public GameBoard board { get; private set; }

    public GameRouterContainer routerContainer;
    /// <summary>
    /// The cell picked first and waiting for a partner; OnCell compares each later click with it.
    /// </summary>
    GameCell target;

    RandomFlipPlay randomFlipPlay;

    [HideInInspector]
    public int score;

    /// <summary>
    /// Highest value the combo label has shown (combo - 2); PropCountUpdate resets it to 0.
    /// </summary>
    [HideInInspector] public int maxCombo;

    /// <summary>
    /// Update holds this at 1 while comboTimer is 0, so the first match of a chain scores with
    /// scoreRate^1 and raises it to 2.
    /// </summary>
    public int combo { get; private set; }
    /// <summary>
    /// Seconds left in the combo window; Play resets it to comboBase * comboRate and Update counts
    /// it down to 0.
    /// </summary>
    public float comboTimer { get; private set; }
    public float timer { get; private set; }
    public GameState state { get; private set; }
    public bool playing { get { return state == GameState.Playing; } }
    [HideInInspector]
    public bool isMultiLayerContinue;
    [HideInInspector]
    public bool isShowSettlement;

    [HideInInspector] public bool isWin;
    [HideInInspector] public bool isLose;

    /// <summary>
    /// Input gate for props and auto-shuffle; it is false during Show's rotation, shuffles, a boom
    /// and the wait for a result.
    /// </summary>
    [HideInInspector] public bool isCouldBtnClick;

    /// <summary>
    /// Prop counts as they stood when the stage started, copied by PropCountUpdate.
    /// </summary>
    [HideInInspector] public int initHintCount;
    [HideInInspector] public int initBoomCount;
    [HideInInspector] public int initShuffleCount;

    //道具数量
    [HideInInspector] public int hintCount;

    [HideInInspector] public int boomCount;

    [HideInInspector] public int shuffleCount;

    Text hintText;
    Text boomText;
    Text shuffleText;

    public Text scoreText;

    /// <summary>
    /// Template that FlowScoreText clones for each match.
    /// </summary>
    GameObject flowScoreObj;

    /// <summary>
    /// Wires board clicks to OnCell and finds the combo, layer, prop and score-popup UI by paths
    /// under the parent transform.
    /// </summary>
    void Awake()
    {
        instance = this;
        board = GetComponent<GameBoard>();
        board.handler = OnCell;

        Transform trans = transform.parent;

        comboTrans = trans.Find("Combo");
        comboTxt = comboTrans.Find("Num").GetComponent<Text>();
        //他們是兄弟目錄
        layerObj = trans.Find("Layer").gameObject;
        layerLabel = layerObj.transform.Find("Label").GetComponent<Text>();
        hintText = trans.Find("Menu/Hint/Num").GetComponent<Text>();
        boomText = trans.Find("Menu/Boom/Num").GetComponent<Text>();
        shuffleText = trans.Find("Menu/Shuffle/Num").GetComponent<Text>();

        flowScoreObj = trans.Find("AddScore").gameObject;

        randomFlipPlay = GetComponent<RandomFlipPlay>();
    }

    /// <summary>
    /// Enabling the object starts a stage through Show.
    /// </summary>
    private void OnEnable()
    {
        Show();
    }

    /// <summary>
    /// Only resets state; with state Unknown, playing is false and props and Play return early
    /// until Show sets Playing.
    /// </summary>
    public void Load(string id)
    {
        state = GameState.Unknown;
    }

    public void HintOn()
    {
        // A hint is spent before a pair is looked up; when the count would drop below zero it is
        // put back to 0 and nothing else happens.
        if (!playing || !isCouldBtnClick) return;
        if (getUpdateCount(hintText, ref hintCount) < 0)
        {
            hintCount = 0;
            return;
        }

        // Clears an earlier hint so only the new pair is lit.
        HintOff();
        AudioPlayer.instance.Play("gamehint", 1f);
        // A null pick is taken to mean that no pair is available.
        var router = GameUtil.RandomCollection(board.routers.Values);
        if (router == null) return;
        board.GetCell(router.from).HintOn();
        board.GetCell(router.to).HintOn();
    }

    public void HintOff()
    {
        foreach (var cell in board.cells) cell.HintOff();
    }

    /// <summary>
    /// Waits for the end of the frame before copying the prop counts into the init fields and
    /// redrawing their labels, then waits one more end-of-frame before showing the model.
    /// </summary>
    IEnumerator PropCountUpdate()
    {
        yield return new WaitForEndOfFrame();
        initHintCount = hintCount;
        initBoomCount = boomCount;
        initShuffleCount = shuffleCount;

        hintText.text = string.Format("X{0}", hintCount);
        boomText.text = string.Format("X{0}", boomCount);
        shuffleText.text = string.Format("X{0}", shuffleCount);
        maxCombo = 0;
        yield return new WaitForEndOfFrame();
        GameModel.instance.ShowModel(true);
    }

    /// <summary>
    /// Returns false with no side effects when not playing or when board.Connect finds no route; on
    /// success it updates score and combo, draws the route unless a boom is running, and starts the
    /// gravity move.
    /// </summary>
    public bool Play(int from, int to, GameCell cell)
    {
        if (!playing) return false;
        var router = board.Connect(from, to);
        if (router == null) return false;
        AudioPlayer.instance.Play("gameroute", 1f);

        //处理得分相关
        var s = (int)(GameData.instance.scoreBase * System.Math.Pow(GameData.instance.scoreRate, combo));
        comboTimer = (float)(GameData.instance.comboBase * GameData.instance.comboRate);
        combo = combo + 1;
        score = score + s;
        scoreText.text = score.ToString();

        FlowScoreText(cell, s);
        // Combo is already 2 after the first match of a chain, so this branch runs for it too; the
        // label only appears from combo 3 and shows combo - 2, so the second quick match shows 1.
        if (combo > 1)
        {
            isCombo = true;
            // Restarts the one-second countdown in Update that hides the combo label.
            comboCd = 0;
            if (combo > 2)
            {
                comboTrans.gameObject.SetActive(true);
                comboTxt.text = (combo - 2).ToString();
                maxCombo = combo - 2 > maxCombo ? combo - 2 : maxCombo;
            }

            // PlayModelMotion reacts only to 2 through 5, which are combo 3 through 6 here.
            PlayModelMotion(combo - 1);
        }
        else
        {
            comboTrans.gameObject.SetActive(false);
        }

        if (!isBoomClick)
        {
            routerContainer.Show(router);
        }
        // The coroutine runs only up to its first yield now; the rest runs at end of frame, after
        // OnCell has set both matched cells to 0.
        StartCoroutine(waitMoveCellList());
        return true;
    }

    /// <summary>
    /// Places a clone of the +score template 400 local units above the cell, drifts it up 0.4 world
    /// units over 1.19s, and destroys it when the 1.2s text fade ends.
    /// </summary>
    void FlowScoreText(GameCell cell, int score)
    {
        var flowScore = Instantiate(flowScoreObj, transform.parent);
        flowScore.SetActive(true);
        flowScore.transform.localPosition = cell.transform.localPosition + Vector3.up * 400;
        flowScore.transform.DOMoveY(flowScore.transform.position.y + 0.40f, 1.19f);
        var scoreText = flowScore.transform.Find("Num").GetComponent<Text>();
        scoreText.text = string.Format("+{0}", score);
        scoreText.DOFade(0, 1.2f).OnComplete(() => { UnityEngine.Object.Destroy(flowScore); });
    }

    /// <summary>
    /// Clearing isDeadRefresh keeps both shuffles and the auto-shuffle check off while cells fall;
    /// every grouped cell is handed to MoveKinds in one list, then the flag is restored and
    /// board.Routes() runs.
    /// </summary>
    IEnumerator waitMoveCellList()
    {
        isDeadRefresh = false;
        leftList.Clear();
        yield return new WaitForEndOfFrame();
        foreach (KeyValuePair<int, List<GameCell>> element in board.GroupCells())
        {
            for (int i = 0; i < element.Value.Count; i++)
            {
                leftList.Add(element.Value[i]);
            }
        }

        GravityMoveManager.Instance.MoveKinds(leftList, board, this);
        isDeadRefresh = true;
        board.Routes();
    }

    /// <summary>
    /// Maps a combo step to a model motion; other values play nothing.
    /// </summary>
    void PlayModelMotion(int combo)
    {
        switch (combo)
        {
            case 2:
                GameModel.instance.SetMotion(11);
                break;
            case 3:
                GameModel.instance.SetMotion(5);
                break;
            case 4:
                GameModel.instance.SetMotion(18);
                break;
            case 5:
                GameModel.instance.SetMotion(28);
                break;
        }
    }

    /// <summary>
    /// Starts or restarts a stage: sets Playing, re-arms the one-shot result guard, hides the combo
    /// label and blocks input until the 1.8s rotation tween completes.
    /// </summary>
    public void Show()
    {
        board.Show(true);
        state = GameState.Playing;
        isResultWaitCoroutine = true;
        comboTrans.gameObject.SetActive(false);
        isDeadRefresh = true;
        isCouldBtnClick = false;
        // Stops earlier tweens on this transform so only the new rotation's OnComplete re-enables
        // input.
        transform.DOKill();
        transform.DORotate(Vector3.zero, 1.8f).OnComplete(() =>
        {
            isCouldBtnClick = true;
            if (isWin)
            {
                isMultiLayerContinue = true;
                isWin = false;
            }
        });
        ShowLayer();
        StartCoroutine(PropCountUpdate());
        if (randomFlipPlay != null)
        {
            randomFlipPlay.Show(board);
        }
    }

    /// <summary>
    /// The "current/total" label is shown only when there is more than one stage; isComplete
    /// advances curStageIndex before calling this.
    /// </summary>
    void ShowLayer()
    {
        if (GameData.instance.stages.Count() > 1)
        {
            layerObj.SetActive(true);
           
            layerLabel.text = string.Format("{0}/{1}", GameData.instance.curStageIndex, GameData.instance.stages.Count()
           );
        }
        else
        {
            layerObj.SetActive(false);
        }
    }

    /// <summary>
    /// Also requires isDeadRefresh, so a manual shuffle can't start during a gravity move or
    /// another shuffle, and it spends a count before calling AutoShuffle.
    /// </summary>
    public void Shuffle()
    {
        if (!playing || !isCouldBtnClick || !isDeadRefresh) return;
        if (getUpdateCount(shuffleText, ref shuffleCount) < 0)
        {
            shuffleCount = 0;
            return;
        }

        AutoShuffle();
    }

    /// <summary>
    /// Clearing isDeadRefresh makes a second call a no-op until PlayShuffleTween restores both
    /// gates.
    /// </summary>
    void AutoShuffle() //自动刷新
    {
        if (!playing) return;
        if (!isDeadRefresh) return;
        isCouldBtnClick = false;
        AudioPlayer.instance.Play("gameshuffle", 1f);
        HintOff();
        SelectOff();
        isDeadRefresh = false;
        StartCoroutine(PlayShuffleTween());
    }

    /// <summary>
    /// Gathers only clickable cells, records each one's world position, pulls them to the world
    /// origin, calls board.Shuffle, then sends each cell back to the position stored at its own
    /// index; both lists must keep the same length and order between the loops.
    /// </summary>
    IEnumerator PlayShuffleTween()
    {
        yield return new WaitForEndOfFrame();
        leftList.Clear();
        foreach (KeyValuePair<int, List<GameCell>> element in board.GroupCells())
        {
            for (int i = 0; i < element.Value.Count; i++)
            {
                if (element.Value[i].clickable)
                {
                    leftList.Add(element.Value[i]);
                }
            }
        }

        leftPositionList.Clear();
        for (int i = 0; i < leftList.Count; i++)
        {
            leftPositionList.Add(leftList[i].transform.position);
            leftList[i].transform.DOMove(Vector2.zero, 0.3f);
        }

        // Waits out the 0.3s gather tween before board.Shuffle runs.
        yield return new WaitForSeconds(0.3f);
        board.Shuffle();
        for (int i = 0; i < leftPositionList.Count; i++)
        {
            leftList[i].transform.DOMove(new Vector2(leftPositionList[i].x, leftPositionList[i].y), 0.3f);
        }

        yield return new WaitForSeconds(0.3f);
        isDeadRefresh = true;
        isCouldBtnClick = true;
    }

    /// <summary>
    /// Spends a boom, picks a random available pair, flies rockets to both cells and clears them in
    /// WaitBoom after 0.3s; isBoomClick stays true until then, so Play skips drawing the route.
    /// </summary>
    public void onBoom()
    {
        if (!playing || !isCouldBtnClick) return;
        if (getUpdateCount(boomText, ref boomCount) < 0)
        {
            boomCount = 0;
            return;
        }

        AudioPlayer.instance.Play("gameboom", 1f);
        GameRouter router = GameUtil.RandomCollection(board.routers.Values);
        if (router == null) return;
        isBoomClick = true;
        isCouldBtnClick = false;
        BoomRocketEffect(board.GetCell(router.from), board.GetCell(router.to));
        // The scale tween's OnComplete fires after 0.3s, the same time the rockets take to land.
        transform.DOScale(Vector3.one, 0.3f).OnComplete(() => { WaitBoom(router); });
    }

    void WaitBoom(GameRouter router)
    {
        // Clicking both cells through OnCell scores them like a normal match. The selection is
        // cleared first, because OnCell with a selected target would pair the target with the first
        // cell.
        SelectOff();
        OnCell(board.GetCell(router.from));
        OnCell(board.GetCell(router.to));
        board.Routes();
        // Both OnCell calls above run while isBoomClick is still true.
        isBoomClick = false;
        isCouldBtnClick = true;
    }

    /// <summary>
    /// Local start point of the rockets, below the board under this transform.
    /// </summary>
    Vector3 rocketStartPos = new Vector3(0f, -1150f, 0f);

    /// <summary>
    /// Both rockets are cloned from the Rocket01_ prefab and aimed with GetAngle; each is destroyed
    /// on arrival and replaced by a Rocket02_ effect at its cell.
    /// </summary>
    void BoomRocketEffect(GameCell fromCell, GameCell toCell)
    {
        GameObject rocket01 = AssetManager.GetEffect("Rocket01_");
        GameObject rocket02 = AssetManager.GetEffect("Rocket02_");
        GameObject rocket01Effect = Instantiate(rocket01, transform);
        rocket01Effect.transform.localPosition = rocketStartPos;
        rocket01Effect.transform.localEulerAngles = new Vector3(0f, 0f, GetAngle(rocket01Effect, fromCell));
        rocket01Effect.transform.DOMove(fromCell.transform.position, 0.3f).OnComplete(() =>
        {
            DestroyImmediate(rocket01Effect);
            BoomEndEffect(rocket02, fromCell);
        });

        GameObject rocket02Effect = Instantiate(rocket01, transform);
        rocket02Effect.transform.localPosition = rocketStartPos;
        rocket02Effect.transform.localEulerAngles = new Vector3(0f, 0f, GetAngle(rocket02Effect, toCell));
        rocket02Effect.transform.DOMove(toCell.transform.position, 0.3f).OnComplete(() =>
        {
            DestroyImmediate(rocket02Effect);
            BoomEndEffect(rocket02, toCell);
        });
        rocket01 = null;
    }

    /// <summary>
    /// Gives the z rotation that turns the effect's up axis toward the cell: Vector3.Angle returns
    /// 0 to 180, and the cross product's z equals the direction's x, so targets to the right get a
    /// negative angle; for direction (1, 1, 0) the result is -45.
    /// </summary>
    float GetAngle(GameObject effect, GameCell cell)
    {
        float angle = Vector3.Angle(cell.transform.position - effect.transform.position, Vector3.up);
        Vector3 n = Vector3.Cross(cell.transform.position - effect.transform.position, Vector3.up);
        return n.z > 0 ? -angle : angle;
    }

    /// <summary>
    /// Clones the effect at the cell's local position under this transform and tweens it to the
    /// cell's world position over 0.3s before destroying it.
    /// </summary>
    void BoomEndEffect(GameObject effect, GameCell cell)
    {
        GameObject effectObj = Instantiate(effect, transform);
        effectObj.transform.localPosition = cell.transform.localPosition;
        effectObj.transform.DOMove(cell.transform.position, 0.3f).OnComplete(() => { DestroyImmediate(effectObj); });
        effect = null;
    }

    /// <summary>
    /// Lifts the new target by (-5, +5) and brings it to the front; the previously lifted cell is
    /// moved back by (+5, -5) and returned to the sibling index saved in cellIndex, so the offset
    /// is undone before another cell takes it.
    /// </summary>
    public void SelectOn(GameCell cell)
    {
        if (lastGameCell != null)
        {
            lastGameCell.transform.SetSiblingIndex(cellIndex);
            lastGameCell.transform.localPosition = new Vector3(lastGameCell.transform.localPosition.x + 5, lastGameCell.transform.localPosition.y - 5, 0);
        }
        target = cell;
        target.SelectOn();
        target.transform.SetAsLastSibling();
        target.transform.localPosition = new Vector3(target.transform.localPosition.x - 5, target.transform.localPosition.y + 5, 0);
        lastGameCell = target;
        cellIndex = target.index;
    }

    /// <summary>
    /// Only with isGravity does this undo the lift and forget lastGameCell; otherwise the lifted
    /// cell keeps its offset until the next SelectOn moves it back.
    /// </summary>
    public void SelectOff(bool isGravity = false)
    {
        if (!target) return;
        if (lastGameCell != null & isGravity)
        {
            lastGameCell.transform.SetSiblingIndex(lastGameCell.index);
            lastGameCell.transform.localPosition = new Vector3(lastGameCell.transform.localPosition.x + 5, lastGameCell.transform.localPosition.y - 5, 0);
            lastGameCell = null;
        }
        target.SelectOff();
        target = null;
    }

    public void SelectToggle(GameCell cell)
    {
        SelectOff();
        SelectOn(cell);
    }

    public void Timeout()
    {
    }

    public void Update()
    {
        // Once the board is empty, isResultWaitCoroutine lets WaitResult start only once per Show,
        // and every later frame returns here, which pauses combo decay and auto-shuffle.
        if (Win())
        {
            if (isResultWaitCoroutine)
            {
                isWin = true;
                isCouldBtnClick = false;
                StartCoroutine(WaitResult());
                isResultWaitCoroutine = false;
            }
            return;
        }

        if (isLose)
        {
            GameModel.instance.ShowModel(false);
            isLose = false;
        }

        // When the window reaches 0 the combo drops back to 1; the next line also lifts the
        // default 0 to 1.
        comboTimer -= Time.deltaTime;
        comboTimer = comboTimer < 0 ? 0 : comboTimer;
        combo = comboTimer <= 0 ? 1 : combo;
        combo = combo < 1 ? 1 : combo;

        timer -= Time.deltaTime;

        // comboCd counts seconds since the last chained match; the label hides one second later.
        comboCd += Time.deltaTime;
        if (isCombo && comboCd > 1)
        {
            comboCd = 0;
            comboTrans.gameObject.SetActive(false);
        }

        // With no pair left and no gravity move, shuffle or blocked input, input is shut at once
        // so later frames fail isShouldAutoShuffle and only one WaitAutoShuffle starts.
        if (GameUtil.RandomCollection(board.routers.Values) == null && isShouldAutoShuffle())
        {
            isCouldBtnClick = false;
            StartCoroutine(WaitAutoShuffle());
        }
    }

    bool isShouldAutoShuffle()
    {
        return isDeadRefresh && !GravityMoveManager.Instance.isMoving && isCouldBtnClick;
    }

    /// <summary>
    /// Shows a toast, waits 0.3s, then shuffles; isCouldBtnClick stays false until the shuffle
    /// tween ends.
    /// </summary>
    IEnumerator WaitAutoShuffle()
    {
        ToastManager.Show("没有可连接的了");
        yield return new WaitForSeconds(0.3f);
        AutoShuffle();
    }

    public bool Win()
    {
        return board.remain == 0;
    }

    IEnumerator WaitResult()
    {
        yield return new WaitForSeconds(0.6f);
        Result();
    }

    /// <summary>
    /// Advances the stage through isComplete; an unfinished game restarts play with Show for the
    /// next stage, and a finished one that is still Playing becomes Resulted and hands over to
    /// randomFlipPlay.
    /// </summary>
    public void Result()
    {
        if (!isComplete())
        {
            Show();
            maxCombo = 0;
            return;
        }

        if (state != GameState.Playing) return;
        isShowSettlement = true;
        GameModel.instance.ShowModel(false);
        state = GameState.Resulted;
        if (randomFlipPlay != null)
        {
            randomFlipPlay.Result();
        }
    }

    /// <summary>
    /// Each call moves curStageIndex forward and redraws the layer label, so it must run once per
    /// cleared stage.
    /// </summary>
    bool isComplete()
    {
        GameData.instance.curStageIndex++;
        ShowLayer();
        return GameData.instance.isComplete;
    }

    /// <summary>
    /// The first click selects a cell; a click on a cell with a different value, or on one Play
    /// can't connect, moves the selection there; a connected pair is scored, set to 0 and exploded;
    /// a repeat click on the selected cell is ignored.
    /// </summary>
    public void OnCell(GameCell cell)
    {
        if (cell == target) return;
        if (!target)
        {
            SelectOn(cell);
            return;
        }

        if (target.GetValue() != cell.GetValue())
        {
            SelectToggle(cell);
            return;
        }

        if (!Play(target.index, cell.index, cell))
        {
            SelectToggle(cell);
            return;
        }

        // Reached only after Play succeeded, so score and route are already applied when the cells
        // are cleared.
        FlyEffectToCharacter(target, cell);
        target.SetValue(0);
        target.SelectOff();
        target.Explore();

        cell.SetValue(0);
        cell.SelectOff();
        cell.Explore();

        HintOff();
    }

    void FlyEffectToCharacter(GameCell from, GameCell to)
    {
        ShowFlyEffect(from);
        ShowFlyEffect(to);
        GameModel.instance.PlayAnimation(5);
    }

    /// <summary>
    /// Local end point the fly effects travel to.
    /// </summary>
    Vector3 FlyEffectEndPos = new Vector3(0, 226, 0);

    /// <summary>
    /// Takes a pooled Fly_ effect, gives its rocket renderer the cell's texture, and flies it from
    /// the cell to FlyEffectEndPos in 0.3s before releasing it to the pool; a missing part ends
    /// this early.
    /// </summary>
    void ShowFlyEffect(GameCell start)
    {
        GameObject flyEffect = GameObjectPool.Instance.GetEffectPrefabToGame("Fly_", FlyEffectEndPos, Vector3.zero, transform);
        if (flyEffect == null || flyEffect.transform == null) return;
        Transform tr = flyEffect.transform.Find("RocketEffect_01_rocket_01_ab");
        if (tr == null) return;
        Renderer renderer = tr.GetComponent<Renderer>();
        if (renderer == null) return;
        if (renderer.material != null)
        {
            renderer.material.mainTexture = AssetManager.GetTexture2D(start.contentPath);
        }
        // The effect is placed at the end point first so GetAngle measures from there to the cell;
        // adding 180 makes it face away from the cell, toward the end point, before it jumps to
        // the cell.
        flyEffect.transform.localPosition = FlyEffectEndPos;
        flyEffect.transform.localEulerAngles = new Vector3(0f, 0f, GetAngle(flyEffect, start) + 180);
        flyEffect.transform.position = start.transform.position;
        flyEffect.transform.DOLocalMove(FlyEffectEndPos, 0.3f).OnComplete(() => { GameObjectPool.Instance.ReleaseObject(flyEffect); });
    }

    /// <summary>
    /// Spends one unit through the ref and returns what is left, redrawing the label only when that
    /// is 0 or more: count 1 becomes 0, shows X0 and the prop is used; count 0 becomes -1, the
    /// label stays, and callers put it back to 0 and cancel.
    /// </summary>
    int getUpdateCount(Text txt, ref int count)
    {
        count -= 1;
        if (count >= 0)
        {
            txt.text = string.Format("X{0}", count);
        }

        return count;
    }

    /// <summary>
    /// Scratch list filled by both waitMoveCellList and PlayShuffleTween; shuffles wait for
    /// isDeadRefresh, which waitMoveCellList clears while it runs.
    /// </summary>
    private List<GameCell> leftList = new List<GameCell>();
    /// <summary>
    /// World positions of the leftList cells, index for index, recorded before a shuffle.
    /// </summary>
    private List<Vector2> leftPositionList = new List<Vector2>();
    /// <summary>
    /// Sibling index of the lifted cell, restored by the next SelectOn.
    /// </summary>
    private int cellIndex;
    private GameCell lastGameCell;
    /// <summary>
    /// True when no gravity move or shuffle is running; both shuffle paths and the auto-shuffle
    /// check require it.
    /// </summary>
    private bool isDeadRefresh;
    private GameObject layerObj;
    private Text layerLabel;
    /// <summary>
    /// One-shot guard so an empty board starts WaitResult once; Show re-arms it.
    /// </summary>
    private bool isResultWaitCoroutine = true;
    private bool isBoomClick;
    private Transform comboTrans;
    private Text comboTxt;
    private bool isCombo;
    /// <summary>
    /// Seconds since the last chained match.
    /// </summary>
    private float comboCd;
}
