/*
 * One selectable level tile on a terrain, showing its number through a MainlandLevelLabel, a
 * material chosen by its state, and a pooled arrow on the level just below maxUnlockLevel.
 * Repeated Show calls for the same level only swap the material when the state changed.
 */
using UnityEngine;

public class MainlandLevel : MonoBehaviour
{
    private Vector3 arrowOffestPos = new Vector3(0.124f, -1.7f, 0.264f);
    private Vector3 arrowAngle = new Vector3(0f, 0f, -90f);
    private Vector3 arrowScale = new Vector3(0.5f, 0.5f, 0.5f);

    public int index { get; private set; }
    public int level { get; private set; }

    public Material waitTexture;
    public Material playedTexture;
    public Material playingTexture;

    public MainlandLevelLabel label;
    public MeshRenderer meshRenderer;

    int currentState = 0;

    /// <summary>
    /// State 1 means played, 2 playing, and any other value waiting.
    /// </summary>
    private Material GetTexture(int state)
    {
        switch (state)
        {
            case 1:
                return playedTexture;
            case 2:
                return playingTexture;
            default:
                return waitTexture;
        }
    }

    GameObject arrowPrefab;

    public bool Select(Ray ray)
    {
        RaycastHit result;
        // Tests only this tile's box collider, up to a distance of 100000.
        return GetComponent<BoxCollider>().Raycast(ray, out result, 100000);
    }

    public void Show(int level, int maxUnlockLevel)
    {
        // With maxUnlockLevel 5 the arrow goes on level 4. Once it exists, the early return also
        // skips the label and material refresh.
        if (maxUnlockLevel - 1 == level)
        {
            if (arrowPrefab != null)
            {
                return;
            }
            arrowPrefab = GameObjectPool.Instance.GetPrefabToMainland("prefabs/MainlandArrow", arrowOffestPos, arrowAngle, transform);
            arrowPrefab.transform.localScale = arrowScale;
        }
        else
        {
            if (arrowPrefab != null)
            {
                GameObjectPool.Instance.ReleaseObject(arrowPrefab);
            }
            arrowPrefab = null;
        }

        // this.level starts at 0, so level 0 and below always take the full refresh below.
        if (level > 0)
        {
            if (this.level == level)
            {
                if (MainlandData.GetLevelState(level) != currentState)
                {
                    currentState = MainlandData.GetLevelState(level);
                    meshRenderer.material = GetTexture(currentState);
                }
                return;
            }
        }

        this.level = level;
        label.Show(level);

        currentState = MainlandData.GetLevelState(level);
        meshRenderer.material = GetTexture(currentState);
    }
}
