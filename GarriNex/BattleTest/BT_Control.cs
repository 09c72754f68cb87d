/*
 * Drives the battle test screen. It wires its face, skill and monster-attack buttons to handlers,
 * opens the character, guardian and monster pickers, and forwards chosen skills to
 * BattleTestControl to start attacks. The pickers call back through the static instance into
 * SetupPC, SetupGuardian and SetupMonster, which fill the icons and then pass the choice on to
 * BattleTestControl. OnSetupMonster shows one condition widget per squad monster, and Update keeps
 * the turn label in step with FieldControl's turn count.
 */
using UnityEngine;
using TelteLor.UI;

using GarriNex.SandBox;
using GarriNex.Field;

namespace GarriNex.BattleTest
{
	public class BT_Control : MonoBehaviour
	{
		/// <summary>
		/// Set in InitSingleton; the pickers and BT_SkillIcon reach this screen through it.
		/// </summary>
		public static BT_Control instance;

		public BT_SkillIcon pc_face, g_face;
		public BT_SkillIcon[] pc_icons, g_icons;

		public ButtonControl btn_mob;
		public TextLabel txt_mob;
		public BT_SkillIcon[] btn_mob_attacks;

		public TextLabel txt_turn;

		public BT_SkillTip skill_tip;
		public UI_SingleMonsterCondition[] mob_conditions;

		/// <summary>
		/// Starts at -1 so the first Update writes the label, unless the turn count itself is -1.
		/// </summary>
		private int last_battle_turn = -1;

		public BT_Control()
		{}

		private void InitSingleton()
		{
			instance = this;

			// The handlers are private and are bound only by these strings, so a renamed handler
			// needs its string changed too.
			pc_face.SetCallback(gameObject, "OnBtnPC");
			g_face.SetCallback(gameObject, "OnBtnGuardian");
			btn_mob.SetCallback(gameObject, "OnBtnMob");

			// Skill icons stay hidden until a character or guardian is set up.
			foreach( BT_SkillIcon i in pc_icons ) {
				i.gameObject.SetActive(false);
				i.SetCallback ( this.gameObject, "OnBtnSkill_PC" );
			}

			foreach( BT_SkillIcon i in g_icons ) {
				i.gameObject.SetActive(false);
				i.SetCallback ( this.gameObject, "OnBtnSkill_Guardian" );
			}

			for(int i=0 ; i<btn_mob_attacks.Length ; i++)
			{
				// Builds the names OnBtnMobAttack0, OnBtnMobAttack1 and so on; handlers exist only
				// for indices 0 to 4.
				btn_mob_attacks[i].SetCallback( gameObject, "OnBtnMobAttack" + i );
			}

			skill_tip.gameObject.SetActive(false);

			foreach( UI_SingleMonsterCondition o in mob_conditions ) {
				o.gameObject.SetActive(false);
			}
		}

		void	Start()
		{
		}

		void Update()
		{
			// Rewrites the label only when the count changes, not every frame.
			if ( last_battle_turn != FieldControl.instance.GetBattleTurnCount() )
			{
				last_battle_turn = FieldControl.instance.GetBattleTurnCount();
				txt_turn.SetText( "Turn " + ( last_battle_turn ) );
			}
		}

		private void OnBtnPC ( ButtonControl b )
		{
			BT_Select_Character.instance.Show();
		}

		private void OnBtnGuardian ( ButtonControl b )
		{
			BT_Select_Guardian.instance.Show();
		}

		private void OnBtnMob ( ButtonControl b )
		{
			BT_Select_Mob.instance.Show();
		}

		private void OnBtnSkill_PC ( BT_SkillIcon b )
		{
			BattleTestControl.GetInstance().Start_Attack_PC( b.skill );
		}

		private void OnBtnSkill_Guardian( BT_SkillIcon b )
		{
			BattleTestControl.GetInstance().Start_Attack_Guardian( b.skill );
		}

