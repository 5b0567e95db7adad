/*
 * Drives a 3D map of level blocks seen through a camera that tilts on x and slides sideways. Only
 * two MainlandBlock instances exist, reused as a ring through index helpers that wrap by
 * blocks.Count. Move feeds input into rotation, and OnMove clamps it, turns it into a target
 * camera angle and x offset, then re-centers and shows or hides neighbours. When rotation passes a
 * block boundary, OnCenter moves centerIndex and centerRotation, caches the block left behind and
 * re-shows the one ahead with its level range. Update eases the camera toward both targets, and
 * LocateTargetLevel sets the starting view.
 */
using System.Collections.Generic;
using UnityEngine;

public class MainlandPanel3D : MonoBehaviour
{
    public RectTransform testRect;

    /// <summary>
    /// Degrees spanned by one block; Awake converts it to radians into layoutRadian, overwriting
    /// that field's inspector value.
    /// </summary>
    public float layoutAngle = 44.8f;
    /// <summary>
    /// Number of blocks on each side of the center that OnCenter and LocateTargetLevel cache or
    /// show.
    /// </summary>
    public int layoutCache = 1;
    public float layoutRadian = 1.5f;
    public float layoutRadius = 100;

    /// <summary>
    /// Radians rotation may pass centerRotation on the first or last block before Move ignores
    /// input.
    /// </summary>
    public float moveBoundary = 0.5f;
    public float moveSpeed = 1f;

    /// <summary>
    /// Lerp rate per second for both camera easings in Update.
    /// </summary>
    private float sensitivity = 8f;

    public GameObject container;
    public Transform cameraTransform;

    /// <summary>
    /// Total level count from MainlandData, set in PrepareBlocks and used by Locate and
    /// FindMaxLimitLevel.
    /// </summary>
    private int capacity;
    /// <summary>
    /// Index in blocks of the block at the view center; centerRotation is that block's rotation in
    /// radians.
    /// </summary>
    private int centerIndex;
    private float centerRotation;
    private List<MainlandBlock> blocks = new List<MainlandBlock>();

    public Camera mainlandCamera;

    public GameObject prefab;

    /// <summary>
    /// Degree thresholds for RangeOffest; because both are 5, a value of exactly 5 shows neither
    /// neighbour.
    /// </summary>
    private float downRange = 5f;
    private float upRange = 5f;

    /// <summary>
    /// When non-negative, Update adopts it as the new target angle once the camera settles; OnMove
    /// resets it to -1.
    /// </summary>
    private float tweenValue;
    /// <summary>
    /// Accumulated scroll in radians; the target camera angle is its negation in degrees.
    /// </summary>
    private float rotation;
    private Vector3 currentLocalEulerAngles;
    private Vector3 currentLocalPostion;

    //滚动控制
    public bool IsStartSwing = false; //是否开始 滚动
    /// <summary>
    /// Target camera x angle in degrees that Update eases toward.
    /// </summary>
    private float currentAngles;

    private int centerLevel { get { return GetCenterBlock().level; } }//中间块级别
    /// <summary>
    /// Levels per block, held as a float so the divisions in LocateTargetLevel and
    /// GetLevelLimitAngle don't truncate.
    /// </summary>
    private float levelCount = 9;//区域级别数

    private int locateOffsetAngle = 2;//头一个盒子的偏移角度的索引

    /// <summary>
    /// Target camera local x that Update eases toward while IsStartSwing is set.
    /// </summary>
    private float currentPositionOffset;//当前角度
    private float minAngle = -0.5f;//最小角度
    private float maxAngleOffset = 2;//顶部转换定位 偏移系数

    private float downTweenAngle = 1;//往下滚定位角度  顶部转换定位 
    private float upTweenAngle = 1.5f; //往上滚定位角度 上限转换定位

    #region Level Calculate Function

    public int IndexByCenter(int offset)
    {
        return IndexByOffset(centerIndex, offset);
    }

