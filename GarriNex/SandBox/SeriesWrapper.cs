/*
 * Holds one owner's series along with its current and maximum absorb values. The constructor sets
 * the fields once and the properties only read them, so a change needs a new instance.
 */
namespace GarriNex.SandBox
{
    using UnityEngine;

    public class SeriesWrapper
    {
        long owner;
        int series;
        int absorb_value;
        int max_absorb_value;

        /// <summary>
        /// absorb_max_value is stored as MaxAbsorbValue, and nothing checks that absorb_value stays
        /// within it.
        /// </summary>
        public SeriesWrapper(long owner, int series, int absorb_value, int absorb_max_value)
        {
            this.owner = owner;
            this.series = series;
            this.absorb_value = absorb_value;
            this.max_absorb_value = absorb_max_value;
        }

        public long Owner
        {
            get { return owner; }
        }

        public int Series
        {
            get { return series; }
        }

        public int AbsorbValue
        {
            get { return absorb_value; }
        }

        public int MaxAbsorbValue
        {
            get { return max_absorb_value; }
        }
    }
}
