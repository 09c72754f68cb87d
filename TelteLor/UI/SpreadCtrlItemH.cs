using UnityEngine;

namespace TelteLor.UI
{
    // One item of a SpreadControl row, with the count of alarms pending on its menu.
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
