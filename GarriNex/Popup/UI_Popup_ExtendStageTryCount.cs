/*
 * A popup that either spends an item to raise a stage's entrance limit or buys a refill of
 * challenge-mode attempts. Show stores the item and starts a coroutine that reloads the user's
 * stage constraints when none are cached or the reset time has passed. That coroutine rejects the
 * item if a different extension is already active and fills in the before and after counts.
 * ShowForChallengeMode shows the next recharge price instead. Both modes end in OnBtnExtend, which
 * sends the request that matches use_type.
 */
using System;
using UnityEngine;

using System.Collections;
using System.Collections.Generic;
using TelteLor;
using TelteLor.UI;

using GarriNex.SandBox;
using GarriNex.MainUI;
using MiniJSON = TelteLor.MiniJSON;

namespace GarriNex.Popup
{
	public class UI_Popup_ExtendStageTryCount : PopupPanel
	{
		public ButtonControl btn_try_extend;
		public ButtonControl btn_recharge;
		public FrameBoard board_btn_try_extend;
		public ButtonControl btn_cancel;
		public ButtonControl btn_close;
		public TextLabel txt_desc;
		public TextLabel txt_change_value;
		public TextLabel txt_duplecation_desc;
		public Texture[] tex_cost;
		public TextLabel txt_cost;
		public MeshSprite ms_cost;
	    public enum UseType
        {
            Normal,
            ChallengeMode
        }

		GameItem game_item;
		byte map_type;
		/// <summary>
		/// Set by whichever Show method opened the popup; OnBtnExtend branches on it.
		/// </summary>
		UseType use_type = UseType.Normal;

		public static UI_Popup_ExtendStageTryCount instance = null;
		void InitSingleton()
		{
			instance = this;
			this.gameObject.SetActive(false);
		}

		public override void Start()
		{
			base.Start();

			btn_close.SetCallback(this.gameObject, "OnBtnClose");
			btn_cancel.SetCallback(this.gameObject, "OnBtnClose");
			btn_try_extend.SetCallback( this.gameObject, "OnBtnExtend" );
			btn_recharge.SetCallback(this.gameObject, "OnBtnExtend");
		}



		/// <summary>
		/// Holds an extra input layer for the whole run so taps are blocked while requests are
		/// pending; each exit path lowers it before ending.
		/// </summary>
		IEnumerator _initUserStageConstraints( byte map_type )
		{
			InputModule.LayerUp();
			GameUser _user = GarriNexSandBox.instance.GetGameUserInfo();
			UserStageConstraints usconstraints = _user.GetUserStageConstraints();
			
			
			UserStageConstraints.StageConstraints stage_constaints = usconstraints.Get( map_type );
			// Null means nothing is cached yet for this map type.
			if( stage_constaints == null ) {
				// 한번도 갱신한 적이 없다, load 요청
				MiniJSON.JsonDic result = new MiniJSON.JsonDic();
				yield return GarriNexSandBox.instance.LoadUserStageConstraintsReq( result );
				// Any result other than "ok" closes the popup and shows the same alert used for a
				// conflicting extension item.
				if( result.GetString( "result" ) != "ok" ) {
					InputModule.LayerDown();
					OnBtnClose(null);
					
					UI_Popup.Spawn_CommonAlert( MultiLangTable.GetString( "UI_POPUP_ALREADY_USE_OTHER_EXTEND_ITEM" ) );
					yield break;
				}
			}
			else {
				// 마지막에 Extend했을때 서버 리셋이 이미 일어났을 수 있기 때문에 refresh 하여 확인한다.
				// 로컬 시간 대신 서버 시간을 기준으로 조정한다.
				DateTime reset_time = DateTime.Parse( stage_constaints.next_reset_time );
				DateTime cur_utc_server_time;

				// With the sync_server_time patch, the server clock is estimated as local UTC plus
				// the user's stored offset, so an offset of 30 seconds shifts the comparison 30
				// seconds later.
				if(VersionConfig.IsPatchApplied("sync_server_time")) {
					cur_utc_server_time = DateTime.UtcNow.AddSeconds( _user.DiffServerTime.TotalSeconds );
				}
				else {
					cur_utc_server_time = DateTime.UtcNow;
				}

				
				// Once the reset time has been reached, the cached counts may be stale, so they
				// are reloaded first.
				if( reset_time <= cur_utc_server_time ) {
					// 서버 리셋 요청
					MiniJSON.JsonDic result = new MiniJSON.JsonDic();
					yield return GarriNexSandBox.instance.LoadUserStageConstraintsReq( result );
					if( result.GetString( "result" ) != "ok" ) {
						InputModule.LayerDown();
						OnBtnClose(null);
						
						UI_Popup.Spawn_CommonAlert( MultiLangTable.GetString( "UI_POPUP_ALREADY_USE_OTHER_EXTEND_ITEM" ) );
						yield break;
					}
				}
			}
			
			
			// Read again because either request may have replaced the cached entry.
			stage_constaints = usconstraints.Get(map_type);
			int extend_count = game_item.GetProperty();
			int max_clear_count = stage_constaints.max_count;


			// 이미 사용한 다른 종류의 확장 아이템이 있는지 체크한다. 기본 스테이지 제한 횟수 + 확장 아이템의 diff가 아니라면 에러
			int base_clear_count = RefConfig.GetInstance().GetInt("stage_entrance_max_count");
			int diff = max_clear_count - base_clear_count;
			// Accepts a limit that is still at its base, or one raised by exactly this item's
			// amount. With a base of 5 and an item adding 3: a max of 5 gives diff 0 and passes, 8
			// gives diff 3 and passes, and 7 gives diff 2 and is rejected.
			if( diff != 0 && extend_count != diff ) {
				// 더 확장 시키려면 잉여로 존재하는 아이템을 확장 시킨 뒤 다른 아이템을 사용하라는 알림...
				InputModule.LayerDown();
				OnBtnClose(null);

				UI_Popup.Spawn_CommonAlert( MultiLangTable.GetString( "UI_POPUP_ALREADY_USE_OTHER_EXTEND_ITEM" ) );
				yield break;
			}

			// 초기화
			txt_desc.SetText( game_item.GetDesc() );
			// For the numbers above this reads "5 > 8".
			txt_change_value.SetText( string.Format( "{0} > {1}", base_clear_count, base_clear_count + extend_count ) );
			txt_duplecation_desc.gameObject.SetActive( true );

			InputModule.LayerDown();
		}