    public int IndexByOffset(int index, int offset)
    {
        return MoveIndex(index, offset);
    }

    public int IndexToOffset(int index)
    {
        return index - centerIndex;
    }

    /// <summary>
    /// Example with two blocks: MoveIndex(0, -1) calls PrevIndex(0, 1), which gives -1 and then
    /// wraps to 1.
    /// </summary>
    public int MoveIndex(int index, int offset)
    {
        return (offset >= 0) ? NextIndex(index, offset) : PrevIndex(index, -offset);
    }

    public int PrevIndex(int index, int offset = 1)
    {
        // Only offset is reduced modulo Count, so the single add-back handles an index already in
        // range.
        int result = index - offset % blocks.Count;
        return (result >= 0) ? result : blocks.Count + result;
    }

    public int NextIndex(int index, int offset = 1)
    {
        return (index + offset) % blocks.Count;
    }

    /// <summary>
    /// Sums block capacities walking forward from from until it reaches to; equal indices give 0.
    /// to must lie in 0..Count-1 or the walk never reaches it.
    /// </summary>
    public int levels(int from, int to)
    {
        int index = from;
        int levels = 0;
        while (index != to)
        {
            levels += GetBlock(index).capacity;
            index = (index + 1) % blocks.Count;
        }
        return levels;
    }

    public int levelByCenter(int offset)
    {
        // Example with capacity 9 per block and center level 9: offset 1 gives 9 + 9 = 18, and
        // offset -1 gives 9 - 9 = 0.
        return centerLevel + levelsByCenter(offset) * ((offset < 0) ? -1 : 1);
    }

    public int levelsByCenter(int offset)
    {
        int index = IndexByCenter(offset);
        // Forward offsets count from the center up to the target, while backward offsets count
        // from the target up to the center, so going back includes the target's own capacity.
        return (offset >= 0) ? levels(centerIndex, index) : levels(index, centerIndex);
    }

    #endregion

    #region Select Function

    public MainlandBlock CacheBlock(int index)
    {
        var block = GetBlock(index);
        block.Cache();
        return block;
    }

    public MainlandBlock CacheBlockByCenter(int offset)
    {
        return CacheBlock(IndexByCenter(offset));
    }

    public MainlandBlock UncacheBlock(int index)
    {
        return UncacheBlockByCenter(IndexToOffset(index));
    }

    public MainlandBlock UncacheBlockByCenter(int offset, int level = -1)
    {
        var block = GetBlockByCenter(offset);
        // Offset steps sit layoutRadian apart; with centerRotation 0, offset 1 and layoutAngle
        // 44.8, the Euler x is 44.8.
        float radan = centerRotation - offset * layoutRadian;
        block.transform.localEulerAngles = new Vector3(-radan * Mathf.Rad2Deg, 0, 0);
        block.Uncache();
        // A negative level means derive it from levelByCenter; maxUnlockLevel is whatever the last
        // FindMaxLimitLevel call stored.
        block.Show((level < 0) ? levelByCenter(offset) : level, maxUnlockLevel);
        return block;
    }

    #endregion

    #region Get Function

    public MainlandBlock GetBlock(int index)
    {
        // Wraps by modulo but does not lift negative indices, so callers pass indices of zero or
        // more; CalculatePositionX clamps its index for this.
        return blocks[index % blocks.Count];
    }

    public MainlandBlock GetBlockByCenter(int offset)
    {
        return GetBlock(IndexByCenter(offset));
    }

    public MainlandBlock GetCenterBlock()
    {
        return GetBlock(centerIndex);
    }

    #endregion

    /// <summary>
    /// Creates two blocks named by their index, initializes each with that index and caches it.
    /// </summary>
    public void PrepareBlocks()
    {
        // Requires MainlandData.Load to have run, which Awake does first.
        capacity = MainlandData.GetLevelDataCount();

        for (int i = 0; i < 2; ++i)
        {
            var gameObject = Instantiate(prefab, container.transform);
            var block = gameObject.GetComponent<MainlandBlock>();
            block.gameObject.name = i + "";
            block.Initialize(i);
            block.Cache();

            blocks.Add(block);
        }
    }

