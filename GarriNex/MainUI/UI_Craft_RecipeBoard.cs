/*
 * Scrollable recipe list for crafting. Show refreshes the active slots and rebuilds the list,
 * raises the input layer and moves both this board and the craft tables onto it, then fades in.
 * The matching LayerDown runs in OnFadeEnd after Hide's fade-out. Selecting a recipe moves the
 * single shared description panel under that entry and scrolls it to the top; clicking the same
 * entry again collapses it.
 */
using UnityEngine;
using System.Collections.Generic;
using TelteLor;
using TelteLor.UI;
using TelteLor.Scene;
using GarriNex;
using GarriNex.SandBox;
using GarriNex.Popup;
using TelteLor.MiniJSON;

namespace GarriNex.MainUI
{
    public class UI_Craft_RecipeBoard : ScrollBoardControl
    {
        public static UI_Craft_RecipeBoard instance;

        /// <summary>
        /// Single-bit masks 1, 2 and 4; CHAR_MASK_ALL is 15, which sets those three bits plus 8.
        /// </summary>
        private const int CHAR_MASK_WARRIOR = 1;
        private const int CHAR_MASK_ARCHER = 2;
        private const int CHAR_MASK_SORCERESS = 4;
        private const int CHAR_MASK_ALL = 15;

        public PopupPanel popup_panel;
        public UI_Craft_Recipe item_source;
        public UI_Craft_RecipeDesc desc;
        public ButtonControl btn_close;
        public UI_Craft_Tables craft_table;

        PlayerCharacter cur_character;
        PcCraft cur_craft;
        /// <summary>
        /// -1 forces the slot views to be rebound on the next check.
        /// </summary>
        int craft_revision_id = -1;

        void InitSingleton()
        {
            instance = this;
            gameObject.SetActive(false);
            btn_close.SetCallback( gameObject, "OnBtnClose" );
        }

        public void Show()
        {
            Check_n_Refresh();
            InputModule.LayerUp();
            BaseControl.SetInputLayer( this.transform, InputModule.layer );
            BaseControl.SetInputLayer( UI_Craft_Tables.instance.transform, InputModule.layer );
            BgManager.HideMainHud_Bottom();
            gameObject.SetActive(true);
            popup_panel.FadeIn();
        }

        public void Hide()
        {
            BgManager.ShowMainHud_Bottom();
            popup_panel.FadeOut();
        }

        /// <summary>
        /// The input layer is lowered only after the fade-out completes, pairing with the LayerUp
        /// in Show.
        /// </summary>
        void OnFadeEnd( bool is_fade_out )
        {
            if( is_fade_out )
            {
                gameObject.SetActive( false );
                InputModule.LayerDown();
            }
        }

        void OnBtnClose(ButtonControl b)
        {
            BgManager.instance.EndCraft();
        }

        protected override void OnSelChanged(ScrollBoardItem new_item)
        {
            base.OnSelChanged(new_item);

            HideItem(desc.transform);
            desc.gameObject.SetActive(true);

            // The shared panel is reparented under the chosen entry, filled in, and faded in from
            // transparent.
            ChildAttachData.AttachToParent(new_item.transform, desc.transform);
            desc.Setup((UI_Craft_Recipe)new_item);
            desc.SetFadeOut();
            desc.FadeIn();

            // Scroll so that the selected entry sits at the top.
            force_scroll_to_item = new_item;
            force_scroll_to_top = true;

            BgManager.instance.StartCraftExtraAni();
        }

        protected override void OnSameSelClicked()
        {
            HideItem(desc.transform);

            selected_item.OnDeselected();
            selected_item = null;
        }

        // 인스턴스를 만들어 냅니다.
        UI_Craft_Recipe MakeNew()
        {
            // Clones the template, activates the copy, sets its owner and attaches it under
            // scroll_root.
            GameObject go = (GameObject)Object.Instantiate(item_source.gameObject);
            go.gameObject.SetActive(true);

            UI_Craft_Recipe new_item = go.GetComponent<UI_Craft_Recipe>();
            new_item.owner = this;
            ChildAttachData.AttachToParent(scroll_root, new_item.transform);

            return new_item;
        }

        void Check_n_Refresh()
        {
            // Nothing is refreshed until a character model with data exists.
            if( MainControl.instance.GetCharModel() == null ) return;
            if( MainControl.instance.GetCharModel().char_data == null ) return;

            // Switching character swaps the craft data and resets the revision so that the slots
            // are rebound.
            if( cur_character != MainControl.instance.GetCharModel().char_data )
            {
                cur_character = MainControl.instance.GetCharModel().char_data;
                cur_craft = cur_character.GetCraft();
                craft_revision_id = -1;
            }

            // Slot views are rebound only when the craft revision changes, but the recipe list is
            // rebuilt on every call.
            if (craft_revision_id != cur_craft.revision)
            {
                craft_revision_id = cur_craft.revision;
                craft_table.RefreshActiveSlots(cur_craft);
            }

            RefreshData();
        }

        void RefreshData()
        {
            // The template and description panel are hidden before the existing entries are
            // removed; every entry is then created anew.
            HideItem(new Component[]{item_source, desc});
            RemoveAllItems();

            List<UI_Craft_Recipe> tmp_list = new List<UI_Craft_Recipe>();


            int char_mask = 0;
            // The mask is always CHAR_MASK_ALL, so the list does not depend on the current
            // character.
            char_mask = CHAR_MASK_ALL;

            RefCraft.RefCraft_Record[] recipe = RefCraft.GetInstance().GetList(char_mask);
            for( int i=0; i<recipe.Length; i++ )
            {
                UI_Craft_Recipe new_recipe = MakeNew();
                new_recipe.Setup(recipe[i]);

                tmp_list.Add(new_recipe);
            }

            // items has to be assigned before PostBuildItemList runs.
            items = tmp_list.ToArray();

            PostBuildItemList();
        }

    }
}
