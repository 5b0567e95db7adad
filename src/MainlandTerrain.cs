/*
 * Collects the MainlandLevel under each child of levelContianer and that child's local x, in child
 * order, so a level index maps to a horizontal camera target. GetlevelPostionXToIndex returns that
 * x minus half of the inspector offsetX, or just the half value past the end. ShowModel only
 * records a non-null prefab in mode.
 */
using System.Collections.Generic;
using UnityEngine;


public class MainlandTerrain : MonoBehaviour
{
    public GameObject modelContainer;
    public GameObject levelContianer;
    public GameObject mode;

    List<MainlandLevel> levels = new List<MainlandLevel>();

    List<float> levelX = new List<float>();
    public float offsetX = 0.22f;           //因为使用了瓶身左右滚动算法所以  

    public List<MainlandLevel> GetLevels()
    {
        return levels;
    }
    private void Awake()
    {

        foreach (Transform t in levelContianer.transform)
        {
            levels.Add(t.Find("MainlandLevel").GetComponent<MainlandLevel>());
            levelX.Add(t.localPosition.x);
        }
        // Halved once here, so 0.22 becomes 0.11 for every later lookup.
        offsetX *= 0.5f;
    }

    public void ShowModel(GameObject prefab)
    {
        if (prefab == null)
        {
            return;
        }

        mode = prefab;


    }

    /// <summary>
    /// 获取滚动左右参数使用offset 红心的位置
    /// </summary>
    /// <param name="index"></param>
    /// <returns>当前index 红心位置 </returns>
    public float GetlevelPostionXToIndex(int index)
    {
        if (levelX.Count <= index)
        {
            return offsetX;
        }
        return levelX[index] - offsetX;
    }

}
