/*
 * A popup for a slot that holds a rune. Setup reads the rune from the guardian's slot and fills in
 * its name, grade stars, level, experience gauge, usable class, sockets and five options. Its
 * buttons open the enchant screen or the unequip popup. Hide releases the owner's update_lock, and
 * the panel is deactivated when the fade-out ends.
 */
using UnityEngine;

using TelteLor.UI;
using GarriNex.Popup;
using GarriNex.SandBox;

namespace GarriNex.MainUI
{
    public class UI_Guardian_Equip_Menu_Enchant : PopupPanel
    {
        public UI_Guardian_Equip owner;

        public TextLabel txt_name;
        public TextLabel txt_level;
        public MeshSprite ms_star;
        public SpriteGauge exp_gauge;

        public TextLabel txt_available_class;
        public TextLabel txt_socket;

        public UI_Guardian_Rune_option[] options;

        public UI_GuardianBoxV2.StateButton btn_enchant;
        public ButtonControl btn_unequip_rune;

        GameItem game_item;
        GarriNex.SandBox.Guardian owner_guardian;
        short selected_slot_id;

        public override void Awake()
        {
            base.Awake();
            btn_enchant.SetCallback(gameObject, "OnBtnEnchant");
            btn_unequip_rune.SetCallback(gameObject, "OnBtnUnequipRune");
        }

        /// <summary>
        /// Hands the rune and its guardian to the enchant screen, then hides the summon and equip
        /// panels.
        /// </summary>
        void OnBtnEnchant(ButtonControl b)
        {
            UI_RuneEnchant.instance.Show();
            UI_RuneEnchant.instance.SetTargetItem(game_item, owner_guardian);
            UI_GuardianBoxV2.instance.HideSummonAndEquip();
        }

        void OnBtnUnequipRune(ButtonControl b)
        {
            if (null != game_item)
                UI_Popup_UnEquipItem.Spawn_UnEquipGuardianRune(owner_guardian.GuardianUid, selected_slot_id);
        }

        /// <summary>
        /// Must be called for a slot that holds a rune. game_item is used without a null check
        /// here, although OnBtnUnequipRune checks it.
        /// </summary>
        public void Setup(GarriNex.SandBox.Guardian g, short slot_id)
        {
            owner_guardian = g;
            game_item = g.GetEquipedItem(slot_id);
            selected_slot_id = slot_id;

            txt_name.SetText(game_item.GetName());
            ms_star.SetRepeatCount(game_item.GetGrade());
            txt_level.SetText(MultiLangTable.GetString("GUARDIAN_DESC_LEVEL",
                game_item.EnchantedLevel, game_item.MaxEnchantableLevel));

            // The gauge shows progress within the current level. The start is 0 at level 0, or the
            // table exp for GetItemGarrinexDataKey(0) otherwise, and the end is the table exp for
            // GetItemGarrinexDataKey(1). For example, with a start of 100, an end of 250 and Exp
            // 160, the gauge is (160 - 100) / (250 - 100) = 0.4.
            if (game_item.EnchantedLevel < game_item.MaxEnchantableLevel)
            {
                long min_exp = game_item.EnchantedLevel > 0
                    ? RefEnchantLevelExp.GetInstance()._table_data[
                    game_item.GetItemGarrinexDataKey(0)].exp : 0;
                long max_exp = RefEnchantLevelExp.GetInstance()._table_data[
                    game_item.GetItemGarrinexDataKey(1)].exp;

                max_exp -= min_exp;

                min_exp = game_item.Exp - min_exp;

                if (0 == min_exp)
                    exp_gauge.SetGaugeNow(0);
                else
                {
                    float rate = (float)min_exp / (float)max_exp;
                    exp_gauge.SetGaugeNow(rate);
                }

                btn_enchant.btn_enable = true;
            }
            else
            {
                exp_gauge.SetGauge(1f);
                btn_enchant.btn_enable = false;
            }

            txt_available_class.SetText(
                GarriNex.SandBox.Guardian.GetGuardianTypeName(
                game_item.GetRefItem().available_class));
            txt_socket.SetText(game_item.GetRuneSlotString());

            // Item options are numbered from 1, so option i + 1 fills options[i], which needs at
            // least five entries.
            for (int i = 0; i < 5; ++i)
            {
	            GameItemOption option =
		            game_item.GetItemOption(i + 1);
                options[i].Setup(option, game_item.EnchantedLevel);
            }
        }

        void OnFadeEnd()
        {
            if (is_fade_out) gameObject.SetActive(false);
        }

        public void Show()
        {
            if (gameObject.activeSelf)
                return;

            gameObject.SetActive(true);
            this.FadeIn();
        }

        /// <summary>
        /// Calling Hide on a panel that is already inactive does nothing, so Restore is not called
        /// in that case.
        /// </summary>
        public void Hide()
        {
            if (!gameObject.activeSelf)
                return;

            this.FadeOut();
            owner.Restore();
        }
    }
}
