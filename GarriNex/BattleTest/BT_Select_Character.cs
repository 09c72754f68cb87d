/*
 * Lets the tester pick a character class and two extra active skills, then builds a level-1
 * PlayerCharacter from a hand-made JSON dictionary and passes it to BT_Control.SetupPC. Choosing a
 * class rebuilds the skill buttons from that class's list without its default skill and restarts
 * the picks. sel_icons[0] marks the class, and sel_icons[1] and [2] mark the two picks. Create
 * does nothing until a class and two skills are chosen; it then gives the character its default
 * skill and the two picks in selected slots 1 to 3.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using TelteLor;
using TelteLor.MiniJSON;
using TelteLor.UI;

using GarriNex.SandBox;

namespace GarriNex.BattleTest
{
	public class BT_Select_Character: PopupPanel
	{
		public static BT_Select_Character instance;

		public ButtonControl btn_create, btn_cancel;
		public BT_SkillIcon[] btn_chars;
		public BT_SkillIcon[] btn_skills;

		public Transform[] sel_icons;

		/// <summary>
		/// -1 means no class is chosen; otherwise this holds the class type from the icon's param,
		/// which is used 1-based below.
		/// </summary>
		private int sel_char_type      	= -1;
		/// <summary>
		/// Counts the picks made so far, from 0 to 2; it also picks the marker
		/// sel_icons[sel_skill_index+1].
		/// </summary>
		private int sel_skill_index 	= 0;
		private int[] sel_skills 		= new int[2];

		public BT_Select_Character()
		{}

		private void InitSingleton()
		{
			instance = this;
			gameObject.SetActive(false);

			btn_create.SetCallback( gameObject, "OnBtnCreate" );
			btn_cancel.SetCallback( gameObject, "OnBtnCancel" );

			foreach ( BT_SkillIcon b in btn_chars )
				b.SetCallback( gameObject, "OnBtnChar" );

			foreach ( BT_SkillIcon b in btn_skills )
				b.SetCallback( gameObject, "OnBtnSkill" );

			foreach ( Transform t in sel_icons )
				t.gameObject.SetActive( false );
		}

		public void Show()
		{
			foreach ( Transform t in sel_icons )
				t.gameObject.SetActive( false );

			// Each opening needs the class and both skills chosen again.
			sel_char_type = -1;
			sel_skill_index = 0;

			// Raises the input layer so input goes to this popup; Hide lowers it, so the two calls
			// must stay paired.
			InputModule.LayerUp();
			BaseControl.SetInputLayer( this.transform, InputModule.layer );
			gameObject.SetActive( true );

			this.FadeIn();
		}

		public void Hide()
		{
			InputModule.LayerDown();
			this.FadeOut();
		}



		/// <summary>
		/// Deactivates the panel only after the fade-out ends, so the fade stays visible.
		/// </summary>
		private void OnFadeEnd ( bool is_fade_out )
		{
			if ( is_fade_out )
			{
				gameObject.SetActive( false );
			}
		}

		private void OnBtnChar ( BT_SkillIcon icon )
		{
			sel_icons[0].gameObject.SetActive( true );
			sel_icons[0].position = icon.transform.position;
			sel_icons[1].gameObject.SetActive( false );
			sel_icons[2].gameObject.SetActive( false );

			// Changing the class discards earlier picks, because they came from the old list.
			sel_skill_index = 0;

			// Rebuild Skill List
			RefSkillActive.RefSkillActive_Record[] full_skill = RefSkillActive.GetInstance().GetListWithoutDefaultSkill( (byte)icon.param );

			for(int i=0 ; i<btn_skills.Length ; i++)
			{
				if ( i >= full_skill.Length )
				{
					btn_skills[i].gameObject.SetActive(false);
					continue;
				}

				btn_skills[i].gameObject.SetActive(true);

				// List entries have no owning character; the real skills are built in OnBtnCreate.
				SkillActive sa = new SkillActive(null);
				sa.MakeBattleTestPcSkill( full_skill[i].ref_id );

				btn_skills[i].Setup( sa );
			}

			sel_char_type = icon.param;
		}

		private void OnBtnSkill ( BT_SkillIcon i )
		{
			if ( sel_char_type == -1 )
			{
				// Should select char first
				return;
			}

			// A third click starts over: with two picks made, the markers clear and this click
			// becomes the first pick again.
			if ( sel_skill_index >= 2 )
			{
				sel_icons[1].gameObject.SetActive( false );
				sel_icons[2].gameObject.SetActive( false );

				sel_skill_index = 0;
			}

			// The second pick must differ from the first.
			if ( sel_skill_index == 1 && i.skill.GetSkillID() == sel_skills[0] )
				return;

			sel_icons[sel_skill_index+1].gameObject.SetActive(true);
			sel_icons[sel_skill_index+1].position = i.transform.position;


			sel_skills[sel_skill_index] = i.skill.GetSkillID();
			sel_skill_index++;
		}

		private void OnBtnCancel ( ButtonControl b )
		{
			Hide();
		}

		private void OnBtnCreate ( ButtonControl b )
		{
			if ( sel_char_type == -1 )
			{
				// Should select char first
				return;
			}

			if ( sel_skill_index < 2 )
			{
				// Should select total skill
				return;
			}

			// Describes a new level-1 character of the chosen class that has no account: its uids
			// are -1 and its account fields are empty.
			JsonDic d = new JsonDic();

			d.Add( "account_id", string.Empty );
			d.Add( "account_type", string.Empty );
			d.Add( "user_uid", (double)-1 );
			d.Add( "pc_uid", (double)-1 );
			d.Add( "class_type", (double)sel_char_type );
			d.Add( "name", string.Empty );
			d.Add( "level", (double)1 );
			d.Add( "exp", (double)0 );
			d.Add( "passive_skill_point", (double)0 );
			d.Add( "energy", (double)1 );
			d.Add( "last_energy_charged_time", DateTime.Now.ToString() );
			d.Add( EncryptUtil.FromXor( "TFU=" ), (double)1000 );
			d.Add( "rp", (double)1000 );
			d.Add( "last_rp_charged_time", DateTime.Now.ToString() );
			d.Add( "inventory_size", (double)10 );

			PlayerCharacter pc = new PlayerCharacter();
			pc.Parse( d );

			pc.GetSkillSelected().CreateForBattleTest();

			SkillActive [] skills = new SkillActive[3];
			int[] default_skills = SkillConst.GetDefaultSkills();

			// Default
			skills[0] = new SkillActive( pc );
			skills[1] = new SkillActive( pc );
			skills[2] = new SkillActive( pc );

			// Class types start at 1, so class 2 takes default_skills[1].
			skills[0].MakeBattleTestPcSkill( default_skills[sel_char_type-1] );
			skills[1].MakeBattleTestPcSkill( sel_skills[0] );
			skills[2].MakeBattleTestPcSkill( sel_skills[1] );

			// Selected slots are 1-based and follow the order of the skills array.
			pc.GetSkillSelected().SetSelectedId( 1, skills[0].GetSkillID() );
			pc.GetSkillSelected().SetSelectedId( 2, skills[1].GetSkillID() );
			pc.GetSkillSelected().SetSelectedId( 3, skills[2].GetSkillID() );

			// Dictionary.Add throws on a duplicate key; the skill list leaves out the default skill
			// and OnBtnSkill refuses a repeated pick, so the three keys differ.
			pc.GetSkillActive().GetSkillDictionary().Add( skills[0].GetSkillID(), skills[0] );
			pc.GetSkillActive().GetSkillDictionary().Add( skills[1].GetSkillID(), skills[1] );
			pc.GetSkillActive().GetSkillDictionary().Add( skills[2].GetSkillID(), skills[2] );

			// The popup starts hiding before SetupPC fills the battle screen.
			Hide();

			BT_Control.instance.SetupPC ( pc, skills );
		}
	}
}
