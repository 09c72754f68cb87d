/*
 * Connector line between talent slots; its only action is showing or hiding its arrow.
 */
using UnityEngine;

namespace GarriNex.MainUI
{
    public class UI_Training_Talent_Item_Line : MonoBehaviour
    {
        public Transform arrow;

        void Start()
        {
        }

        void Update()
        {
        }

        public void ShowArrow(bool b)
        {
            arrow.gameObject.SetActive(b);
        }
    }
}