    #region Unity Life Function

    private void Awake()
    {
        MainlandData.Load();
        PrepareBlocks();
        // Converts degrees to radians (π/180).
        layoutRadian = 0.017453292f * layoutAngle;

        this.currentLocalEulerAngles = Vector3.zero;
        // Takes the camera's starting local position as the baseline for horizontal easing.
        this.currentLocalPostion = (Vector3)this.cameraTransform.localPosition;
    }

    private void Update()
    {
        //滚动增益 淡入淡出
        if (!IsEqual(this.currentAngles, this.currentLocalEulerAngles.x))
        {
            // Each frame closes the fraction 8 × deltaTime of the remaining gap, about 0.13 at 60
            // fps, so the motion slows as it nears the target.
            float t = this.sensitivity * Time.deltaTime;
            this.currentLocalEulerAngles.x = Mathf.Lerp(this.currentLocalEulerAngles.x, this.currentAngles, t);
            this.cameraTransform.localEulerAngles = this.currentLocalEulerAngles;

            // Once within 0.1 degree, a pending tweenValue becomes the new target and the x offset
            // is recomputed for it.
            if ((this.tweenValue >= 0) && (IsEqual(this.currentLocalEulerAngles.x, this.currentAngles, 0.1f)))
            {
                this.currentAngles = tweenValue;
                this.CalculatePositionX();
            }
        }
        //左右滚动增益
        if (IsStartSwing)
        {
            if (!IsEqual(this.currentPositionOffset, this.currentLocalPostion.x))
            {
                float t = this.sensitivity * Time.deltaTime;
                this.currentLocalPostion.x = Mathf.Lerp(this.currentLocalPostion.x, this.currentPositionOffset, t);
                this.cameraTransform.localPosition = this.currentLocalPostion;
            }
        }

    }

    #endregion


    #region  开始定位功能

