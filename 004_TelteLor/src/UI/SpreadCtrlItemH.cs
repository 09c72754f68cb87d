using UnityEngine;

namespace TelteLor.UI
{
    /// <summary>
    /// One item of a SpreadControl row, with the count of alarms pending on its menu.
    /// </summary>
    public class SpreadCtrlItemH : MonoBehaviour
    {
        public float width = 1;
        public int alram_count;

        public int GetAlramCount()
        {
            return alram_count;
        }
    }
}
