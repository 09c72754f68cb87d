/*
 * Help popup that breaks a guardian's stats into parts. Attack and shield are shown as a base
 * value plus a bonus, critical rate and critical damage as percentages, and the runes of its
 * equipped items as description text. Show fills the labels, activates and fades in, while Hide
 * deactivates at once without a fade.
 */
using UnityEngine;
using TelteLor.UI;
using GarriNex.SandBox;
using System.Collections.Generic;
using TelteLor.MiniJSON;
using TelteLor.Scene;

namespace GarriNex.MainUI
{	
	public class UI_Guardian_Info_Help : AlphaFader
	{
		public TextLabel txt_base_force;
		public TextLabel txt_force_Added;
		public TextLabel txt_base_shield;
		public TextLabel txt_shield_Added;
		public TextLabel txt_critical_rate;
		public TextLabel txt_add_critical_dmg;
		public TextLabel txt_rune_desc;


		private void Setup(Guardian g)
		{
			double baseAtk = g.GetGuardianBaseAttack();
			// The bonus is total minus base, e.g. attack 1500 with base 1200 shows "+300".
			double addAtk = g.GetGuardianAttack() - baseAtk;

			txt_base_force.SetText(baseAtk.ToString("N0"));
			txt_force_Added.SetText(string.Format("+{0}", addAtk.ToString("N0")));

			double baseShi = g.GetGuardianBaseShield();
			double addShi = g.GetGuardianShield() - baseShi;

			txt_base_shield.SetText(baseShi.ToString("N0"));
			txt_shield_Added.SetText(string.Format("+{0}", addShi.ToString("N0")));

			double crt = g.GetCriticalRateForView();
			// "F2" keeps two decimals, so 12.5 shows as "12.50%".
			txt_critical_rate.SetText(string.Format("{0}%", crt.ToString("F2")));

			double addCrt = g.GetCriticalDamageRateForView();
			txt_add_critical_dmg.SetText(string.Format("{0}%", addCrt.ToString("F2")));


			GameItem[] items = g.GetEquipedItem();
			List<TextLabel.TextBlock> runeList = new List<TextLabel.TextBlock>();

			if (items != null && items.Length > 0)
			{
				Color g_color = Color.blue;
				foreach (GameItem item in items)
				{
					// Reads option indices 1 to 5 of each item. Once the list has content, a
					// newline block is inserted before each option. Only options whose status is
					// Complete add descriptions, built with the item's enchanted level.
					for (int c = 0; c < 5; ++c)
					{
						if (0 != runeList.Count)
						{
							var n = new TextLabel.TextBlock();
							n.text = "\n";
							runeList.Add(n);
						}

						int option_index = c + 1;
						GameItemOption option = item.GetItemOption(option_index);

						if (option.activation_status == GameItemOption.ActivationStatus.Complete)
						{
							runeList.AddRange(option.GetOptionRuneDesc((short)item.EnchantedLevel, false));
						}
					}
				} //foreach (GameItem item in items)
				// Every rune line gets the same blue color.
				foreach (TextLabel.TextBlock tb in runeList)
				{
					tb.color = g_color;
				}

				txt_rune_desc.SetTextBlocks(runeList.ToArray());
			}
			else
			{
				// Null or empty equipment gives an empty description.
				txt_rune_desc.SetText(string.Empty);
			}
		}

		public void Show(Guardian g)
		{
			Setup(g);
			this.gameObject.SetActive(true);
			FadeIn();
		}

		public void Hide()
		{
			this.gameObject.SetActive(false);
		}
	}
}
