/*
 * A level-up popup. A caller snapshots a character with SetPreLevelData before the change, then
 * passes the updated character to Check_n_Show. If a snapshot exists and the level went up, the
 * popup builds a text listing only the stats that rose, then shows it and fades in. The OK button
 * fades it out and OnFadeEnd hides it.
 */
using UnityEngine;
using TelteLor;
using TelteLor.UI;

using GarriNex.SandBox;

namespace GarriNex.Popup
{
	/// <summary>
	/// Shows stat gains after a garrinex by comparing against values stored by SetPreLevelData.
	/// </summary>
	public class UI_Popup_GarriNex : PopupPanel
	{
		public TextLabel title;
		public TextLabel desc;
		public ButtonControl btn_ok;
		string callback_method;

		public static UI_Popup_GarriNex instance;

		/// <summary>
		/// A pre_level of zero means no snapshot is pending, and Check_n_Show shows nothing in that
		/// state.
		/// </summary>
		int pre_level = 0;
		int pre_hp = 0;
		long pre_attack = 0;
		int pre_cost = 0;
		int pre_skill_point = 0;
		double pre_critical_rate = 0;
		double pre_critical_damage = 0;
		double pre_dodge_ratio = 0;

		public override void Start()
		{
			base.Start();
			btn_ok.SetCallback( this.gameObject, "OnBtnOk" );
		}

		public override void FadeIn()
		{
			base.FadeIn();

			InputModule.LayerUp();
			BaseControl.SetInputLayer( this.transform, InputModule.layer );
		}

		public override void FadeOut()
		{
			InputModule.LayerDown();

			base.FadeOut();
		}

		void OnFadeEnd(bool is_fade_out)
		{
			if ( is_fade_out )
			{
				this.gameObject.SetActive(false);
			}
			else
			{
			}
		}

		void OnBtnOk( ButtonControl b )
		{
			FadeOut();
		}

		/// <summary>
		/// Only the first instance to initialise is kept; any later copy destroys its own
		/// GameObject.
		/// </summary>
		void InitSingleton()
		{
			if( instance != null ) {
				Destroy( this.gameObject );
				return;
			}

			instance = this;
			this.gameObject.SetActive(false);
		}


		public void Check_n_Show(PlayerCharacter new_pc)
		{
			// For example, a snapshot at level 9 and a new level of 10 shows the popup, while a
			// snapshot at 10 with a new level of 10 does not.
			if(pre_level!=0 && pre_level < new_pc.Level) {
				this.gameObject.SetActive(true);
				
				string desc_text = string.Format("^1Level : {0} -> ^7{1}\n", pre_level, new_pc.Level);
				
				long diff = 0;
				diff = new_pc.GetMaxAttack() - pre_attack;
				// A line is added only for a gain: attack 120 before and 150 after adds "^1<attack
				// label> : 120 ^7+ 30".
				if(diff>0) {
					desc_text += string.Format("^1{0} : {1} ^7+ {2}\n", MultiLangTable.GetString("INVENTORY_ITEM_INFO_ATTACK"), pre_attack, diff);
					
				}
				
				diff = new_pc.GetMaxHp() - pre_hp;
				if(diff>0) {
					desc_text += string.Format("^1{0} : {1} ^7+ {2}\n", MultiLangTable.GetString("INVENTORY_ITEM_INFO_HP"), pre_hp, diff);
				}

				// The level table is indexed by the class and the level joined with a colon.
				// SetPreLevelData reads the same table for the old level.
				string ref_key = new_pc.Class.ToString()+":"+new_pc.Level.ToString();
				RefPcLevel.RefPcLevel_Record refdata = RefPcLevel.GetInstance()._table_data[ref_key];

				diff = refdata.guardian_cost - pre_cost;
				if(diff>0) {
					desc_text += string.Format("^1{0} : {1} ^7+ {2}\n", MultiLangTable.GetString("GUARDIAN_COST"), pre_cost, diff);
				}
					
				diff = new_pc.PassiveSkillPoint - pre_skill_point;
				if(diff>0) {
					desc_text += string.Format("^1{0} : {1} ^7+ {2}\n", MultiLangTable.GetString("POPUP_GARRINEX_MAX_SKILL_POINT"), pre_skill_point, diff);
				}

				// Rate stats use the view values and print the old value and the gain to two
				// decimals, so 5.5 rising to 6.25 shows 5.50 + 0.75.
				double double_diff = (new_pc.GetCriticalRateForView() - pre_critical_rate);
				if (double_diff > 0)
				{
					desc_text += string.Format("^1{0} : {1} ^7+ {2}\n", MultiLangTable.GetString("INVENTORY_ITEM_INFO_ATTACK_CRITICAL_RATE"), pre_critical_rate.ToString("F2"), double_diff.ToString("F2"));
				}

				double_diff = (new_pc.GetCriticalDamageRateForView() - pre_critical_damage);
				if (double_diff > 0)
				{
					desc_text += string.Format("^1{0} : {1} ^7+ {2}\n", MultiLangTable.GetString("INVENTORY_ITEM_INFO_ATTACK_CRITICAL_DAMAGE"), pre_critical_damage.ToString("F2"), double_diff.ToString("F2"));
				}

				double_diff = (new_pc.GetDodgeRateForView() - pre_dodge_ratio);
				if (double_diff > 0)
				{
					desc_text += string.Format("^1{0} : {1} ^7+ {2}\n", MultiLangTable.GetString("INVENTORY_ITEM_INFO_DODGE_RATE"), pre_dodge_ratio.ToString("F2"), double_diff.ToString("F2"));
				}

				BaseControl.EnableControl( this.transform, true );

				desc.SetTextBlocks( TextLabel.MakeTextBlocks( desc_text ) );
				
				FadeIn();
			}
				
			// Resetting pre_level means a repeated call without a new snapshot does nothing.
			pre_level = 0;
			pre_attack = 0;
			pre_cost = 0;
			pre_skill_point = 0;
			pre_critical_rate = 0;
			pre_critical_damage = 0;
			pre_dodge_ratio = 0;
		}

		/// <summary>
		/// Must run before the stats change. It records the values that Check_n_Show later compares
		/// against.
		/// </summary>
		public void SetPreLevelData(PlayerCharacter pc_data)
		{
			pre_level = pc_data.Level;
			pre_hp = pc_data.GetMaxHp();
			pre_attack = pc_data.GetMaxAttack();

			string ref_key = pc_data.Class.ToString()+":"+pc_data.Level.ToString();
			RefPcLevel.RefPcLevel_Record refdata = RefPcLevel.GetInstance()._table_data[ref_key];
			pre_cost = refdata.guardian_cost;
			pre_skill_point = pc_data.PassiveSkillPoint;
			pre_critical_rate = pc_data.GetCriticalRateForView();
			pre_critical_damage = pc_data.GetCriticalDamageRateForView();
			pre_dodge_ratio = pc_data.GetDodgeRateForView();
		}
	}
}
