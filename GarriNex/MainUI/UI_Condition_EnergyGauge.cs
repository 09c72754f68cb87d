/*
 * Tick-mark gauge: Awake collects tick_root's children in hierarchy order, and SetGauge shows the
 * first N of them and hides the rest.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GarriNex.MainUI
{
    public class UI_Condition_EnergyGauge : MonoBehaviour {

        public Transform tick_root;
        private Transform[] ticks;
        
        void Awake()
        {
            List<Transform> temp_tick = new List<Transform>();
            foreach (Transform tick in tick_root)
                temp_tick.Add(tick);
            ticks = temp_tick.ToArray();
        }
	
        void Start () {
        }

        void Update()
        {
        }

        public void SetGauge( int gauge )
        {
            // Clamped to the tick count: with 5 ticks, 3 shows ticks 0 to 2, 9 shows all five and
            // -1 shows none.
            gauge = Mathf.Clamp(gauge, 0, ticks.Length);

            for( int i=0; i<ticks.Length; i++ )
            {
                ticks[i].gameObject.SetActive( i < gauge );
            }
        }
    }
}
