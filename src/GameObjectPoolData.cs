/*
 * Tags a pooled instance with its pool key and pool, and removes it from that pool's list when
 * destroyed.
 */
using UnityEngine;

public class GameObjectPoolData : MonoBehaviour
{
    public GameObjectPool pool;
    public string resourcePath;

    void OnDestroy()
    {
        if (pool != null)
        {
            pool.RemoveGameObject(this);
        }       
    }
}
