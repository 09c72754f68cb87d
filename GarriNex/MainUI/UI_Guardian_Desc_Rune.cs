/*
 * Fills a rune (guardian stone) description panel from the stone held by desc_target_slot, and
 * does nothing when that slot has no stone. Setup writes the name, the enchant level, the star
 * count, the enchant exp gauge, the class text and the socket text. It then uses IsMaterialMenu
 * and show_type to pick which button root is shown, colours the class and socket labels, and
 * enables the buttons. RefreshDesc fills the option rows and adds their extra wrapped lines to
 * additional_line_count. Setup sets that count back to 0, so the count covers a single RefreshDesc
 * pass only when Setup runs before it.
 */
using TelteLor;
using TelteLor.UI;
using GarriNex.SandBox;
using UnityEngine;

namespace GarriNex.MainUI
{
	public class UI_Guardian_Desc_Rune : UI_Guardian_DescBase
	{
		public SpriteGauge exp_gauge;
		public TextLabel txt_enchanted;
		public TextLabel txt_available_class;
		public TextLabel txt_socket_type;
		public MeshSprite ms_star;

		public UI_Guardian_Rune_option[] options;

		public Transform root_material_menu_equip_enchant;
		public Transform root_material_menu_material_only;

		public UI_GuardianBoxV2.StateButton btn_enchant;
		public UI_GuardianBoxV2.StateButton btn_sell;
		public UI_GuardianBoxV2.StateButton btn_select_matrial_enchant;
		public UI_GuardianBoxV2.StateButton btn_select_matrial_equip;
		public UI_GuardianBoxV2.StateButton btn_select_matrial;

		public UI_Guardian_Desc_Rune()
		{
		}

		public override void RefreshDesc()
		{
			GameItem gameItem = desc_target_slot.GetGuardianStone();
			for (int i = 0; i < options.Length; i++)
			{
				// Option indices are 1-based, so options[i] shows option i + 1; an empty option
				// has its text cleared but is still measured.
				GameItemOption itemOption = gameItem.GetItemOption((i + 1));
				if (itemOption != null)
				{
					options[i].Setup(itemOption, gameItem.EnchantedLevel);
				}
				else
				{
					options[i].txt_option.SetText(string.Empty);
				}
				options[i].txt_option.MakeLetters();
				// Each option that wraps past one line adds its extra lines to the count: an
				// option of 3 lines adds 2, while a one-line or cleared option adds 0.
				additional_line_count += (options[i].txt_option.GetTextBlockLineCounts() - 1);
			}
		}
		public override void Setup()
		{
			GameItem guardianStone = desc_target_slot.GetGuardianStone();
			if (guardianStone == null)
			{
				return;
			}
			else
			{
				txt_name.SetText(guardianStone.GetName());
				txt_enchanted.SetText(string.Format("{0} {1}/{2}", MultiLangTable.GetString("INVENTORY_ITEM_ENCHANT_LEVEL"), guardianStone.EnchantedLevel, guardianStone.MaxEnchantableLevel));
				ms_star.SetRepeatCount(guardianStone.GetGrade());
				if (guardianStone.EnchantedLevel < guardianStone.MaxEnchantableLevel)
				{
					// Progress inside the current enchant level is measured between the exp of the
					// table row keyed by GetItemGarrinexDataKey(0), or 0 at enchant level 0, and
					// the row keyed by GetItemGarrinexDataKey(1); e.g. rows of 100 and 300 with
					// stone Exp 200 give a span of 200, progress of 100 and a gauge of 0.5.
					long exp = (guardianStone.EnchantedLevel > 0) ? RefEnchantLevelExp.GetInstance()._table_data[guardianStone.GetItemGarrinexDataKey(0)].exp : 0L;
					long exp_span = RefEnchantLevelExp.GetInstance()._table_data[guardianStone.GetItemGarrinexDataKey(1)].exp;
					exp_span -= exp;
					exp = guardianStone.Exp - exp;
					if (exp == 0L)
					{
						this.exp_gauge.SetGaugeNow(0f);
					}
					else
					{
						float gauge = (float)exp / (float)exp_span;
						this.exp_gauge.SetGaugeNow(gauge);
					}
				}
				else
				{
					// A stone at its max enchant level shows a full gauge, and the exp tables are
					// not read.
					this.exp_gauge.SetGauge(1f);
				}

				this.txt_available_class.SetText(Guardian.GetGuardianTypeName(guardianStone.GetRefItem().available_class));
				this.txt_socket_type.SetText(guardianStone.GetRuneSlotString());

				// 인첸 구현전 추가분 계산방어
				additional_line_count = 0;

				if (IsMaterialMenu)
				{
					// Only the Rune_Compair and Rune_Equip show types get the equip/enchant button
					// root; every other show type gets the material-only root.
					bool is_Enchant = show_type == UI_Guardian_BoardV2.ShowType.Rune_Compair || show_type == UI_Guardian_BoardV2.ShowType.Rune_Equip;
					this.root_material_menu_equip_enchant.gameObject.SetActive(is_Enchant);
					this.root_material_menu_material_only.gameObject.SetActive(!is_Enchant);

					if (is_Enchant)
					{
						// The enchant material button is disabled once EnchantedLevel has reached
						// MaxEnchantableLevel.
						this.btn_select_matrial_enchant.btn_enable = !(guardianStone.MaxEnchantableLevel == guardianStone.EnchantedLevel);

						Guardian guardian = UI_GuardianBoxV2.instance.equip_manager.maneged_guardian;
						short selectedEquipIndex = UI_GuardianBoxV2.instance.equip_manager.SelectedEquipIndex; // slot index

						// Both checks run against the guardian and slot that equip_manager is
						// editing. Either failure paints its label red and disables the equip
						// button, so the user can see which rule blocked the rune.
						bool isAvailableRuneSlot = true;
						if (guardian.IsAvailableRuneClass(guardianStone))
						{
							this.txt_available_class.SetColor(new Color(0.7490196f, 0.5803922f, 0.3960784f));
						}
						else
						{
							this.txt_available_class.SetColor(Color.red);
							isAvailableRuneSlot = false;
						}

						if (guardian.IsAvailableEquipShape(selectedEquipIndex, guardianStone))
						{
							this.txt_socket_type.SetColor(Color.white);
						}
						else
						{
							this.txt_socket_type.SetColor(Color.red);
							isAvailableRuneSlot = false;
						}
						// The equip button reads as a change when the selected equip slot already
						// holds an item, and as a plain equip when it is empty.
						GameItem equip = guardian.GetEquipedItem(selectedEquipIndex);
						if (equip != null)
						{
							this.btn_select_matrial_equip.text = MultiLangTable.GetString("GUARDIAN_RUNE_CHANGE_EQUIP_BTN");
						}
						else
						{
							this.btn_select_matrial_equip.text = MultiLangTable.GetString("GUARDIAN_RUNE_EQUIP_BTN");
						}
						this.btn_select_matrial_equip.btn_enable = isAvailableRuneSlot;
					}
					else
					{
						GameItem matrial = UI_RuneEnchant.instance.GetTargetItem();
					}
				}
				else
				{
					// Outside the material menu the labels are set back to their normal colours,
					// because an earlier material-menu pass on this panel may have painted them
					// red.
					this.txt_available_class.SetColor(new Color(0.7490196f, 0.5803922f, 0.3960784f));
					this.txt_socket_type.SetColor(Color.white);
					this.btn_enchant.btn_enable = !(guardianStone.MaxEnchantableLevel == guardianStone.EnchantedLevel);
				}
			}
		}
	}
}
