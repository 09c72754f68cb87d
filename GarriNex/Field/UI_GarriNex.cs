/*
 * Shows the player's level-up popup. Show plays a sound, spawns an effect under the field camera's
 * UI root, sets a class-specific title, builds one slot per reward and fades the panel in with the
 * OK button disabled. When OnFadeEnd runs after the fade-in, it reveals the slots one at a time
 * and then re-enables the button. Pressing the button calls Hide, which removes the effect, lowers
 * the input layer and fades out, after which the panel deactivates.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelteLor;
using TelteLor.UI;

using GarriNex.Effect;
using GarriNex.SandBox;

/////////////////////////////////////////////////////////////////
namespace GarriNex.Field
{
	///////////////////////////////////////////////////////////
	public class UI_GarriNex : PopupPanel
	{
		public static UI_GarriNex instance;

		public TextLabel title_text;

		public UI_GarriNex_Slot item_source;
		public Transform slot_root;
		public ButtonControl btn_ok;

		public GameObject effect_source;
		public AudioClip audio_garrinex;


		Effect_BasicParam effect_root;
		


		// 우리가 하는 작업
		// 1. 전직, 개화 없음.
		// 2. 레벨업 만
		UI_GarriNex_Slot[] slots;

		void InitSingleton()
		{
			instance = this;
			gameObject.SetActive( false );

			item_source.gameObject.SetActive( false );
			// Moving the template under the panel keeps it out of slot_root, whose children Show
			// destroys each time.
			item_source.transform.parent = transform;

			btn_ok.SetCallback( gameObject, "OnBtnOk" );
		}

		void OnDestroy()
		{
			instance = null;
		}

		public void Show()
		{
			TelteLor.Audio.SoundEffectModule.Play( audio_garrinex, 0f );
			effect_root = Effect_BasicParam.Spawn( effect_source, FieldCamera.instance.ui_root, FieldCamera.instance.ui_root );

			TelteLor.Util.DestroyAllChildren( slot_root.gameObject );

			GarriNex.SandBox.PlayerCharacter playerData = Field.FieldControl.instance.GetPC().char_data;
			int playerClass = playerData.Class;
			short playerLevel = playerData.Level;
			// Any other class value leaves the title text as it was.
			switch ( playerClass ) {
			case (int)ClassType.WARRIOR:
				title_text.SetText( MultiLangTable.GetString( "POPUP_GARRINEX_WARRIOR", playerLevel.ToString() ) );
				break;
			case (int)ClassType.ARCHER:
				title_text.SetText( MultiLangTable.GetString( "POPUP_GARRINEX_ARCHER", playerLevel.ToString() ) );
				break;
			case (int)ClassType.SORCERESS:
				title_text.SetText( MultiLangTable.GetString( "POPUP_GARRINEX_SORCERESS", playerLevel.ToString() ) );
				break;
			}

			btn_ok.enabled = false;			// 버튼을 일단 막는다.

			InputModule.LayerUp();
			BaseControl.SetInputLayer( transform, InputModule.layer );

			int getPassivePoint = 0;
			RefPcLevel.RefPcLevel_Record record;
			RefPcLevel refTable = (GarriNex.SandBox.RefPcLevel)GarriNex.SandBox.RefData.GetInstance().GetRefTableData( "ref_pc_level" );
			// The key joins the class and the previous level with a colon, so class 2 at level 10
			// looks up "2:9". If no record is found, the point count stays 0 and no talent slot is
			// built.
			if ( refTable._table_data.TryGetValue( playerData.Class + ":" + ( playerData.Level - 1 ), out record ) ) {
				getPassivePoint = record.passive_skill_point;
			}

			//------------- 능력치 별로 슬롯 생성 -------------
			SkillActive getActiveSkill = null;
			List<UI_GarriNex_Slot> slotList = new List<UI_GarriNex_Slot>();
			if ( getActiveSkill != null ) {
				UI_GarriNex_Slot slot = MakeSlot();
				slotList.Add( slot );

				// 능력치 정보 설정
				slot.Setup_ActiveSkill( getActiveSkill );
			}
			if ( getPassivePoint > 0 ) {
				UI_GarriNex_Slot slot = MakeSlot();
				slotList.Add( slot );

				// 탤런트 포인트 정보 설정
				slot.Setup_TalentPoint( getPassivePoint );
			}
			slots = slotList.ToArray();

			// 양쪽으로 뺀다.
			if ( slots.Length == 2 ) {
				// Two slots are pushed one template width to each side of the center. A single
				// slot stays centered.
				slots[ 0 ].transform.Translate( -item_source.width, 0, 0 );
				slots[ 1 ].transform.Translate( +item_source.width, 0, 0 );
			}
			//---------------------------------------------

			gameObject.SetActive( true );

			FadeIn();
		}

		public UI_GarriNex_Slot MakeSlot()
		{
			// The template is inactive, so the copy starts hidden until OnFadeEnd calls its Show.
			GameObject newItem = (GameObject)Object.Instantiate( item_source.gameObject );
			UI_GarriNex_Slot item = newItem.GetComponent<UI_GarriNex_Slot>();
			newItem.transform.parent = slot_root;
			newItem.transform.localPosition = Vector3.zero;
			newItem.transform.localScale = Vector3.one;
			newItem.transform.localRotation = Quaternion.identity;
			return item;
		}

		public void Hide()
		{
			Object.Destroy( effect_root.gameObject );
			effect_root = null;

			// Undoes the LayerUp done in Show.
			InputModule.LayerDown();
			FadeOut();
		}


		IEnumerator OnFadeEnd( bool is_fade_out )
		{
			if ( is_fade_out == true )
			{
				gameObject.SetActive( false );
			}
			else
			{
				// With two slots, the button unlocks after 0.5 + 0.8 + 0.8 = 2.1 seconds.
				yield return new WaitForSeconds( 0.5f );
				foreach ( var item in slots ) {
					item.Show();
					yield return new WaitForSeconds( 0.8f );
				}
				btn_ok.enabled = true;		// 버튼 풀어 줌.
			}
		}
		void OnBtnOk( ButtonControl b )
		{
			Hide();
		}
	}
}
