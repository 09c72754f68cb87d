/*
 * Binds the inherited condition panel to the PvP opponent, taking the character from the battle
 * context's opponent data and the shields from the context's opponent guardians. The base Update,
 * status icons, tips and win lights then run unchanged on this character. Because cur_char is not
 * the player's PC, UpdatePVPCount reads win_count[1].
 */
using UnityEngine;

using TelteLor;
using TelteLor.UI;
using TelteLor.Scene;

using GarriNex;
using GarriNex.SandBox;

namespace GarriNex.Field
{
	/// <summary>
	/// Same panel bound to the PvP opponent's character and guardians.
	/// </summary>
	public class UI_FieldCondition_OpponentPC : UI_FieldCondition
	{
		/// <summary>
		/// Kept apart from the base instance, which this InitSingleton never assigns, so both
		/// panels stay reachable.
		/// </summary>
		public static UI_FieldCondition_OpponentPC instance_opponent_pc = null;

		/// <summary>
		/// Unlike the base, no help button callback is set up here.
		/// </summary>
		public override void InitSingleton()
		{
			instance_opponent_pc = this;

			status_icon_effect_source.gameObject.SetActive(false);
			gameObject.SetActive(false);
			status_tip.gameObject.SetActive(false);
			hp_info_root.gameObject.SetActive (false);
		}

		public override void OnDestroy()
		{
			instance_opponent_pc = null;
			cur_char = null;
		}

		public override void UpdateCharData()
		{
			// Null opponent data keeps the previously taken character.
			PlayerCharacter cur_data = FieldControl.instance.GetBattleContext().pvp_opponent_pc_data;

			// non-multi로 시작해서 중간에 multi로 바뀌면 pc를 다시 받아줌.
			if (cur_char != cur_data && cur_data != null)
			{
				cur_char = cur_data;
				char_revision_id = -1;
			}
		}

		public override void SetShieldGuage()
		{
			UpdateCharData();

			// 가드별로 표시되는 실드 게이지
			int[] cur_shield = new int[3] {0, 0, 0};
			byte[] cur_type = new byte[3] { 0, 0, 0 };

			icon_hp_type.gameObject.SetActive (false);

			Guardian leader = FieldControl.instance.GetBattleContext ().GetOpponentLeaderGuardian ();
			if (leader != null)
			{
				cur_shield [0] = leader.GetGuardianShield ();
				cur_type [2] = (byte)leader.GetGuardianType ();

				icon_hp_type.gameObject.SetActive (true);
				icon_hp_type.SetTexture (type_icons [cur_type [2] - 1]);
			}
			else
			{
				// Unlike the base, a missing leader still shows the icon, using type_icons[3], the
				// fallback StartBreakEffect uses for type 0.
				icon_hp_type.gameObject.SetActive (true);
				icon_hp_type.SetTexture (type_icons [3]);
			}

			Guardian sub1 = FieldControl.instance.GetBattleContext ().GetOpponentSubGuardian1 ();
			Guardian sub2 = FieldControl.instance.GetBattleContext ().GetOpponentSubGuardian2 ();

			if (sub1 != null)
			{
				cur_shield[1] = sub1.GetGuardianShield();
				cur_type[1] = (byte)sub1.GetGuardianType ();
			}
			if (sub2 != null)
			{
				cur_shield[2] = sub2.GetGuardianShield();
				cur_type[0] = (byte)sub2.GetGuardianType ();
			}

			// Shields go sub2, sub1, leader, as in the base.
			three_gauge.Setup(cur_type, 
				cur_shield[2], 
				cur_shield[1], 
				cur_shield[0]);
		}
	}
}
