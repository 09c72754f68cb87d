/*
 * A popup announcing newly unlocked features. CheckAndPushTutorial queues a tutorial record for
 * each pending popup event that has an icon, marks those events as guided and shows the first
 * record. Each fade-out then loads the next queued record and fades in again. Only an empty queue
 * hides the popup and lowers the input layer taken in Show. Each page shows the feature and, when
 * there is one, the next unlock.
 */
using System;
using UnityEngine;

using TelteLor;
using TelteLor.UI;
using GarriNex.SandBox;
using System.Collections.Generic;

using GarriNex.MainUI;

namespace GarriNex.Popup
{
	public class UI_Popup_NewSpecialFuncion : PopupPanel
	{
		public static UI_Popup_NewSpecialFuncion instance = null;

		[Serializable]
		public class SpecialFunction
		{
			public Transform root_info;
			public MeshSprite icon_op;
			public TextLabel op_desc;
			public TextLabel op_condition;

			public void Setup( RefTutorial.RefTutorial_Record data )
			{
				icon_op.SetTexture( data.contents_icon, TelteLor.Scene.AssetType.etc );
				op_desc.SetText( RefGameText.GetDesc( data.string_func_id ) );			
				if( op_condition != null )
				{
					var map = RefMap.GetInstance().GetMap( data.map_ref_id );
					// Integer arithmetic on season_id: 100300 gives 300 / 100 = 3.
					int season = (map.season_id - 100000) / 100;

					op_condition.SetText( MultiLangTable.GetString( "UI_TUTORIAL_NEW_OP_CONDITION_WITH_STAGE", season, map.floor, map.stage ) );
				}
			}
		}
		public ButtonControl btn_ok;

		public SpecialFunction open_info;
		public SpecialFunction next_open_info;

		public List<RefTutorial.RefTutorial_Record> func_tutorials = new List<RefTutorial.RefTutorial_Record>();

		void InitSingleton()
		{
			instance = this;

			btn_ok.SetCallback( this.gameObject, "OnBtnClose" );

			this.gameObject.SetActive(false);
		}

		void OnFadeEnd(bool is_fade_out)
		{
			if ( is_fade_out ) {
				if( func_tutorials.Count > 0 ) {
					Setup( func_tutorials[0] );
					func_tutorials.RemoveAt( 0 );
					FadeIn();
				}
				else {
					this.gameObject.SetActive(false);
					InputModule.LayerDown();
				}
			}
		}

		public bool CheckAndPushTutorial()
		{
			// Returns true while already open without rebuilding the queue, so a running sequence
			// is not reset.
			if( this.gameObject.activeSelf )
				return true;

			func_tutorials.Clear();
			// 튜토리얼에 등록한 Event들의 튜토리얼 ID들을 수신한다.
			string[] sEventIDList = UserGameFunction.instance.GetRizedEventList_NeedPopupOnly();
			foreach(var EventID in sEventIDList) {
				RefTutorial.RefTutorial_Record tutorial = RefTutorial.GetInstance().GetTutorialDataByContents(EventID);
				if( tutorial != null ) {
					if( tutorial.contents_icon != "none" ) {
						func_tutorials.Add( tutorial );
						// Events are marked guided as soon as they are queued, before the popup
						// shows them.
						UserGameFunction.instance.EventGuideStateChanged(EventID, UserGameProfile.ContentEventState.isGuided);
					}
				}
			}

			bool is_tutorial = func_tutorials.Count > 0;
			
			// Show returns at once on an empty queue, but the tutorial is started either way.
			Show();
			UI_Tutorial.instance.StartTutorial();

			return is_tutorial;
		}

		public void Show()
		{
			if( func_tutorials.Count == 0 )
				return;

			if( this.gameObject.activeSelf )
				return;

			this.gameObject.SetActive(true);

			FadeIn();
			InputModule.LayerUp();
			BaseControl.SetInputLayer( this.transform, InputModule.layer );

			// The first record is shown and removed, so the queue holds only the pages still to
			// come.
			Setup( func_tutorials[0]);
			func_tutorials.RemoveAt( 0 );
		}

		void Setup(RefTutorial.RefTutorial_Record data)
		{
			open_info.Setup( data );
			var next = RefTutorial.instance.GetRefData( data.next_map_ref_id, data.condition_type );
			// Needs both a found record and a nonzero next_map_ref_id; otherwise the next-unlock
			// section is hidden.
			if( next != null && data.next_map_ref_id != 0 )
			{
				next_open_info.root_info.gameObject.SetActive( true );
				next_open_info.Setup( next );
			}
			else
			{
				next_open_info.root_info.gameObject.SetActive( false );
			}
		}

		void Hide()
		{
			FadeOut();
		}
		
		public void OnBtnClose(ButtonControl b)
		{
			Hide();
		}
	}
}
