/*
 * Manages one block of the mainland map: a terrain prefab that holds a run of levels, plus a
 * decoration model, both obtained asynchronously from GameObjectPool. Show selects the model data
 * for a level, swaps the terrain if the model index changed, and numbers the block's levels from
 * its starting level. Loading is chained: ShowMainlandModel requests the terrain,
 * TerrainLoadFinish stores it, requests the model and refreshes the levels, and ModelLoadFinish
 * attaches the model and hides the defaultLand placeholder. Until a terrain is set, levels is
 * empty and GetlevelPostionXToIndex returns 0.
 */
using System.Collections.Generic;
using UnityEngine;

public class MainlandBlock : MonoBehaviour
{
    public GameObject defaultLand;

    public int index { get; private set; }
    public int capacity { get; private set; }
    public int level { get; private set; }
    private MainlandModelData data;

    private Vector3 terrainPostion = Vector3.zero;
    private Vector3 terrainRotation = new Vector3(90, 0, 0);
    private GameObject terrainPrefab;

    private Vector3 modelRotation = new Vector3(0, -90, 0);
    private Vector3 modelPostion = Vector3.zero;

    public int minLevel
    {
        get
        {
            return level;
        }
    }

    public int maxLevel
    {
        get
        {
            // For example level 18 with capacity 9 gives 27.
            return level + capacity;
        }
    }

    public int maxUnlockLevel;

    private MainlandTerrain terrain
    {
        get;
        set;
    }

    public List<MainlandLevel> levels
    {
        get
        {
            if (!terrain)
            {
                // A new empty list on each access while no terrain is loaded, so callers' loops
                // simply do nothing.
                return new List<MainlandLevel>();
            }
            else
            {
                return terrain.GetLevels();
            }
        }
    }

    public void Initialize(int index)
    {
        this.index = index;
        data = MainlandData.GetModelData(index);
        capacity = data.capacity;
    }

    public void Cache()
    {
        gameObject.SetActive(false);
    }

    public void Uncache()
    {
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Returns the first level whose collider the ray hits, in the order the terrain lists them.
    /// </summary>
    public MainlandLevel Select(Ray ray)
    {
        foreach (var level in levels)
        {
            if (level.Select(ray))
            {
                return level;
            }
        }
        return null;
    }

    public void Show(int level, int maxUnlockLevel)
    {
        ShowMainlandModel(level);
        this.level = level;
        this.maxUnlockLevel = maxUnlockLevel;

        // Level i of the block is numbered level + i; starting at 9 gives 9, 10, 11 and so on.
        for (int i = 0; i < levels.Count; i++)
        {
            levels[i].Show(this.level + i, maxUnlockLevel);
        }
    }

    private int currentIndex = -1;
    public bool ShowMainlandModel(int level)
    {
        // Integer division gives nine levels per model: levels 0 to 8 map to 0 and 9 to 17 map to
        // 1. The equality check runs before clamping, and returning false means the current
        // terrain is kept.
        int index = level / 9;
        if (currentIndex == index)
        {
            return false;
        }
        if (index < 0)
        {
            index = 0;
        }
        currentIndex = index;

        data = MainlandData.GetModelData(index);
        capacity = data.capacity;

        // The old decoration model goes back to the pool before the terrain that contains it.
        if (terrain != null)
        {
            if (terrain.mode != null)
            {
                GameObjectPool.Instance.ReleaseObject(terrain.mode);
            }
            GameObjectPool.Instance.ReleaseObject(terrain.gameObject);
        }
        defaultLand.SetActive(true);
        // With a pooled terrain, TerrainLoadFinish runs synchronously inside this call.
        GameObjectPool.Instance.GetPrefab(data.bundleName, data.name, terrainPostion, terrainRotation, transform, TerrainLoadFinish);
        return true;
    }

    public void TerrainLoadFinish(GameObject prefab)
    {
        if (prefab == null)
        {
            return;
        }

        terrain = prefab.GetComponent<MainlandTerrain>();

        // The model is parented to the terrain's container, using the data stored by the latest
        // ShowMainlandModel call.
        GameObjectPool.Instance.GetPrefab(data.bundleModel, data.modelName, modelPostion, modelRotation, terrain.modelContainer.transform, ModelLoadFinish);
        // Levels are refreshed here because the new terrain supplies a new level list.
        for (int i = 0; i < levels.Count; i++)
        {
            levels[i].Show(this.level + i, maxUnlockLevel);
        }
    }

    public void ModelLoadFinish(GameObject prefab)
    {
        if (prefab == null)
        {
            return;
        }

        terrain.ShowModel(prefab);
        defaultLand.SetActive(false);
    }

    public float GetlevelPostionXToIndex(int index)
    {
        if (terrain == null)
        {
            return 0;
        }
        return terrain.GetlevelPostionXToIndex(index);
    }
}
