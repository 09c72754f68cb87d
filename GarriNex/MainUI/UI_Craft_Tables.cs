/*
 * Panel that holds the active craft slot views. RefreshActiveSlots binds the first three views to
 * slot ids 1 to 3 of the given craft data, and other code reaches the panel through the static
 * instance.
 */
using UnityEngine;
using TelteLor;
using TelteLor.UI;
using GarriNex.SandBox;
using GarriNex;

namespace GarriNex.MainUI
{
    public class UI_Craft_Tables : PopupPanel {

        public static UI_Craft_Tables instance;
    
        public UI_Craft_ActiveSlot[] craft_slots;
        public GameObject alram_obj;

        PcCraft cur_crafting;

        void InitSingleton()
        {
            instance = this;
            gameObject.SetActive(false);
        }

        public void Show()
        {
            gameObject.SetActive(true);
            FadeIn();
        }

        public void Hide()
        {
            FadeOut();
        }

        void OnFadeEnd( bool is_fade_out )
        {
            if( is_fade_out )
            {
                gameObject.SetActive( false );
            }
        }

        public void RefreshActiveSlots(PcCraft cur_craft)
        {
            for (int i = 0; i < 3 && i < craft_slots.Length; i++)
            {
                CraftSlot cs = cur_craft.GetCraftSlot((byte)(i+1));
                // A missing slot is logged but still passed to Setup, and a view bound to null
                // skips its Update.
                if (cs == null)
                {
                    Debug.LogError("craft slot data is null : " + (i+1));
                }

                craft_slots[i].Setup(cs);
            }
        }

        public void OnGetAlramInfo()
        {

        }
    }
}
