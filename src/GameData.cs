/*
 * Holds level configuration and publishes it through the static instance. Each stage's index
 * arrays are rewritten once into padded-board indices. GameData.Load must run before any board
 * reads instance.stage. curStageIndex selects the stage; reaching stages.Length marks the level
 * complete and makes stage return null.
 */
using System.Linq;
using XLua;

public class GameStageData
{
    public int width;
    public int height;
    public int[] elements;
    public int[] shapePositions;
    public int[] blockPositions;
    public int blockType;
    public int[] layerPositions;
    public int[] layerValues;
    public int maskCount;
    public int flipCount;
    public int[] gravity;
    public void Load()
    {
        for (var i = 0; i < shapePositions.Length; i++)
        {
            shapePositions[i] = LoadIndex(shapePositions[i]);
        }

        for (var i = 0; i < blockPositions.Length; i++)
        {
            blockPositions[i] = LoadIndex(blockPositions[i]);
        }
        
        for (var i = 0; i < layerPositions.Length; i++)
        {
            layerPositions[i] = LoadIndex(layerPositions[i]);
        }
    }
    
    /// <summary>
    /// Shifts a stage-local index one row down and one column right, into the board with its
    /// one-cell ring. For example, width 4 and index 5 give row 2 and column 2, so 2 * 6 + 2 = 14.
    /// Load converts in place, so it must run only once per stage.
    /// </summary>
    private int LoadIndex(int index)
    {
        // 计算出来一个题型数组width * height
        // 外层又占了1层格子
        var row = index / width + 1;
        var col = index % width + 1;
        return row * (width + 2) + col;
    }
}

/// <summary>
/// Marked for XLua so that Lua scripts can call into it.
/// </summary>
[LuaCallCSharp]
public class GameData
{
    public string id;

    // 比如Easy Level
    public string name;

    public int[] rewards;

    public int time;

    // 关卡下面有题型数组，每一个题型上面还有消除自己的数据
    public GameStageData[] stages;

    public float scoreBase;

    public float scoreRate;

    public float comboBase;

    public float comboRate;

    public int curStageIndex;

    public static GameData instance { get; private set; }

    public static void Load(GameData data)
    {
        instance = data;
        instance.Load();
    }

    public static string playing
    {
        get
        {
            if (instance != null)
                return instance.id;
            return "";
        }
    }

    public GameStageData stage
    {
        get
        {
            if (stages.Length > curStageIndex)
            {
                return stages[curStageIndex];
            }

            return null;
        }
    }

    private void Load()
    {
        foreach (var v in stages)
        {
            v.Load();
        }
    }

    public bool isComplete
    {
        get { return curStageIndex == stages.Count(); }
    }
}
