/*
 * Spawns one route line per Show call as a child of this object. Enabling the object removes any
 * lines left from before.
 */
using UnityEngine;

public class GameRouterContainer : MonoBehaviour {

    public Game game;
    public GameObject gameRouterLinePrefab;

    public void Show(GameRouter router) {
        GameObject segmentObject = Instantiate(this.gameRouterLinePrefab);
        GameRouterLine segment = segmentObject.GetComponent<GameRouterLine>();
        segment.transform.SetParent(this.transform, false);
        segment.Show(game.board, router);
    }

    void OnEnable() {
        for (int i = transform.childCount - 1; i >= 0; i--) {
            Transform child = transform.GetChild(i);
            // Destroy takes effect at frame end, so detaching removes the child from the hierarchy
            // at once; looping backward keeps the remaining indexes valid.
            child.SetParent(null, false);
            Destroy(child.gameObject);
        }
    }
}
