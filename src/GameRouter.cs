/*
 * Holds a link path between two board positions with up to two turning points. ToArray gives the
 * points in drawing order, from start through the joints to the end. ToStringForKey identifies the
 * route by its endpoints alone.
 */
using System.Collections.Generic;

public class GameRouter {

    public (int, int) from;
    public (int, int) to;
    public (int, int)? joint1;
    public (int, int)? joint2;

    public GameRouter((int, int) from, (int, int) to) {
        this.from = from;
        this.to = to;
        this.joint1 = null;
        this.joint2 = null;
    }

    /// <summary>
    /// Endpoints are ignored; once joint1 is set, every further call overwrites joint2.
    /// </summary>
    public void Join((int, int) joint) {
        if (joint == from || joint == to) {
            return;
        }
        if (this.joint1 != null) {
            this.joint2 = joint;
        }
        else {
            this.joint1 = joint;
        }
    }

    public List<(int, int)> ToArray() {
        List<(int, int)> result = new List<(int, int)>();
        result.Add(from);
        if (joint1 != null) {
            result.Add(joint1.Value);
        }
        if (joint2 != null) {
            result.Add(joint2.Value);
        }
        result.Add(to);
        return result;
    }

    /// <summary>
    /// Reversed endpoints give the same key, and joints do not affect it.
    /// </summary>
    public string ToStringForKey() {
        return GameUtil.PositionsToStringForKey(this.from, this.to);
    }
}
