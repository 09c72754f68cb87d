/*
 * Runs the main screen's speech bubble hints. A fixed set of icons is indexed by SpeechType, and
 * each stays hidden once clicked, which is remembered in PlayerPrefs. Timed tooltips come from a
 * pool and are placed over world objects. While the panel is shown, Update re-runs
 * CheckLimitedGuardianMix about once a second; it lists the available limited guardian mix events,
 * fills the mini slots and labels, and swaps the guardian book hint for the limited mix bubble.
 * InitSingleton registers the static instance and starts the panel inactive; OnFadeEnd deactivates
 * it after a fade-out.
 */
using UnityEngine;
using System.Collections.Generic;

using TelteLor;
using TelteLor.UI;
using GarriNex.SandBox;
using TelteLor.Scene;

namespace GarriNex.MainUI
{
	public class UI_SpeechList : AlphaFader
	{
		public static UI_SpeechList instance = null;
		
		/// <summary>
		/// The values are also indexes into icons, so the icons array must follow this order.
		/// </summary>
		public enum SpeechType
		{
			Guardian = 0,
			Skill = 1,
			GuardianBook = 2,
			Storage = 3,
			Smith = 4,
			SmithZoom = 5,
			Shop = 6,
			Pvp = 7,
		}
		
		public UI_SpeechList_Icon[]	icons;
		public UI_SpeechList_Icon guardian_speech_l;
		public UI_SpeechList_Icon guardian_speech_r;

		public UI_SpeechList_Icon	limited_guardian_mix;
		public float[]	ref_text_width;
		public UI_Guardian_Mini_Slot[]	limited_guardian_slot;

		public TextLabel limited_guardian_remain_time;
		public TextLabel limited_guardian_remain_count;

		private List<UI_SpeechList_Icon> instance_speech = new List<UI_SpeechList_Icon>();

		private List<Guardian> limit_mix_guardian = new List<Guardian>();

		/// <summary>
		/// Zero until Show sets it, which keeps Update from checking before the first show; after
		/// that it holds the time of the next check.
		/// </summary>
		private float next_time;
		
		public UI_SpeechList()
		{
		}
			
		private void InitSingleton()
		{
			instance = this;
			gameObject.SetActive( false );

			//아이콘 숨기자 
			if (PlayerPrefs.GetInt("Speech_type_guardian", 0) == 1) {
				icons[(int)SpeechType.Guardian].gameObject.SetActive( false );
			}
			
			if (PlayerPrefs.GetInt("Speech_type_skill", 0) == 1) {
				icons[(int)SpeechType.Skill].gameObject.SetActive( false );	
			}
			
			if (PlayerPrefs.GetInt("Speech_type_guardianbook", 0) == 1) {
				icons[(int)SpeechType.GuardianBook].gameObject.SetActive( false );	
			}
				
			// The Storage hint is hidden every time, whatever its preference key holds.
			icons[(int)SpeechType.Storage].gameObject.SetActive( false ); //이 상점으로 지우자자			
			
			if (PlayerPrefs.GetInt("Speech_type_smith", 0) == 1) {
				icons[(int)SpeechType.Smith].gameObject.SetActive( false );
			}
			
			if(PlayerPrefs.GetInt("Speech_type_shop", 0) == 1) {
				icons[(int)SpeechType.Shop].gameObject.SetActive( false );
			}

			// pvp 해금시 2016.06.29
			if (PlayerPrefs.GetInt("Speech_type_pvp", 0) == 1) {
				icons[(int)SpeechType.Pvp].gameObject.SetActive(false);
			}
		}
		
		
		public void Show()
		{
			// pvp 클릭 텍스트 변경
			MultiLangTextLabel pvpText = icons[(int)SpeechType.Pvp].text_speech.GetComponent<MultiLangTextLabel>();
			if (ContentConfig.pvp) {
				pvpText.text_id = "MAIN_UI_TOOL_TIP_8_PVP";
			}

			// Already visible: the timer reset, limited-mix check and fade-in are all skipped.
			if( gameObject.activeSelf )
				return;
			
			gameObject.SetActive(true);
			// Arms the periodic check, and the call below runs it at once.
			next_time = Time.time;
			
			CheckLimitedGuardianMix();
			
			FadeIn();
		}

		public void Hide()
		{
			// Skips when the panel is already hidden or fading out, so repeated calls don't
			// restart the fade.
			if( !gameObject.activeSelf || IsFadingOut() ) 
				return;
			
			FadeOut();
		}
		
		public void OnFadeEnd( bool is_fade_out )
		{
			if( is_fade_out )
			{
				gameObject.SetActive( false );
			}
		}
		
		// 해당 아이콘을 클릭했을시 아이콘 해제
		public void SetClick( SpeechType st )
		{
			// Hides the icon at once and stores the click, so InitSingleton hides it again in
			// later sessions.
			icons[(int)st].gameObject.SetActive( false );
			switch( st )
			{
			case SpeechType.Guardian:
				PlayerPrefs.SetInt( "Speech_type_guardian", 1 );
				break;
			case SpeechType.Skill:
				PlayerPrefs.SetInt( "Speech_type_skill", 1 );
				break;
			case SpeechType.GuardianBook:
				PlayerPrefs.SetInt( "Speech_type_guardianbook", 1 );
				break;
			case SpeechType.Storage:
				PlayerPrefs.SetInt( "Speech_type_storage", 1 );
				break;
			case SpeechType.Smith:
				PlayerPrefs.SetInt( "Speech_type_smith", 1 );
				break;
			case SpeechType.Shop:
				PlayerPrefs.SetInt( "Speech_type_shop", 1 );
				break;
			case SpeechType.Pvp:
				PlayerPrefs.SetInt( "Speech_type_pvp", 1 );
				break;
			}
		}
		
