/*
 * A popup for an empty rune slot. Showing it switches the board to the rune-equip view and fades
 * it in once. Hiding it fades it out and calls Restore to release the owner's update_lock. When
 * the fade-out ends, it is deactivated.
 */
using UnityEngine;

using TelteLor.UI;
using GarriNex.Popup;
using GarriNex.SandBox;

namespace GarriNex.MainUI
{
    public class UI_Guardian_Equip_Menu_Empty : PopupPanel
    {
        public UI_Guardian_Equip owner;

        void OnFadeEnd()
        {
            if (is_fade_out) gameObject.SetActive(false);
        }

        public void Show()
        {
            if (gameObject.activeSelf)
                return;

            UI_GuardianBoxV2.instance.SetShowType(UI_Guardian_BoardV2.ShowType.Rune_Equip);

            gameObject.SetActive(true);
            this.FadeIn();
        }
        
        public void Hide()
        {
            if (!gameObject.activeSelf)
                return;

            this.FadeOut();
            owner.Restore();
        }
    }
}
