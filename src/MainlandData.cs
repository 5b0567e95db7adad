/*
 * Static store for mainland data supplied through loader delegates, which must be assigned before
 * Load or the getters run. Model data and the level count are fetched by Load and cached, while
 * level data and states are requested from their loaders on every call.
 */
using System;
using UnityEngine;
using XLua;

public static class MainlandData
{
    public static Func<int, MainlandLevelData> levelDataLoader;
    public static Func<int> levelDataCountLoader;
    public static Func<int, int> levelStateLoader;
    public static Func<MainlandModelData[]> modelDatasLoader;
    public static Func<MainlandModelData> modelDataLoader;

    private static MainlandModelData[] models;
    private static int levelDataCount;

    public static MainlandModelData GetModelData(int index)
    {
        // Wraps around the model list: index 7 with 5 models gives model 2.
        return models[index % models.Length];
    }

    public static MainlandModelData[] GetModelDatas()
    {
        return models;
    }

    public static MainlandLevelData GetLevelData(int index)
    {
        return levelDataLoader(index);
    }

    public static int GetLevelDataCount()
    {
        return levelDataCount;
    }

    public static int GetLevelState(int index)
    {
        return levelStateLoader(index);
    }

    public static void Load()
    {
        if (loaded)
        {
            return;
        }
        models = modelDatasLoader();
        levelDataCount = levelDataCountLoader();
    }

    private static bool loaded;
}