		// 말풍선 생성기. 전에는 무조건 왼쪽으로 생성됨.
		public void CreateSpeechTooltipL(Transform target_tr, string text )
		{
			// The bubble lives three seconds. Its icon's Update then calls DestroySpeech, which
			// drops it from instance_speech and returns it to the pool.
			Transform item_slot = Pool.Spawn( guardian_speech_l.transform );
			item_slot.gameObject.SetActive( true );
			item_slot.localScale = guardian_speech_r.transform.localScale ;
			item_slot.localRotation = Quaternion.identity;
			
			UI_SpeechList_Icon item_slot_ui = item_slot.GetComponent<UI_SpeechList_Icon>();
			item_slot_ui.SetSpeechText(text);
			item_slot_ui.SetOriginTransformInfo( target_tr );
			item_slot_ui.SetLifeTime( 3 );
			instance_speech.Add( item_slot_ui );
		}
		
		// 말풍선 생성기.
		public void CreateSpeechTooltip(Transform target_tr, string text )
		{
			// Same as CreateSpeechTooltipL but spawned from the right-hand bubble template.
			Transform item_slot = Pool.Spawn( guardian_speech_r.transform );
			item_slot.gameObject.SetActive( true );
			item_slot.localScale = guardian_speech_r.transform.localScale ;
			item_slot.localRotation = Quaternion.identity;
			
			UI_SpeechList_Icon item_slot_ui = item_slot.GetComponent<UI_SpeechList_Icon>();
			item_slot_ui.SetSpeechText(text);
			item_slot_ui.SetOriginTransformInfo( target_tr );
			item_slot_ui.SetLifeTime( 3 );
			instance_speech.Add( item_slot_ui );
		}
		
		// 말풍선 파괴기. 이번에는 자기가 자기를 없애지 않고 
		// 말풍선 리스트에서 이 걸 없앤다. 기존에는 speech tool tip에서 대미지티비를 살렸다 
		// 죽였다 했었다.
		
		public void DestroySpeech( UI_SpeechList_Icon tooltip )
		{		
			// Drops the tooltip from tracking before despawning it; a tooltip not in the list is
			// still despawned.
			instance_speech.Remove( tooltip );
			Pool.Despawn( tooltip.transform );	
		}
		
		public override void Update ()
		{
			base.Update ();

			// Throttles the limited-mix refresh to about once a second.
			if( next_time != 0f && Time.time >= next_time )
			{
				next_time = Time.time + 1f;
				CheckLimitedGuardianMix();
			}
		}
		
		public void CheckLimitedGuardianMix()
		{
			// Rebuilt on every call, so the list holds only events that are available now.
			limit_mix_guardian.Clear();
			
			// Only the first available event fills the remaining-time and remaining-count labels.
			bool is_first = false;

			EventInfo[] events = EventManager.GetInstance().GetAvailableEvents( EventManager.EventType.LimitedGuardianMix );
			foreach( EventInfo ei in events )
			{
				if( ei.IsAvailable() )
				{
					RefGuardianRecipe.RefGuardianRecipe_Record rq = RefGuardianRecipe.GetGuardianRecipe( ei.event_ref_id );
					if( rq != null )
					{
						Guardian temp = new Guardian();
						// A throwaway guardian built from the recipe's target id, used only for
						// the mini slot display.
						temp.MakeForTemp( (int)rq.target_guardian_ref_id, 1, 20, 0 );
						limit_mix_guardian.Add( temp );
					}
				
					// The labels come from the first available event even when its recipe lookup
					// returned null.
					if( !is_first )
					{
						limited_guardian_remain_time.SetText( ei.GetRemainTimeTextForLimitedGuardianMix() );
						string tempString = MultiLangTable.GetString("GUARDIAN_MIX_LIMIT_REMAIN_COUNT", new object[]{ GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianCombinationInfo().GetRemainCount(ei.event_ref_id).ToString() });
						limited_guardian_remain_count.SetText( tempString );

						next_time = Time.time + 1f;
						is_first = true;
					}
				}
			}
			
			// With no active mix, the guardian book hint comes back unless the player dismissed
			// it.
			if( limit_mix_guardian.Count == 0 )
			{
				limited_guardian_mix.gameObject.SetActive( false );

				if (PlayerPrefs.GetInt("Speech_type_guardianbook", 0) == 0) {
					icons[(int)SpeechType.GuardianBook].gameObject.SetActive( true );
				}
			}
			else
			{
				// An active mix marks the guardian book hint as seen, so it stays hidden even
				// after the events end.
				PlayerPrefs.SetInt( "Speech_type_guardianbook", 1 );
				
				icons[(int)SpeechType.GuardianBook].gameObject.SetActive( false );

				limited_guardian_mix.gameObject.SetActive( true );
			}
						
			// All slots are hidden first and then filled in order; extra guardians are dropped.
			// For example, 5 guardians and 3 slots show the first 3.
			foreach( UI_Guardian_Mini_Slot ugms in limited_guardian_slot )
			{
				ugms.gameObject.SetActive( false );
			}
			int limited_cnt = 0;
			foreach( Guardian g in limit_mix_guardian )
			{
				if( limited_guardian_slot.Length <= limited_cnt )
					break;
					
				limited_guardian_slot[ limited_cnt ].gameObject.SetActive( true );
				limited_guardian_slot[ limited_cnt ].Setup( g );
				++limited_cnt;
			}
		}
		
	}
	
}
