/*
 * Draws one route as straight segments with effects at its points, then removes itself. Show
 * creates a segment for each pair of consecutive route points and places effect objects next to
 * the board cells. It then starts Countdown, which destroys the line and its effects 0.4 seconds
 * later. The effects are not children of the line, so Countdown and OnDestroy remove them
 * explicitly.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameRouterLine : MonoBehaviour {

    public GameObject segmentPrefab;
    List<GameObject> effectPrefabs = new List<GameObject>();

    public IEnumerator Countdown() {
        yield return new WaitForSeconds(0.4f);
        transform.SetParent(null, false);
        Destroy(gameObject);
        // Destroy is deferred, so OnDestroy runs after Clear and finds the list empty.
        for (int i = 0; i < effectPrefabs.Count; i++) {
            Destroy(effectPrefabs[i]);
        }
        effectPrefabs.Clear();
    }

    /// <summary>
    /// A line destroyed before its countdown ends, as GameRouterContainer does on enable, takes its
    /// hit effects with it.
    /// </summary>
    void OnDestroy() {
        for (int i = 0; i < effectPrefabs.Count; i++) {
            Destroy(effectPrefabs[i]);
        }
    }

    /// <summary>
    /// Example route from, joint, to: step 0 puts Hit at from; step 1 is the last, so XianJie goes
    /// on the joint and Hit on to. A two-point route puts Hit at both ends in step 0.
    /// </summary>
    public void Show(GameBoard board, GameRouter router) {
        List<(int, int)> segments = router.ToArray();
        for (int i = 0; i < segments.Count - 1; i++) {

            GameObject segmentObject = Instantiate(this.segmentPrefab);
            GameRouterSegment segment = segmentObject.GetComponent<GameRouterSegment>();
            segment.transform.SetParent(transform, false);
            segment.Show(board, segments[i], segments[i + 1]);
            Debug.Log(string.Format("{0} {1} {2} {3}", segments[i].Item1, segments[i].Item2, segments[i + 1].Item1, segments[i + 1].Item2));
            if (i == 0) {
                ShowEffect("Hit", board, segments[i]);
                if (i == segments.Count - 2) {
                    ShowEffect("Hit", board, segments[i + 1]);
                }
            }
            else if (i == segments.Count - 2) {
                ShowEffect("XianJie", board, segments[i]);
                ShowEffect("Hit", board, segments[i + 1]);
            }
            else {
                ShowEffect("XianJie", board, segments[i]);
            }
        }
        StartCoroutine(Countdown());
    }

    /// <summary>
    /// Each effect is parented to the cell's parent and placed at the cell's local position, so it
    /// lines up with the cell without being a child of the line.
    /// </summary>
    public void ShowEffect(string name, GameBoard board, (int, int) segment) {
        GameObject effect = Instantiate(AssetManager.GetEffect(name), board.GetCell(segment).transform.parent);
        effect.transform.localPosition = board.GetCell(segment).transform.localPosition;
        effectPrefabs.Add(effect);
    }
}