		public void Show( GameItem item )
		{
			// Ignored while open, so a second call cannot restart the setup coroutine.
			if( this.gameObject.activeSelf )
				return;

			this.gameObject.SetActive(true);
			FadeIn();
			
			game_item = item;
			// The item's reference sub_type selects which map type's constraints are checked.
			map_type = (byte)game_item.GetRefItem().sub_type;
			use_type = UseType.Normal;

            ms_cost.gameObject.SetActive(false);
            txt_cost.gameObject.SetActive(false);

            txt_duplecation_desc.gameObject.SetActive(true);
            btn_try_extend.gameObject.SetActive(true);
            btn_recharge.gameObject.SetActive(false);
            // The texts are filled only after any server refresh finishes.
            StartCoroutine(_initUserStageConstraints(map_type));
		}

        public void ShowForChallengeMode()
        {
            if (this.gameObject.activeSelf)
                return;

            this.gameObject.SetActive(true);
            FadeIn();

            ms_cost.gameObject.SetActive(true);
            txt_cost.gameObject.SetActive(true);
            //풀로 충전할 경우
            int recharge_count = GarriNexSandBox.instance.GetGameUserInfo().GetNewChallengeModeInfo().RechargeCount + 1;
            // Prices the next recharge by looking up the record for the user's current recharge
            // count plus one.
            RefNewChallengeModeRechargeCost.RefNewChallengeModeRechargeCost_Record recharge_all_cost = RefNewChallengeModeRechargeCost.GetInstance().Get(recharge_count);
            // Each currency picks its own tex_cost slot: Diamond 0, Mine 1, Coin 2. Any other type
            // leaves the previous texture.
            switch (recharge_all_cost.cost_type)
            {
                case CurrencyType.Mine:
                    ms_cost.SetTexture(tex_cost[1]);
                    break;
                case CurrencyType.Diamond:
                    ms_cost.SetTexture(tex_cost[0]);
                    break;
                case CurrencyType.Coin:
                    ms_cost.SetTexture(tex_cost[2]);
                    break;
            }
            txt_cost.SetText(recharge_all_cost.cost.ToString("N0"));

            //초기화
            txt_duplecation_desc.gameObject.SetActive(false);
            btn_try_extend.gameObject.SetActive(false);
            btn_recharge.gameObject.SetActive(true);
            txt_desc.SetText(MultiLangTable.GetString("UI_POPUP_EXTEND_TRY_COUNT_CHALLENGE_INFO"));

            int base_clear_count = RefConfig.GetInstance().GetInt("new_challenge_mode_initial_count");
            // Shows the challenge count going from 0 to the configured initial count.
            txt_change_value.SetText(string.Format("{0} > {1}", 0, base_clear_count));
            
            txt_duplecation_desc.gameObject.SetActive(false);

            use_type = UseType.ChallengeMode;
        }

		/// <summary>
		/// Each FadeIn raises the input layer and moves this popup's controls onto it, and FadeOut
		/// lowers it, so the two must stay paired.
		/// </summary>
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
				this.gameObject.SetActive(false);
		}

		public void OnBtnClose( ButtonControl b )
		{
			FadeOut();
		}

		/// <summary>
		/// Runs as a coroutine from the button callback and holds an extra input layer while the
		/// request is in flight.
		/// </summary>
		public IEnumerator OnBtnExtend( ButtonControl b )
		{
			InputModule.LayerUp();
			MiniJSON.JsonDic result = new MiniJSON.JsonDic();

			if( use_type == UseType.Normal) {
				yield return GarriNexSandBox.instance.ExtendUserStageEntranceMaxCountReq( game_item.ItemUid, result );

				if( result.GetString( "result" ) == "ok") {
					// On success the popup just closes, and the LayerDown at the end releases the
					// layer taken at the start.
					OnBtnClose( b );
				}
				else {
					// A failure releases the layer, closes the popup and then shows the server's
					// result code as an error.
					InputModule.LayerDown();
					OnBtnClose( b );
					UI_Popup.Spawn_CommonSendReqError( result.GetString( "result" ) );
					yield break;
				}
			}
			else if(use_type == UseType.ChallengeMode) {
				yield return GarriNexSandBox.instance.RechargeNewChallengeModeCountReq(result);
				if (result.GetString("result") == "ok")
				{
					// After a successful recharge, the challenge screen's boss info is rebuilt so
					// it shows the new counts.
					OnBtnClose(b);
					//충전성공 후 처리.
                    UI_NewChallenge.instance.boss_info.Setup();
				}
				else
				{
					InputModule.LayerDown();
					OnBtnClose(b);
					UI_Popup.Spawn_CommonSendReqError(result.GetString("result"));
					yield break;
				}
			}

			InputModule.LayerDown();
		}
	}
}
