/*
 * Plain mutable record: two road flags that start true, an iteration counter that starts at zero,
 * separate left and right lists of cells, and one cell reference.
 */
using System.Collections.Generic;

namespace Match3
{
    public class BlockCell
    {
        public bool leftRoad = true;
        public bool rightRoad = true;
        public int iteration = 0;
        public List<Match3_Cell> listPosLeft = new List<Match3_Cell>();
        public List<Match3_Cell> listPosRight = new List<Match3_Cell>();
        public Match3_Cell cell = null;
    };
}