		private void OnBtnMobAttack0 ( ButtonControl b )
		{
			BattleTestControl.GetInstance().Start_Attack_Monster ( 0 );
		}

		private void OnBtnMobAttack1 ( ButtonControl b )
		{
			BattleTestControl.GetInstance().Start_Attack_Monster ( 1 );
		}

		private void OnBtnMobAttack2 ( ButtonControl b )
		{
			BattleTestControl.GetInstance().Start_Attack_Monster ( 2 );
		}

		private void OnBtnMobAttack3 ( ButtonControl b )
		{
			BattleTestControl.GetInstance().Start_Attack_Monster ( 3 );
		}

		private void OnBtnMobAttack4 ( ButtonControl b )
		{
			BattleTestControl.GetInstance().Start_Attack_Monster ( 4 );
		}



		/// <summary>
		/// Expects at least three skills and three pc_icons: slot 0 holds the class default and
		/// slots 1 and 2 hold the two picks, as BT_Select_Character builds them.
		/// </summary>
		public void SetupPC ( PlayerCharacter pc, SkillActive[] skills )
		{
			pc_face.Setup( pc );

			pc_icons[0].gameObject.SetActive(true);
			pc_icons[1].gameObject.SetActive(true);
			pc_icons[2].gameObject.SetActive(true);

			pc_icons[0].Setup( skills[0] );
			pc_icons[1].Setup( skills[1] );
			pc_icons[2].Setup( skills[2] );


			BattleTestControl.GetInstance().BT_SetupPC( pc );
		}

		public void SetupGuardian ( Guardian g )
		{
			g_face.Setup( g );

			// Packs the non-null skills from guardian slots 1 to 3 into the first icons. With slot
			// 2 empty, slots 1 and 3 go to icons 0 and 1, and icon 2 is hidden.
			int index = 0;
			for ( int i = 0 ; i < 3 ; i++ )
			{
				SkillActive s = g.GetSkill( i + 1 );
				if ( s != null )
				{
					g_icons[index].gameObject.SetActive( true );
					g_icons[index].Setup( s, g );
					index++;
				}
			}

			for ( int i = index ; i < 3 ; i++ )
			{
				g_icons[i].gameObject.SetActive( false );
			}


			BattleTestControl.GetInstance().BT_SetupGuardian( g );
		}

		public void SetupMonster ( RefMonster.RefMonster_Record ref_mob )
		{
			txt_mob.SetText( RefGameText.GetName (  (int)ref_mob.ref_id  ) );

			BattleMonsterInfo mob_info = new BattleMonsterInfo( (int)ref_mob.ref_id, 1 );
			MonsterSkill [] ms = mob_info.GetMonsterSkills();
			int mon_skill_cnt = ms.Length;

			// Button i shows skill i, and its handler attacks with index i. With two skills and
			// five buttons, buttons 0 and 1 show and buttons 2 to 4 hide.
			for(int i=0 ; i<btn_mob_attacks.Length ; i++)
			{
				btn_mob_attacks[i].gameObject.SetActive( i < mon_skill_cnt );

				if ( i < mon_skill_cnt )
				{
					btn_mob_attacks[i].Setup( ms[i].skill_active );
				}
			}


			BattleTestControl.GetInstance().BT_SetupMonster( (int)ref_mob.ref_id );
		}

		public void OnSetupMonster()
		{
			Squad sq = BattleTestControl.GetInstance().GetSquad();

			// Widgets follow squad order; spare widgets hide, and monsters beyond the widget count
			// get none.
			for(int i=0 ; i<mob_conditions.Length ; i++)
			{
				if ( i < sq.monsters.Length )
				{
					mob_conditions[i].gameObject.SetActive( true );

					mob_conditions[i].SetTarget( sq.monsters[i] );
				}
				else
				{
					mob_conditions[i].gameObject.SetActive( false );
				}
				
			}
		}
	}
}
