/*
 * Stretches one segment of a route line between two board cells and adds a lightning effect sized
 * to match. It works on the cells' RectTransform local positions. The column coordinate decides
 * whether the segment is measured along x or y.
 */
using System;
using UnityEngine;

public class GameRouterSegment : MonoBehaviour {

    public void Show(GameBoard board, (int, int) from, (int, int) to) {
        RectTransform rectTransform = GetComponent<RectTransform>();

        GameCell fromCell = board.GetCell(from);
        GameCell toCell = board.GetCell(to);

        // The segment's pivot starts at the from cell and its rotated height extends toward the to
        // cell.
        rectTransform.localPosition = fromCell.GetComponent<RectTransform>().localPosition;

        GameObject gameObject = Instantiate(AssetManager.GetEffect("Lighting"), base.transform);
        // If both coordinates differ, the segment is treated as horizontal and only the x distance
        // is used.
        if (from.Item1 != to.Item1) {
            // Rotates -90 degrees when the target column is larger and 90 when it is smaller.
            rectTransform.eulerAngles = new Vector3(0, 0, from.Item1 < to.Item1 ? -90 : 90);
            rectTransform.sizeDelta = new Vector2(30, Math.Abs(fromCell.GetComponent<RectTransform>().localPosition.x - toCell.GetComponent<RectTransform>().localPosition.x));

            gameObject.transform.eulerAngles = rectTransform.eulerAngles;
            // Example: cells 200 units apart give a 30 by 200 rectangle and a lightning y scale of
            // 0.7.
            gameObject.transform.localScale = new Vector3(1, 0.0035f * Math.Abs(fromCell.GetComponent<RectTransform>().localPosition.x - toCell.GetComponent<RectTransform>().localPosition.x), 1);
        }
        else {
            // Same row rule: 180 degrees when the target row index is larger, otherwise 0.
            rectTransform.eulerAngles = new Vector3(0, 0, from.Item2 < to.Item2 ? 180 : 0);
            rectTransform.sizeDelta = new Vector2(30, Math.Abs(fromCell.GetComponent<RectTransform>().localPosition.y - toCell.GetComponent<RectTransform>().localPosition.y));

            gameObject.transform.eulerAngles = rectTransform.eulerAngles;
            gameObject.transform.localScale = new Vector3(1, 0.0035f * Math.Abs(fromCell.GetComponent<RectTransform>().localPosition.y - toCell.GetComponent<RectTransform>().localPosition.y), 1);
        }
    }
}
