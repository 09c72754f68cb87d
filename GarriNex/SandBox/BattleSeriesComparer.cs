/*
 * Ranks two series values, returning 1, -1 or 0. The checks run in a fixed order, so earlier rules
 * win. Compare is static and needs no instance.
 */
namespace GarriNex.SandBox
{
    using UnityEngine;

    public class BattleSeriesComparer
    {
        public BattleSeriesComparer() { }
        public static int Compare(int series1, int series2)
        {
            if (series1 == series2)
            {
                return 0;
            }
            else if (series1 == 4 || series2 == 6)
            {
                // Reached when series1 is 4 or series2 is 6. So Compare(4, 6) returns 1, and
                // Compare(6, 4) returns -1 at the next branch.
                return 1;
            }
            else if (series1 == 6 || series2 == 4)
            {
                return -1;
            }
            else if (series1 == 5 || series2 == 5)
            {
                return 0;
            }
            else
            {
                // Values 1, 2 and 3 form a cycle: 1 loses to 2, 2 loses to 3, and 3 loses to 1.
                // Any other pair wins, so Compare(1, 3) returns 1. A series1 outside these values
                // returns 0.
                switch (series1)
                {
                    case 1:
                        if (series2 == 2) return -1;
                        else return 1;
                    case 2:
                        if (series2 == 3) return -1;
                        else return 1;
                    case 3:
                        if (series2 == 1) return -1;
                        else return 1;
                    default:
                        return 0;
                }
            }
        }
    }
}