    private bool IsEqual(float a, float b, float epsilon = 0.01f)
    {
        if (a >= b - epsilon && a <= b + epsilon)
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// 根据索引定位区域
    /// </summary>
    public int Locate(int index)
    {
        // Example with capacities 9 and 9 and index 12: 12 - 9 = 3, then 3 - 9 < 0, so it returns
        // block 1. It returns -1 when the index exceeds the blocks' total capacity.
        index %= capacity;
        for (int i = 0; i < blocks.Count; ++i)
        {
            index -= blocks[i].capacity;
            if (index < 0) return i;
        }
        return -1;
    }

    public void Move(float distance)
    {
        // Input pushing further past the boundary is dropped entirely.
        if (OnMoveBoundary(distance)) return;
        rotation += distance;
        OnMove();
    }

    public void MoveBySpeed(float value)
    {
        Move(value * moveSpeed);
    }
    /// <summary>
    /// 滚动
    /// </summary>
    public void OnMove()
    {
        tweenValue = -1f;
        // Example: rotation -0.5 rad gives a target angle of about 28.6 degrees.
        currentAngles = Mathf.Rad2Deg * -rotation;
        // 计算角度
        if (currentAngles <= minAngle)
        {
            currentAngles = minAngle;
            // Writing the clamped value back to rotation makes later input start from the limit
            // instead of piling up past it.
            rotation = -currentAngles * Mathf.Deg2Rad;
        }
        else if (currentAngles >= GetLevelLimitAngle())
        {
            currentAngles = GetLevelLimitAngle();
            rotation = -currentAngles * Mathf.Deg2Rad;
        }

        //计算角度
        CalculatePositionX();

        //滚动判断
        OnCenter();
        RangeOffest();
    }
    /// <summary>
    /// 滚动临界判断
    /// </summary>
    public bool OnMoveBoundary(float distance)
    {
        // Negative distance is checked against the upper boundary; zero or positive distance
        // against the lower one.
        return (distance < 0) ? OnMoveUpBoundary() : OnMoveDownBoundary();
    }

    public bool OnMoveUpBoundary()
    {
        // Applies only on the last block, where maxLevel + 1 reaches the level count. It blocks
        // once rotation is at least moveBoundary below centerRotation.
        if (GetCenterBlock().maxLevel + 1 < MainlandData.GetLevelDataCount()) return false;
        if (rotation > centerRotation) return false;
        return (centerRotation - rotation >= moveBoundary);
    }

    public bool OnMoveDownBoundary()
    {
        // Applies only on the first block, where minLevel is 0.
        if (GetCenterBlock().minLevel > 0) return false;
        if (rotation < centerRotation) return false;
        return (rotation - centerRotation >= moveBoundary);
    }
    /// <summary>
    /// 中心线切割区域卡片
    /// </summary>
    public void OnCenter()
    {
        // Counts whole block steps of movement, truncated toward zero. Example with layoutRadian
        // 0.782: a difference of -0.9 gives -(int)(-1.15), so offset is 1.
        int offset = -(int)((rotation - centerRotation) / layoutRadian);
        if (offset == 0) return;
        // A jump of more than one block leaves the center unchanged.
        if (offset > 1 || offset < -1) return;

        // Order matters: the block behind is cached relative to the old center, then the center
        // moves, then the block ahead of the new center is shown.
        CacheBlockByCenter((offset > 0) ? -layoutCache : layoutCache);
        centerIndex = IndexByCenter(offset);
        centerRotation -= offset * layoutRadian;
        UncacheBlockByCenter((offset > 0) ? layoutCache : -layoutCache);
    }

    public void RangeOffest()
    {
        CacheBlockByCenter(1);
        CacheBlockByCenter(-1);

        //放开大陆范围越界
        float value = currentAngles + centerRotation * Mathf.Rad2Deg;

        // value is the camera angle relative to the center block's start. Example: centerRotation
        // -0.782 (-44.8 degrees) and angle 50 give 5.2, which shows the next block.
        if (value > upRange)
        {
            UncacheBlockByCenter(1);

            UncacheBlockByCenter(0);
        }
        else if (value < downRange)
        {
            UncacheBlockByCenter(-1);

            UncacheBlockByCenter(0);
        }
    }

    #endregion

    #region Select Level Function

    public MainlandLevel Select(Vector2 position)
    {
        var ray = mainlandCamera.ScreenPointToRay(position);
        foreach (var block in blocks)
        {
            if (block.gameObject.activeSelf)
            {
                var level = block.Select(ray);

                if (level != null)
                {
                    // The first hit among active blocks wins, and its level number is stored in
                    // GameUtil.rayIndex.
                    GameUtil.rayIndex = level.level;
                    return level;
                }
            }
        }
        // Returns null when the ray hits no level on any active block.
        return null;


    }

    #endregion


    #region Unlock LevelPanel Information

    /// <summary>
    /// The index argument is not used.
    /// </summary>
    public void Show(int index)
    {
        LocateTargetLevel();
    }
    /// <summary>
    /// 定位目标级别
    /// </summary>
    public void LocateTargetLevel()
    {
        // Index of the first level whose state is 0, or the last level when none is found.
        int index = FindMaxLimitLevel(true);

        //正常第一步定位大陆
        int targetIndex = Mathf.FloorToInt(index / levelCount);
        // -1的偏移 对应index
        if (index > 0)
        {
            // Example: index 12 gives targetIndex 1 and an angle of (12-1-9)/9 × 44.8 + 44.8 - 2 ≈
            // 52.76 degrees. When index is 0, rotation keeps its previous value.
            float angle = ((index - 1 - targetIndex * levelCount) / levelCount * layoutAngle)
                    + targetIndex * layoutAngle - maxAngleOffset;
            rotation = -angle * Mathf.Deg2Rad;
        }
        centerRotation = -targetIndex * layoutRadian;


        for (int i = -layoutCache; i <= layoutCache; ++i)
        {
            // Shows each block around the center with first level (targetIndex + i) × levelCount.
            UncacheBlockByCenter(i, (targetIndex + i) * (int)levelCount);
        }

        OnMove();
        // Starts the eased camera angle 2 degrees short of the target, so Update tilts it into
        // place.
        currentLocalEulerAngles.x = currentAngles - locateOffsetAngle;//初始角度偏移值

    }

    /// <summary>
    /// 根据解锁速度设置滚动范围限定最大值
    /// </summary>
    public float GetLevelLimitAngle()
    {
        int nextIndex = FindMaxLimitLevel();
        // For the first one or two levels, the limit is simply upTweenAngle, 1.5 degrees.
        if (nextIndex <= 1) return upTweenAngle;

        // The negation and radian conversion cancel against the next line. The result is
        // LocateTargetLevel's formula using centerIndex, plus upTweenAngle; e.g. nextIndex 14 and
        // centerIndex 1 give about 64.2 degrees.
        float angle = -((((nextIndex - 1) - centerIndex * levelCount) / levelCount * layoutAngle) + centerIndex * layoutAngle - maxAngleOffset + upTweenAngle) * Mathf.Deg2Rad;

        return Mathf.Rad2Deg * angle * -1;
    }

    public Vector2 GetLevelScreenPoint(int index)
    {
        foreach (var block in blocks)
        {
            foreach (var level in block.levels)
            {
                if (index == level.level)
                {
                    // Linear search through every level of both blocks; returns Vector2.zero if
                    // the level is absent.
                    return RectTransformUtility.WorldToScreenPoint(mainlandCamera, level.transform.position);
                }
            }
        }
        return Vector2.zero;
    }


    #endregion

    #region Tween Function

    private void CalculatePositionX()
    {
        int targetBlockIndex = Mathf.FloorToInt(currentAngles / layoutAngle);
        if (targetBlockIndex <= 0) targetBlockIndex = 0;

        MainlandBlock targetBlock = GetBlock(targetBlockIndex);

        if (targetBlock == null) return;
        int capacity = targetBlock.levels.Count;

        // Example: angle 52.76 gives block 1 and floor(7.96/44.8 × 9) + 1 = 2. An index reaching
        // capacity rolls over to the next block's first level.
        int levelIndex = Mathf.FloorToInt((currentAngles - targetBlockIndex * layoutAngle) / layoutAngle * (float)capacity) + 1;

        if (levelIndex >= capacity)
        {
            targetBlock = GetBlock(targetBlockIndex + 1);

            if (targetBlock == null)
            {
                return;
            }
            levelIndex = 0;
        }

        // Sets the sideways target that Update eases the camera x toward.
        currentPositionOffset = targetBlock.GetlevelPostionXToIndex(levelIndex);
    }


    #endregion

    //找到大陆解锁最大值
    int FindMaxLimitLevel(bool isFirst = false)
    {
        // Also updates maxUnlockLevel, which UncacheBlockByCenter passes to Show. With every level
        // unlocked it is the one after the last.
        maxUnlockLevel = capacity + 1;
        // Levels are numbered from 1; the scan stops at the first level whose state is 0.
        for (int i = 1; i <= capacity; i++)
        {
            var level = MainlandData.GetLevelState(i);
            if (level == 0)
            {
                maxUnlockLevel = i;
                break;
            }
        }

        // Example with first locked level 10 and capacity 30: isFirst gives 10, otherwise 14, the
        // scroll limit allowing four levels ahead.
        return Mathf.Min(isFirst ? maxUnlockLevel : maxUnlockLevel + 4, capacity);
    }


    int maxUnlockLevel = 0;
}
