/*
 * Runs the normal battle-result screen as a per-frame state machine. Setup stores the raid flag,
 * loads the battle context and starts the first step. Update then dispatches on step to a Process_
 * method, which waits for step_end_time (a clip length or a fixed delay), a tap or a closed popup,
 * and then calls the next Start_ method. The steps show the title and experience portraits, a stat
 * board on level-up, the guardians, the coin and experience counters, the booty items, the
 * trophies, any new-function tutorial and finally the buttons. Animation events call the OnEvent_
 * methods, and buttons reach the OnBtn handlers by method name.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using TelteLor;
using TelteLor.Scene;
using TelteLor.UI;
using TelteLor.Audio;
using TelteLor.MiniJSON;
using GarriNex.SandBox;
using GarriNex.Popup;
using GarriNex.MainUI;
using GarriNex.Effect;

namespace GarriNex.Field
{
	
	public class UI_BattleResult_Normal : MonoBehaviour
	{
		/// <summary>
		/// The states in the order the screen passes through them. GarriNex_Stat, Trophy and
		/// NewFunction can be skipped, because a Start_ method may chain straight into the next
		/// Start_ method in the same frame.
		/// </summary>
		public enum Step
		{
			Title_n_Exp,
			GarriNex_Stat,
			Guardian_Exp,
			Coin,
			Item,
			Trophy,
			NewFunction,
			Control,
		}
		
		/// <summary>
		/// Set in Awake and cleared in OnDestroy, so it refers to the most recently awakened
		/// screen.
		/// </summary>
		public static UI_BattleResult_Normal instance;
		
		public AlphaFader root_exp;
		public AlphaFader root_controls;	
		public AlphaFader root_items;
		public AlphaFader root_coin_exp;
		public AlphaFader root_raid_controls;
		
		/// <summary>
		/// Portrait entries for the hero and the guardians. OnEvent_Gauge_Guardian_01 to _03 index
		/// exp_guardians 0 to 2, so those animation events need at least three entries.
		/// </summary>
		public UI_BattleResult_ExpItem exp_pc;
		public UI_BattleResult_ExpItem[] exp_guardians;
		
		/// <summary>
		/// Counters that animate from a start value to a target value. PlayCoinEffect polls
		/// GetCurValue to find out when both have finished.
		/// </summary>
		public NumberTextLabel coin_value;
		public NumberTextLabel exp_value;

		/// <summary>
		/// Labels for the trophy bonus. Start hides them, and only Start_Trophy shows them, with
		/// the AddedGain values.
		/// </summary>
		public TextLabel txt_add_coin_val;
		public TextLabel txt_add_exp_val;
		
		public MeshSprite icon_coin;

		public TextLabel txt_exp;
		
		/// <summary>
		/// Doubled icons that replace icon_coin and txt_exp while the matching time service has a
		/// future expiry date.
		/// </summary>
		public MeshSprite coin_x2;
		public MeshSprite exp_x2;
		
		public MeshSprite stat_board;
		
		public Transform root_trophy_info;
		/// <summary>
		/// Start_Trophy switches on the first N entries, where N is the trophy count, so the array
		/// must be at least that long.
		/// </summary>
		public MeshSprite[] trophy_icons;
		/// <summary>
		/// During the Control step, a press on this collider shows txt_trophy_help_desc and any
		/// release hides it again.
		/// </summary>
		public Collider trophy_help_col;
		public TextLabel txt_trophy_help_desc;
		
		public Transform item_root;
		/// <summary>
		/// Templates that MakeNewItem and MakeNewItemExtra clone. Setup moves them directly under
		/// this object and deactivates them.
		/// </summary>
		public UI_Booties_Item item_source;
		public UI_Booties_Item item_source_extra;
		
		public ButtonControl btn_town;
		public ButtonControl btn_map;
		public ButtonControl btn_replay;
		public ButtonControl btn_next_stage;
		public TextLabel txt_replay_energy;
		
		public TextLabel btn_town_text;
		
		public TextLabel txt_raid_energy;
		
		public Transform effect_title;
		public Transform effect_garrinex;
		public Transform effect_raid;
		
		public Transform raid_appearance;
		public MeshSprite icon_btn_raid_monster;
		public MeshSprite icon_raid_monster;
		public MeshSprite icon_raid_monster_type;
		public FrameBoard raid_icon_target_button_base;
		public Transform ani_appearance;
		public TextLabel txt_raid_monster_name;
		public TextLabel txt_raid_monster_level;
		public ButtonControl btn_raid_battle;
		public ButtonControl btn_map2;
		public ButtonControl btn_replay2;
		public ButtonControl btn_next_stage2;
		public TextLabel txt_replay2_energy;
		/// <summary>
		/// Template for the coin effect that PlayCoinEffect spawns. Its animation_length paces the
		/// repeats in doubled mode.
		/// </summary>
		public Effect_BasicParam coin_effect_2x;

		public AudioClip a_portrait_appear;
		public AudioClip a_raid_appear_music;
		public AudioClip a_raid_appear;
		public AudioClip a_coin_get;
		public AudioClip a_item_get;
		
		/// <summary>
		/// Fetched from FieldControl in Setup. It supplies levels, guardian results, gold,
		/// experience, booties and map data to every step.
		/// </summary>
		FieldBattleContext battle_context = null;
		
		/// <summary>
		/// Stored by Setup. When it equals 1, Start_Control runs SetRaidMonster instead of showing
		/// root_controls.
		/// </summary>
		int intruded = 0;

		/// <summary>
		/// Pooled copy of the raid monster icon. It is spawned at most once while the field is null
		/// and despawned when the raid battle starts.
		/// </summary>
		Transform tr_icon = null;
		
		Step step;
		/// <summary>
		/// Absolute deadline on the Time.time clock, written by each Start_ method and compared by
		/// the matching Process_ method.
		/// </summary>
		float step_end_time;
					
		/// <summary>
		/// The value returned by CrossFadeQueued is added to Time.time and waited on, so it is
		/// treated as a clip length in seconds.
		/// </summary>
		AniModule ani;
		
		/// <summary>
		/// Hides the effects before any animation event can switch them on.
		/// </summary>
		void Awake()
		{
			instance = this;
			effect_title.gameObject.SetActive(false);
			effect_garrinex.gameObject.SetActive(false);
			effect_raid.gameObject.SetActive(false);
		}
		
		void OnDestroy()
		{
			instance = null;
		}

		/// <summary>
		/// Hides the trophy panel, its icons and the bonus labels, which stay hidden unless
		/// Start_Trophy runs.
		/// </summary>
		void Start()
		{
			root_trophy_info.gameObject.SetActive(false);
			for(int i = 0; i < trophy_icons.Length; i++)
			{
				trophy_icons[i].gameObject.SetActive(false);
			}
			txt_add_exp_val.gameObject.SetActive (false); 
			txt_add_coin_val.gameObject.SetActive (false); 
		}
		
		/// <summary>
		/// Each Process_ method only tests its exit condition and then starts the next step.
		/// Process_Control instead handles the trophy-help touch for as long as the screen stays
		/// open.
		/// </summary>
		void Update()
		{
			switch(step)
			{
				case Step.Title_n_Exp:
					Process_Title_n_Exp();
					break;				
				case Step.GarriNex_Stat:
					Process_Title_GarriNex_Stat();
					break;
				case Step.Guardian_Exp:
					Process_Guardian_Exp();
					break;
				case Step.Coin:
					Process_Coin();
					break;
				case Step.Item:
					Process_Item();
					break;
				case Step.Trophy:
					Process_Trophy();
					break;
				case Step.NewFunction:
					Process_NewFunction();
					break;
				case Step.Control:
					Process_Control();
					break;
			}
		}
		
		/// <summary>
		/// Entry point of the sequence. The order inside matters: ani and battle_context must be
		/// set before Start_Title_n_Exp uses them.
		/// </summary>
		public void Setup(int i)
		{
			intruded = i;

			ani = GetComponent<AniModule>();
			// After the move, the templates are direct children of this object rather than of
			// item_root, whose children Start_Item destroys.
			item_source.transform.parent = this.transform;
			item_source.gameObject.SetActive(false);
			
			item_source_extra.transform.parent = this.transform;
			item_source_extra.gameObject.SetActive(false);
			
			battle_context = FieldControl.instance.GetBattleContext();

			root_controls.gameObject.SetActive(false);
			root_items.gameObject.SetActive(false);
			root_coin_exp.gameObject.SetActive(false);
			
			effect_title.gameObject.SetActive(false);

			// Default label for the town button. The quest check below may replace it.
			btn_town_text.SetText (MultiLangTable.GetString("BATTLE_REWARD_TOWN"));
			btn_town_text.SetColor(Color.white);

			Start_Title_n_Exp();

			// When main quest 1 is complete, the town button gets the quest text in yellow.
			// TipProcess is moved to AfterBattle10 only from None or OpenGoblinShopRare, so a tip
			// already in progress is kept.
			QuestMainData q = UserQuest.GetInstance().GetQuestMainData (1);
			if (q != null && q.IsCompleted () == true) {
				btn_town_text.SetText (MultiLangTable.GetString ("BATTLE_REWARD_TOWN_GET_QUEST"));
				btn_town_text.SetColor(Color.yellow);
				if (GarriNexSandBox.instance.GetGameUserInfo().TipProcess == (int)TipProcess.TipProcess_None || GarriNexSandBox.instance.GetGameUserInfo().TipProcess == (int)TipProcess.TipProcess_OpenGoblinShopRare)
				{
					GarriNexSandBox.instance.GetGameUserInfo().TipProcess = (int)TipProcess.TipProcess_AfterBattle10;
				}
			}

			// Runs after the quest block, and every branch here requires TipProcess to be None, so
			// a tip just set above takes precedence over the survey and review prompts.
			if (GarriNexSandBox.instance.GetGameUserInfo().ReviewUser == false)
			{
				if (GarriNex.SandBox.VersionConfig.IsPatchApplied("survey_url_enabled"))
				{
					if (GarriNexSandBox.instance.GetGameUserInfo().UserAppReviewed == false && GarriNexSandBox.instance.GetGameUserInfo().TipProcess == (int)TipProcess.TipProcess_None && GarriNexSandBox.instance.GetGameUserInfo().GetFieldBattleClearedInfo().IsCleared(101210))
					{
						GarriNexSandBox.instance.GetGameUserInfo().TipProcess = (int)TipProcess.TipProcess_BattleCount;
						// With the survey patch, the tip is set and BattleCountForSurvey is raised
						// only when the user has not reviewed, no tip is pending, and stage 101210
						// is cleared.
						GarriNexSandBox.instance.GetGameUserInfo().BattleCountForSurvey++;
					}
				}
				else
				{
					// Without the patch, the prompt fires only on stage numbers that divide by 10.
					// For example, stage 20 gives 20 % 10 == 0 and fires, while stage 15 does not.
					if (battle_context.ref_map_data.stage%10 == 0 && GarriNexSandBox.instance.GetGameUserInfo().UserAppReviewed == false && GarriNexSandBox.instance.GetGameUserInfo().TipProcess == (int)TipProcess.TipProcess_None)
					{
						GarriNexSandBox.instance.GetGameUserInfo().TipProcess = (int)TipProcess.TipProcess_BattleCount;
					}
				}
			}


			raid_appearance.gameObject.SetActive(false);
			root_raid_controls.gameObject.SetActive(false);
			root_controls.gameObject.SetActive(false);

			// Exactly one of the next-stage and map buttons is shown. The next-stage button
			// appears when IsValidNextStage finds any following map.
			if (IsValidNextStage())
			{
				btn_next_stage.gameObject.SetActive(true);
				btn_map.gameObject.SetActive(false);
			}
			else
			{
				btn_next_stage.gameObject.SetActive(false);
				btn_map.gameObject.SetActive(true);
			}
		}
		
		
		void Start_Title_n_Exp()
		{	
			// The hero's stat labels start hidden, and Process_Title_GarriNex_Stat reveals them
			// only after a level-up.
			stat_board.gameObject.SetActive(false);
			exp_pc.txt_energy.gameObject.SetActive(false);
			exp_pc.txt_cost.gameObject.SetActive(false);
			exp_pc.txt_hp.gameObject.SetActive(false);
			exp_pc.txt_attack.gameObject.SetActive(false);
			
			
			// The portrait sound is played at offsets 0.1 and 0.9 here, then once for each set-up
			// guardian at 0.9 plus delay.
			SoundEffectModule.Play(a_portrait_appear, 0.1f);
			
			exp_pc.SetupPC();
			
			SoundEffectModule.Play(a_portrait_appear, 0.9f);
			
			
			Guardian[] guardians = UserGuardianSlot.instance.GetListFromDeck(FieldControl.instance.GetMainPC().char_data.GetGuardians());
			
			// delay starts at 0.2 and grows by 0.1 for each set-up guardian, giving offsets of
			// 1.1, 1.2 and 1.3 for three guardians.
			float delay = 0.2f;			
			for(int i = 0; i < exp_guardians.Length; i++)
			{
				// Entries past the end of the deck list, or with a null guardian, are hidden.
				if(guardians.Length <= i || guardians[i] == null)
				{
					exp_guardians[i].gameObject.SetActive(false);
				}
				else
				{
					// A guardian with uid 0 is skipped without hiding or setting up its entry, and
					// it adds no sound or delay.
					if (guardians[i].GuardianUid == 0) continue;

					exp_guardians[i].gameObject.SetActive(true);
					exp_guardians[i].SetupGuardian(guardians[i], battle_context.GetGuardianBattleResult(guardians[i].GuardianUid));
					
					SoundEffectModule.Play(a_portrait_appear, 0.9f+delay);
					delay += 0.1f;
				}
			}

			step = Step.Title_n_Exp;
			// Both the first step and its length come from the queued result clip, with zero fade
			// time.
			step_end_time = Time.time + ani.CrossFadeQueued("ui_battleresult_normal", 0f);
		}
		
		void Process_Title_n_Exp()
		{
			if(Time.time >= step_end_time)
			{
				Start_Title_GarriNex_Stat();
			}
		}		
		
		void Start_Title_GarriNex_Stat()
		{
			// The stat board and its clip appear only when the hero's level rose. Otherwise the
			// guardian step starts in the same frame.
			if(battle_context.PcLevelNew > battle_context.PcLevelOld)
			{
				stat_board.gameObject.SetActive(true);
				step = Step.GarriNex_Stat;
				step_end_time = Time.time + ani.CrossFadeQueued("ui_battleresult_ch_garrinex_stats", 0f);
			}
			else
			{
				Start_Guardian_Exp();
			}
		}
		
		void Process_Title_GarriNex_Stat()
		{
			if(Time.time >= step_end_time)
			{
				// The hero's stat labels are revealed only after the garrinex clip ends, since
				// Start_Title_n_Exp hid them.
				exp_pc.txt_energy.gameObject.SetActive(true);
				exp_pc.txt_cost.gameObject.SetActive(true);
				exp_pc.txt_hp.gameObject.SetActive(true);
				exp_pc.txt_attack.gameObject.SetActive(true);
				
				Start_Guardian_Exp();
			}	
		}
		
		/// <summary>
		/// Queues the guardian appearance clip and waits for its length before the coin step.
		/// </summary>
		void Start_Guardian_Exp()
		{
			step = Step.Guardian_Exp;
			step_end_time = Time.time + ani.CrossFadeQueued("ui_battleresult_normal_guadianapear", 0f);
		}
		
		void Process_Guardian_Exp()
		{
			if(Time.time >= step_end_time)
			{
				Start_Coin();
			}			
		}
		
		void Start_Coin()
		{
			// Both counters are reset to zero before any target is set, so no value left from a
			// previous run shows.
			coin_value.SetValue_StartEnd(0, 0);
			exp_value.SetValue_StartEnd(0, 0);
			
			GameUser gu = GarriNexSandBox.instance.GetGameUserInfo ();
			
			// The coin icon follows the gold time service. A null service, an empty expiry date or
			// a past expiry shows the plain icon. For example, an expiry 10 seconds from now gives
			// TotalSeconds = 10 > 0, so coin_x2 is shown. DateTime.Parse throws a FormatException
			// on an unparsable date.
			UserTimeServiceData _coin_time = gu.GetUserTimeService().GetTimeService_Gold();
			if(_coin_time == null)
			{
				icon_coin.gameObject.SetActive(true);
				coin_x2.gameObject.SetActive(false);
			}
			else
			{
				if( _coin_time.expired_date.Length > 0)
				{
					DateTime _end = DateTime.Parse(_coin_time.expired_date);
					TimeSpan _remain = _end - DateTime.UtcNow;
					if(_remain.TotalSeconds > 0)
					{
						icon_coin.gameObject.SetActive(false);
						coin_x2.gameObject.SetActive(true);
					}
					else
					{
						icon_coin.gameObject.SetActive(true);
						coin_x2.gameObject.SetActive(false);
					}
				}
				else
				{
					icon_coin.gameObject.SetActive(true);
					coin_x2.gameObject.SetActive(false);
				}
			}
			
			
			// The same three-way check as for gold, applied to the experience time service and the
			// txt_exp and exp_x2 pair.
			UserTimeServiceData _exp_time = gu.GetUserTimeService().GetTimeService_Exp();
			if(_exp_time == null)
			{
				txt_exp.gameObject.SetActive(true);
				exp_x2.gameObject.SetActive(false);
			}
			else
			{
				if( _exp_time.expired_date.Length > 0)
				{
					DateTime _end = DateTime.Parse(_exp_time.expired_date);
					TimeSpan _remain = _end - DateTime.UtcNow;
					if(_remain.TotalSeconds > 0)
					{
						txt_exp.gameObject.SetActive(false);
						exp_x2.gameObject.SetActive(true);
					}
					else
					{
						txt_exp.gameObject.SetActive(true);
						exp_x2.gameObject.SetActive(false);
					}
				}
				else
				{
					txt_exp.gameObject.SetActive(true);
					exp_x2.gameObject.SetActive(false);
				}
			}
			
			
			root_coin_exp.gameObject.SetActive(true);
			root_coin_exp.FadeIn();
			
			step = Step.Coin;
			// With any gold or experience, a 10-second deadline is set first. PlayCoinEffect
			// replaces it once counting ends, so 10 seconds acts as a ceiling while the counters
			// run.
			if(battle_context.GainGold > 0 || battle_context.GetMaxGainExp() > 0)
			{


				step_end_time = Time.time + 10f;

				StartCoroutine(PlayCoinEffect());

				// Logs the gold gain for analytics by battle mode. In Event mode only the matched
				// map types and floors are logged, and other event maps write nothing.
				switch (FieldControl.instance.GetBattleMode()) 
				{
				case FieldBattleMode.Normal:
					GA_GarriNexEvent.WriteEvent_Economy_GetGold_InBattle(BattleType.Regular, battle_context.ref_map_data.season_id, battle_context.ref_map_data.floor, battle_context.ref_map_data.stage, battle_context.GainGold);
					break;
				case FieldBattleMode.Event:
					if (battle_context.ref_map_data.map_type == (int)RefMap.Type.Event && battle_context.ref_map_data.floor == 11)
						GA_GarriNexEvent.WriteEvent_Economy_GetGold_InBattle(BattleType.EventGold, 0, 0, battle_context.ref_map_data.stage, battle_context.GainGold);
					else if (battle_context.ref_map_data.map_type == (int)RefMap.Type.Event && battle_context.ref_map_data.floor == 12)
						GA_GarriNexEvent.WriteEvent_Economy_GetGold_InBattle(BattleType.EventXP, 0, 0, battle_context.ref_map_data.stage, battle_context.GainGold);
					else if (battle_context.ref_map_data.map_type == (int)RefMap.Type.Event && battle_context.ref_map_data.floor == 13)
						GA_GarriNexEvent.WriteEvent_Economy_GetGold_InBattle(BattleType.EventItemBox, 0, 0, battle_context.ref_map_data.stage, battle_context.GainGold);
					else if(battle_context.ref_map_data.map_type == 21) // 이벤트 맵 중에 Train 타입은 간단하니까 예외적으로 이벤트 맵 ID가 비교적 잘 변경되지 않을 것 같아 예외 처리함.
						GA_GarriNexEvent.WriteEvent_Economy_GetGold_InBattle(BattleType.EventTrain, 0, 0, battle_context.ref_map_data.stage, battle_context.GainGold);
					break;
				case FieldBattleMode.Raid:
					GA_GarriNexEvent.WriteEvent_Economy_GetGold_InBattle(BattleType.Raid, 0, 0, 0, battle_context.GainGold);
					break;
				}
			}
			else
			{
				// With no gain, a raid hides the panel and ends the step on the next frame. Other
				// modes set the counters directly and wait for the CE clip.
				if(FieldControl.instance.GetBattleMode() == FieldBattleMode.Raid)
				{
					root_coin_exp.gameObject.SetActive(false);
					step_end_time = Time.time;
				}
				else
				{
					coin_value.SetValue_StartEnd(0, battle_context.GainGold);
					coin_value.SetValue(battle_context.GainGold, 1);
					exp_value.SetValue_StartEnd(0, battle_context.GetMaxGainExp());
					exp_value.SetValue(battle_context.GetMaxGainExp(), 1);
					step_end_time = Time.time + ani.CrossFadeQueued("ui_battleresult_normal_CE", 0f);
				}
			}
		}

		/// <summary>
		/// First waits for the CE clip, then counts up only the base gain. For example, GainGold
		/// 1200 with AddedGainGold 200 counts to 1000, and Start_Trophy later shows "+200"
		/// separately.
		/// </summary>
		IEnumerator PlayCoinEffect()
		{
			yield return new WaitForSeconds( ani.CrossFadeQueued("ui_battleresult_normal_CE", 0f));

			long real_gain_gold = battle_context.GainGold - battle_context.AddedGainGold;
			long real_gain_exp = battle_context.GetMaxGainExp() - battle_context.AddedGainExp;

			coin_value.SetValue_StartEnd(0, real_gain_gold);
			coin_value.SetValue(real_gain_gold, 1);
			exp_value.SetValue_StartEnd(0, real_gain_exp);
			exp_value.SetValue(real_gain_exp, 1);

			float next_sound_time = 0f;
			float next_ani_coin = 0f;
			float next_effect_coin = 0f;
			bool one_time = false;

			bool gold_2x = false;
			UserTimeServiceData user_gold_time_service = GarriNexSandBox.instance.GetGameUserInfo().GetUserTimeService().GetTimeService_Gold();
			if(user_gold_time_service != null && user_gold_time_service.expired_date.Length > 0 )
			{
				DateTime gold_2x_end_time = DateTime.Parse(user_gold_time_service.expired_date);
				TimeSpan diff = gold_2x_end_time - DateTime.UtcNow;
				if( diff.TotalSeconds > 0 )
				{
					// 2배로 쌓을 때 이펙트 처리. 
					gold_2x = true;
				}
			}

			// Polls every 0.05 seconds. It ends only when both counters equal their targets
			// exactly, and it then sets the coin step to end 0.5 seconds later.
			while(true)
			{
				if( coin_value.GetCurValue() == real_gain_gold && exp_value.GetCurValue() == real_gain_exp )
					break;

				// The coin sound repeats at most once every 0.417 seconds, and only while gold is
				// still counting.
				if( coin_value.GetCurValue() < real_gain_gold && next_sound_time < Time.time)
				{
					SoundEffectModule.Play(a_coin_get, 0);
					next_sound_time = Time.time + 0.417f;
				}

				// In doubled mode, coin_shake02 is requeued each time it ends, and a fresh effect
				// is spawned every animation_length minus 0.5 seconds while gold counts.
				if( gold_2x )
				{
					if( coin_value.GetCurValue() < real_gain_gold && next_ani_coin < Time.time)
					{
						next_ani_coin = Time.time + ani.CrossFadeQueued("coin_shake02", 0f);
					}
					if(coin_value.GetCurValue() < real_gain_gold && next_effect_coin < Time.time )
					{
						Effect_BasicParam ebp = Effect_BasicParam.Spawn(coin_effect_2x.gameObject, coin_effect_2x.transform, coin_effect_2x.transform);
						ebp.gameObject.SetActive(true);
						ebp.transform.localScale = coin_effect_2x.transform.localScale;
						ebp.transform.localRotation = coin_effect_2x.transform.localRotation;
						ebp.transform.localPosition = coin_effect_2x.transform.localPosition;
	
						next_effect_coin = Time.time + coin_effect_2x.animation_length - 0.5f;
					}
				}
				else
				{
					// Otherwise a single effect is spawned, kept under root_coin_exp, and
					// coin_shake01 repeats while gold counts.
					if(one_time == false)
					{
						Effect_BasicParam ebp = Effect_BasicParam.Spawn(coin_effect_2x.gameObject, coin_effect_2x.transform, coin_effect_2x.transform);
						ebp.gameObject.SetActive(true);
						ebp.transform.localScale = coin_effect_2x.transform.localScale;
						ebp.transform.localRotation = coin_effect_2x.transform.localRotation;
						ebp.transform.localPosition = coin_effect_2x.transform.localPosition;
						ebp.transform.parent = root_coin_exp.transform;

						one_time = true;
					}

					if(coin_value.GetCurValue() < real_gain_gold && next_ani_coin < Time.time)
					{
						next_ani_coin = Time.time + ani.CrossFadeQueued("coin_shake01", 0f);
					}
				}

				yield return new WaitForSeconds(0.05f);
			} 

			step_end_time = Time.time + 0.5f;
		}
		
		
		void Process_Coin()
		{
			// A tap skips the wait and moves on to the items.
			if(Time.time >= step_end_time || null != InputModule.SingleTouchDown() )
			{
				Start_Item();
			}				
		}
		
		/// <summary>
		/// Clones the item template, activates the copy (the template itself is inactive) and
		/// attaches it under item_root.
		/// </summary>
		UI_Booties_Item MakeNewItem()
		{
			GameObject go = (GameObject)Instantiate(item_source.gameObject);
			go.gameObject.SetActive(true);
			
			ChildAttachData.AttachToParent(item_root, go.transform);
			
			
			
			return go.GetComponent<UI_Booties_Item>();
		}
		
		UI_Booties_Item MakeNewItemExtra()
		{
			GameObject go = (GameObject)Instantiate(item_source_extra.gameObject);
			go.gameObject.SetActive(true);
			
			ChildAttachData.AttachToParent(item_root, go.transform);
			

			
			return go.GetComponent<UI_Booties_Item>();
		}

		void Start_Item()
		{
			// Removes any item cards from an earlier run before new ones are built.
			Util.DestroyAllChildren(item_root.gameObject);
			
			GameItem[] booties = battle_context.GetCurrentBooties();
			
			List<UI_Booties_Item> _new = new List<UI_Booties_Item>();
			float start_x = 0;
						
			// Clears the parent result screen's booty slots. Only ordinary booty cards are
			// registered back into them below.
			UI_BattleResult.instance.ClearBootiesSlot();
			
			// Only one category is shown, in this order of precedence: ruby cash, then friendship
			// points, then the item booties.
			if(battle_context.GainCash > 0)
			{
				UI_Booties_Item nl = MakeNewItemExtra();		
				nl.SetupRuby(battle_context.GainCash);

				nl.transform.localPosition = new Vector3(start_x, 0, 0);
				// Cards are laid out leftwards by their scaled width. For example, width 100 at
				// scale 0.8 puts the cards at x = 0, -80 and -160.
				start_x -= nl.width * nl.transform.localScale.x;
				
				_new.Add(nl);
			}
			else if(battle_context.GainFriendShip > 0)
			{
				UI_Booties_Item nl = MakeNewItemExtra();		
				nl.SetupFriendshipPoint(battle_context.GainFriendShip);
				
				nl.transform.localPosition = new Vector3(start_x, 0, 0);
				start_x -= nl.width * nl.transform.localScale.x;
				
				_new.Add(nl);
			}
			else
			{
				foreach(GameItem gi in booties)
				{
					UI_Booties_Item nl = MakeNewItem();		
					nl.Setup(gi);
					
					nl.transform.localPosition = new Vector3(start_x, 0, 0);
					start_x -= nl.width * nl.transform.localScale.x;
					
					_new.Add(nl);
					
					UI_BattleResult.instance.AddBootiesSlot(nl);
				}
			}
			
			step = Step.Item;
			step_end_time = Time.time + 0.5f;
			
			root_items.gameObject.SetActive(true); 
			root_items.FadeIn();
			
			// The item sound plays only if at least one card was made.
			if(_new.Count > 0)
				SoundEffectModule.Play(a_item_get, 0.4f);
		}
		
		void Process_Item()
		{
			if(Time.time >= step_end_time || null != InputModule.SingleTouchDown() )
			{
				// The trophy step runs only when the "stage_trophy" patch is on. Otherwise the
				// screen goes straight to new-function checks.
				if (GarriNex.SandBox.VersionConfig.IsPatchApplied("stage_trophy"))
				{
					Start_Trophy();
				}
				else
				{
					Start_NewFunction();
				}
			}
		}
		
		void Start_Trophy()
		{
			// Trophies apply only to FieldMap and FieldMapEpic maps. Other map types skip straight
			// on.
			if (FieldControl.instance.GetRefMap().map_type == Map.MapTypeEnum.FieldMap || FieldControl.instance.GetRefMap().map_type == Map.MapTypeEnum.FieldMapEpic)
			{
				int max_help_count = FieldControl.instance.GetCurrentPlayTrophyGetCount();
				int total_trophy_count = FieldControl.instance.GetPreTrophyCout();
				
				// The record is looked up by trophy count. If none exists, nothing is shown, but
				// the step still waits 1 second.
				RefStageTrophy.RefStageTrophy_Record trophy_record = RefStageTrophy.GetInstance().Get(max_help_count);
				if (trophy_record != null)
				{
					root_trophy_info.gameObject.SetActive(true);
					// 업적뷰와 다르게 최대 3개까지가 아닌 실제로 받은 전리품 갯수만큼 보여줌.
					for (int i = 0; i < max_help_count; i++)
					{
						trophy_icons[i].gameObject.SetActive(true);
					}
					
					txt_trophy_help_desc.gameObject.SetActive(false);

					txt_add_coin_val.gameObject.SetActive(true);
					// The "N0" format adds group separators and no decimals, so 1500 shows as
					// "+1,500" under a culture that uses commas.
					txt_add_coin_val.SetText(string.Format("+{0}", battle_context.AddedGainGold.ToString("N0")));
					txt_add_exp_val.gameObject.SetActive(true);
					txt_add_exp_val.SetText(string.Format("+{0}", battle_context.AddedGainExp.ToString("N0")));
				}
				
				step = Step.Trophy;
				step_end_time = Time.time + 1f;
			}
			else
			{
				Start_NewFunction();
			}
		}
		
		void Process_Trophy()
		{
			if(Time.time >= step_end_time || null != InputModule.SingleTouchDown() )
			{
				Start_NewFunction();
			}
		}
		
		void Start_NewFunction()
		{
			// When a new-function popup was pushed, the screen waits in the NewFunction step until
			// that popup closes.
			if(UI_Popup_NewSpecialFuncion.instance.CheckAndPushTutorial() == true)
			{
				step = Step.NewFunction;
			}
			else
			{
				Start_Control();
			}
			
			int state;
			// The tutorial is started whenever an event is pending, independent of the step chosen
			// above.
			string rised_event = UserGameFunction.instance.GetRizedEvent(out state);
			if(rised_event != null)
			{
				UI_Tutorial.instance.StartTutorial();
			}
		}
		
		void Process_NewFunction()
		{
			// Polls the popup's active flag each frame, and the buttons appear once it closes.
			if(UI_Popup_NewSpecialFuncion.instance.gameObject.activeSelf == false)
			{
				Start_Control();
			}
		}
		
		void Start_Control()
		{
			// The callbacks are bound by method name, so renaming any OnBtn handler breaks its
			// button.
			btn_town.SetCallback(this.gameObject, "OnBtnTown");
			btn_map.SetCallback(this.gameObject, "OnBtnMap");
			btn_next_stage.SetCallback(this.gameObject, "OnBtnNextStage");
			btn_replay.SetCallback(this.gameObject, "OnBtnReplay");

			if(FieldControl.instance.GetRefMap() != null)
			{

				int current_energy = GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter().Energy;
				// When energy is short, the replay cost shows as "current/needed" (for example
				// 3/5); otherwise it shows the cost alone (5).
				if(current_energy < FieldControl.instance.GetRefMap().play_energy)
				{
					txt_replay_energy.SetText(string.Format("{0}/{1}", current_energy, FieldControl.instance.GetRefMap().play_energy.ToString()));
				}
				else
				{
					txt_replay_energy.SetText(FieldControl.instance.GetRefMap().play_energy.ToString());
				}
				
				// With the constraints patch, replay is hidden for the listed map types. Otherwise
				// it is hidden only in the infinite season.
				if(GarriNex.SandBox.VersionConfig.IsPatchApplied("stage_constraints"))
				{
					// 일반 스테이지 시즌에서는 이벤트 버튼으로 플레이 할 수 없도록 
					if(battle_context.ref_map_data.map_type == 101 ||
						battle_context.ref_map_data.map_type == 111 ||
						battle_context.ref_map_data.map_type == 112 ||
						battle_context.ref_map_data.map_type == 113)
					{
						btn_replay.gameObject.SetActive(false);
					}
					else
					{
						btn_replay.gameObject.SetActive(FieldControl.instance.GetRefMap().season_id != RefMap.GetInstance()._infinite_season.season);
					}
				}
				else
				{
					btn_replay.gameObject.SetActive(FieldControl.instance.GetRefMap().season_id != RefMap.GetInstance()._infinite_season.season);
				}
			}
			
			// Co-op battles never offer replay. This runs after the map-based replay choice so it
			// takes precedence over it, and the quest block below keeps it hidden.
			if(FieldControl.instance.IsCoOpBattle())
			{
				btn_replay.gameObject.SetActive(false);
			}
			
			
			// Re-enables the buttons that the handlers switch off while they run.
			btn_town.btn_enable = true;
			btn_map.btn_enable = true;
			btn_replay.btn_enable = true;
			
			step = Step.Control;
			
			// Only logs the raid window times; nothing here depends on them.
			UserRaidBattleInfo _rbi = GarriNexSandBox.instance.GetGameUserInfo().GetRaidBattleInfo();
			if(_rbi != null && _rbi.map_ref_id != 0)
			{
				DateTime _start = DateTime.Parse(_rbi.start_time);
				DateTime _end = DateTime.Parse(_rbi.finish_time);
				
				Debug.Log(" Raid Start Time : " + _start.ToString());
				Debug.Log(" Raid End Time : " + _end.ToString());
				Debug.Log(" Current Time : " + DateTime.UtcNow.ToString());
			}
			
			// For a raid, SetRaidMonster builds the raid controls, and root_controls stays hidden
			// unless the quest check there switches it on.
			if(intruded == 1)
			{
				StartCoroutine(SetRaidMonster());		
			}
			else
			{
				root_controls.gameObject.SetActive(true);
				
				// 이벤트 구현 - 교환소 팝업
				if(UI_BattleResult.instance.event_ref_id != 0)
				{
					// Opens the exchange shop for the event that the parent result screen
					// recorded.
					RefEventShop.RefEventShop_Record _ref = RefEventShop.GetInstance().GetRefData(UI_BattleResult.instance.event_ref_id);
					UI_EventShop.instance.Show(_ref.shop_group_id, _ref.ref_id, true);
				}
			}

			if (GarriNex.SandBox.VersionConfig.IsPatchApplied("stage_trophy"))
			{
				// Both counts stay 0 when their record is missing. The text takes the few-turns
				// count first and the HP count second.
				int trophy_hp_max_count = 0;
				int trophy_get_turn_min_count = 0;

				RefStageTrophy.RefStageTrophy_Record rec_hp_max = RefStageTrophy.GetInstance().Get((int)TrophyType.HP_MORE);
				if (rec_hp_max != null)
				{
					trophy_hp_max_count = rec_hp_max.condition_turn;
				}

				RefStageTrophy.RefStageTrophy_Record rec_turn_min = RefStageTrophy.GetInstance().Get((int)TrophyType.TURN_FEW);
				if( rec_turn_min != null )
				{
					trophy_get_turn_min_count = rec_turn_min.condition_turn;
				}
				txt_trophy_help_desc.SetText(MultiLangTable.GetString("POPUP_DESC_TROPHY_NUM_CONDITION", trophy_get_turn_min_count, trophy_hp_max_count));;
			}
			
			if (GarriNex.SandBox.VersionConfig.IsPatchApplied("goblin_shop"))
			{
				// 보물상인 튜토리얼을 배틀에서 끝낸 유저 데이터 정정
				if(GarriNexSandBox.instance.GetGameUserInfo().TipProcess == (int)TipProcess.TipProcess_OpenGoblinShopRare)
				{
					GarriNexSandBox.instance.GetGameUserInfo().TipProcess = (int)TipProcess.TipProcess_None;
				}
				// 보물상인 튜토리얼 보여줌
				else if(GarriNexSandBox.instance.GetGameUserInfo().TipProcess == (int)TipProcess.TipProcess_None)
				{
					PlayerCharacter _pc = GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter();
					if(_pc.GetGoblinShop() != null && UI_Tutorial.instance.gameObject.activeSelf == false)
					{
						GoblinShop _rare = _pc.GetGoblinShop().GetRareShop();
						if(_rare != null && _rare.isOpend() == true)
						{
							UI_Popup.Spawn_OpenGoblinRareShop();
						}
					}
				}
			}
			
			// Runs last, so it overrides every earlier replay decision. With quest 1 complete only
			// the town button remains. Otherwise replay is recomputed, and the map and next-stage
			// buttons keep the state Setup gave them.
			QuestMainData q = UserQuest.GetInstance().GetQuestMainData (1);
			if (q != null && q.IsCompleted () == true) {
				btn_town.gameObject.SetActive(true);
				btn_map.gameObject.SetActive(false);
				btn_next_stage.gameObject.SetActive(false);
				btn_replay.gameObject.SetActive(false);
			} else {
				btn_town.gameObject.SetActive(true);
				
				if( battle_context.ref_map_data.map_type == 111 ||
					battle_context.ref_map_data.map_type == 112 ||
					battle_context.ref_map_data.map_type == 113 ||
					battle_context.ref_map_data.map_type == 21 ||
					battle_context.ref_map_data.map_type == 101 )
				{
					btn_replay.gameObject.SetActive(false);
				}
				else
				{
					btn_replay.gameObject.SetActive(!FieldControl.instance.IsCoOpBattle() && (FieldControl.instance.GetRefMap() == null || FieldControl.instance.GetRefMap().season_id != RefMap.GetInstance()._infinite_season.season));
				}
			}
			
		}
		
		/// <summary>
		/// Builds the raid-monster panel, plays its appearance and then shows the raid controls. If
		/// monster data is missing, it shows the empty controls and stops. If map data is missing,
		/// it stops before any button is wired.
		/// </summary>
		public IEnumerator SetRaidMonster()
		{
			UserRaidBattleInfo user_raid_info = GarriNexSandBox.instance.GetGameUserInfo().GetRaidBattleInfo();
			
			if(user_raid_info.ref_monster3_data == null) 
			{
				Debug.LogError("Set RaidMonster Fail!! (ref_monster3_data is NULL !)");
				root_raid_controls.gameObject.SetActive(true);
				yield break;
			}
			
			
			// The same title image is used for the button icon and the large icon. The type frame
			// comes from the monster's attribute.
			icon_btn_raid_monster.SetTexture(user_raid_info.ref_monster3_data.resource_title_image, AssetType.etc);
			
			icon_raid_monster.SetTexture(user_raid_info.ref_monster3_data.resource_title_image, AssetType.etc);
			{
				icon_raid_monster_type.gameObject.SetActive(true);
				
				int cur_series = (int)user_raid_info.ref_monster3_data.attribute;
				string icon_path = Guardian.GetGuardianTypeFrame(cur_series);
				icon_raid_monster_type.SetTexture(icon_path, AssetType.etc);
			}

			txt_raid_monster_level.SetText( string.Format(MultiLangTable.GetString("RAID_BATTLE_MONSTER_LEVEL"), user_raid_info.monster_level));
			txt_raid_monster_name.SetText(string.Format(MultiLangTable.GetString("RAID_BATTLE_MONSTER_NAME"), RefGameText.GetName((int)user_raid_info.monster3_ref_id)));

			MultiLangType cur_lang = MultiLangTable.GetCurLanguage();
			// Japanese text gets a smaller scale for the monster name than every other language.
			if(cur_lang == MultiLangType.JAPANESE)
			{
				txt_raid_monster_name.transform.localScale = new Vector3(0.03838215f,0.03838215f,0.03838215f);
			}
			else
			{
				txt_raid_monster_name.transform.localScale = new Vector3(0.04499346f,0.04499346f,0.04499346f);
			}

			
			if(user_raid_info.ref_map_data == null) 
			{
				Debug.LogError("Raid Monster Map Data Error!! (ref_map_data is NULL !)");
				yield break;
			}

			int current_energy = GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter().Energy;
			if(current_energy < user_raid_info.ref_map_data.play_energy)
			{
				txt_raid_energy.SetText(string.Format("{0}/{1}", current_energy, user_raid_info.ref_map_data.play_energy.ToString()));
			}
			else
			{
				txt_raid_energy.SetText(user_raid_info.ref_map_data.play_energy.ToString());
			}
			
			// The raid controls reuse the map, replay and next-stage handlers, and add
			// OnBtnRaidBattle.
			btn_raid_battle.SetCallback(this.gameObject, "OnBtnRaidBattle");
			btn_map2.SetCallback(this.gameObject, "OnBtnMap");
			btn_replay2.SetCallback(this.gameObject, "OnBtnReplay");
			btn_next_stage2.SetCallback(this.gameObject, "OnBtnNextStage");
			
			if(FieldControl.instance.GetRefMap() != null)
			{
				if(current_energy < FieldControl.instance.GetRefMap().play_energy)
				{
					txt_replay2_energy.SetText(string.Format("{0}/{1}", current_energy, FieldControl.instance.GetRefMap().play_energy.ToString()));
				}
				else
				{
					txt_replay2_energy.SetText(FieldControl.instance.GetRefMap().play_energy.ToString());
				}

				btn_replay2.gameObject.SetActive(FieldControl.instance.GetRefMap().season_id != RefMap.GetInstance()._infinite_season.season);
			}
			
			if(FieldControl.instance.IsCoOpBattle())
			{
				btn_replay2.gameObject.SetActive(false);
			}
			
			// Paired with LayerDown further down. No exit lies between the two calls, so every
			// LayerUp is matched.
			InputModule.LayerUp();
			yield return new WaitForSeconds(1f);

			raid_appearance.gameObject.SetActive(true);
			
			SoundEffectModule.Play(a_raid_appear_music, 0);
			
			// Waits for the appearance clip plus 1 extra second before swapping in the raid
			// controls.
			float ani_time = ani.CrossFadeQueued("ui_raid_battle_appearance_titlebg", 0f) + 1f;
			yield return new WaitForSeconds(ani_time);

			raid_appearance.gameObject.SetActive(false);
			root_raid_controls.gameObject.SetActive(true);
			
			if(tr_icon == null)
			{
				tr_icon = Pool.Spawn(icon_raid_monster.transform);
				tr_icon.gameObject.SetActive(true);
				
				QuestMainData q = UserQuest.GetInstance().GetQuestMainData (1);
				// With quest 1 complete, the raid controls are swapped back to the normal
				// controls, and the icon is left in place without moving.
				if (q != null && q.IsCompleted () == true)
				{
					root_raid_controls.gameObject.SetActive(false);
					root_controls.gameObject.SetActive(true);
				}
				else
				{		
					tr_icon.gameObject.GetComponent<Animation>().Play("ui_raid_icon_to_small");	
					tr_icon.parent = btn_raid_battle.transform;
					tr_icon.localRotation = Quaternion.identity;
					
					// Moves the pooled icon from the large portrait to the raid button at speed
					// 1.5, after reparenting it under the button.
					ObjMovePos script = tr_icon.gameObject.AddComponent<ObjMovePos>();
					script.start_pos = icon_raid_monster.transform;
					script.target_pos = icon_btn_raid_monster.transform;
					script.move_type = ObjMovePos.MoveType.Speed;
					script.speed = 1.5f;
					script.StartMoveObj();
					
					MeshSprite tr_icon_meshsprite = tr_icon.gameObject.GetComponent<MeshSprite>();
					MeshSprite tr_icon_type = tr_icon.Find("icon_type").GetComponent<MeshSprite>();
					
					// Draws the icon one queue step above the button base, and its type frame two
					// steps above, so both render on top.
					if(tr_icon_meshsprite != null && raid_icon_target_button_base != null) {
						tr_icon_meshsprite.render_queue_offset = raid_icon_target_button_base.render_queue_offset + 1;
						tr_icon_type.render_queue_offset = raid_icon_target_button_base.render_queue_offset + 2;
					}
				}
			}
			
			InputModule.LayerDown();
			
			
			// 이벤트 구현 - 교환소 팝업
			if(UI_BattleResult.instance.event_ref_id != 0)
			{
				RefEventShop.RefEventShop_Record _ref = RefEventShop.GetInstance().GetRefData(UI_BattleResult.instance.event_ref_id);
				UI_EventShop.instance.Show(_ref.shop_group_id, _ref.ref_id, true);
			}
			
			// The same next-stage or map choice as in Setup, applied to the raid button set.
			if(IsValidNextStage())
			{
				btn_next_stage2.gameObject.SetActive(true);
				btn_map2.gameObject.SetActive(false);
			}
			else
			{
				btn_next_stage2.gameObject.SetActive(false);
				btn_map2.gameObject.SetActive(true);
			}
		}
		
		/// <summary>
		/// Active only under the "stage_trophy" patch. A press on the help collider shows the
		/// description, and any release hides it.
		/// </summary>
		void Process_Control()
		{
			if (GarriNex.SandBox.VersionConfig.IsPatchApplied("stage_trophy"))
			{
				TouchData _touch = InputModule.SingleTouchDown();
				if(null != _touch)
				{
					Collider _col = InputModule.HitCollider(_touch.pos);
					if(_col == trophy_help_col)
						txt_trophy_help_desc.gameObject.SetActive(true);
				}
				
				_touch = InputModule.SingleTouchUp();
				if(null != _touch)
				{
					if(txt_trophy_help_desc.gameObject.activeSelf)
						txt_trophy_help_desc.gameObject.SetActive(false);
				}
			}
		}
		
		/// <summary>
		/// Switches off the three buttons first to stop double presses, then hides the result
		/// screen and returns to town.
		/// </summary>
		void OnBtnTown(ButtonControl b)
		{
			btn_town.btn_enable = false;
			btn_map.btn_enable = false;
			btn_replay.btn_enable = false;
			
			UI_BattleResult.instance.Hide();						
			FieldControl.instance.End_EndBattle(FieldControl.EndBattleType.Town);
		}
		
		/// <summary>
		/// The same as OnBtnTown, except that it ends the battle toward the map.
		/// </summary>
		void OnBtnMap(ButtonControl b)
		{
			btn_town.btn_enable = false;
			btn_map.btn_enable = false;
			btn_replay.btn_enable = false;
			
			UI_BattleResult.instance.Hide();
			FieldControl.instance.End_EndBattle(FieldControl.EndBattleType.Map);
		}
		
		/// <summary>
		/// Searches in three stages: the next stage on the same floor, then stage 1 of the next
		/// floor, then stage 1 of floor 1 in season + 100. For example, (3, 2, 10) with no stage 11
		/// tries (3, 3, 1) and then (103, 1, 1).
		/// </summary>
		bool IsValidNextStage()
		{
			int season_id = FieldControl.instance.GetRefMap().season_id;
			int floor = FieldControl.instance.GetRefMap().floor;
			int stage = FieldControl.instance.GetRefMap().stage;
			
			RefMap.RefMap_Record ref_map = RefMap.GetInstance().GetMap(season_id, floor, stage + 1);
			if(ref_map == null)
			{
				ref_map = RefMap.GetInstance().GetMap(season_id, floor + 1, 1);
				if(ref_map == null)
				{
					// The season fallback here adds 100, the same as in OnBtnNextStage.
					ref_map = RefMap.GetInstance().GetMap(season_id + 100, 1, 1);
					if(ref_map == null)
					{
						return false;
					}
				}
			}
			
			return true;
		}
		
		/// <summary>
		/// Resolves the target with the same lookup as IsValidNextStage and opens deck selection
		/// with the current battle mode. The buttons stay enabled here.
		/// </summary>
		void OnBtnNextStage(ButtonControl b)
		{
			int season_id = FieldControl.instance.GetRefMap().season_id;
			int floor = FieldControl.instance.GetRefMap().floor;
			int stage = FieldControl.instance.GetRefMap().stage;
			
			RefMap.RefMap_Record ref_map = RefMap.GetInstance().GetMap(season_id, floor, stage + 1);
			if(ref_map == null)
			{
				ref_map = RefMap.GetInstance().GetMap(season_id, floor + 1, 1);
				if(ref_map == null)
				{
					// The season fallback here adds 100, the same as IsValidNextStage when it
					// decides whether to show this button.
					ref_map = RefMap.GetInstance().GetMap(season_id + 100, 1, 1);
					if(ref_map == null)
					{
						Debug.LogWarning(string.Format("Invalid Next Stage Info !! - ({0}, {1}, {2}) ", season_id, floor, stage));
						return;
					}
				}
			}
			
			UI_Stage_Deck_Select.instance.Show(ref_map, FieldControl.instance.GetBattleMode());
		}
		
		/// <summary>
		/// Disables the raid button set while it works. When energy is below the current field
		/// map's play_energy, it asks the server to charge energy first.
		/// </summary>
		IEnumerator OnBtnRaidBattle(ButtonControl b)
		{
			
			btn_raid_battle.btn_enable = false;
			btn_map2.btn_enable = false;
			btn_replay2.btn_enable = false;
			
			if(GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter().Energy < FieldControl.instance.GetRefMap().play_energy)
			{
				JsonDic result = new JsonDic();
				yield return GarriNexSandBox.instance.ChargeEnergyReq(result);
				
				// Both "ok" and "not yet" count as answered. The returned energy then decides
				// whether to carry on or to show the shortage popup and re-enable the buttons.
				if("ok" == result.GetString("result") || "not yet" == result.GetString("result"))
				{
					JsonDic charge_result = result.GetDic("charge_result");
					int cur_energy = charge_result.GetInt("energy");
					
					if(cur_energy >= FieldControl.instance.GetRefMap().play_energy)
					{
						txt_replay_energy.SetColor(Color.white);
						txt_replay2_energy.SetColor(Color.white);
					}
					else
					{
						UI_Popup.Spawn_CommonConfirm(MultiLangTable.GetString("SERR_START_BATTLE_NOT_ENOUGH_ENERGY"));
						btn_raid_battle.btn_enable = true;
						btn_map2.btn_enable = true;
						btn_replay2.btn_enable = true;
						yield break;
					}
				}
			}
			
			PlayerCharacter pc_Data = FieldControl.instance.GetMainPC().char_data;
			// A display list longer than InventorySize blocks the raid and re-enables the buttons.
			// Otherwise the result screen closes, the pooled icon is returned, and the raid UI
			// opens.
			if(pc_Data.GetInventory().GetDisplayList().Length > pc_Data.InventorySize)
			{
				UI_Popup.Spawn_CommonAlert(MultiLangTable.GetString("SERR_START_BATTLE_NOT_ENOUGH_INVENTORY"));
				btn_raid_battle.btn_enable = true;
				btn_map2.btn_enable = true;
				btn_replay2.btn_enable = true;
			}
			else
			{
				UI_BattleResult.instance.Hide();
				
				if(tr_icon != null)
				{
					Pool.Despawn(tr_icon);
				}
				
				UI_RaidBattle.instance.Show();
			}
		}
		
		/// <summary>
		/// Uses the same energy-charge path as the raid button, but shows the not-enough-energy
		/// popup on a shortfall.
		/// </summary>
		public IEnumerator OnBtnReplay(ButtonControl b)
		{
			btn_town.btn_enable = false;
			btn_map.btn_enable = false;
			btn_replay.btn_enable = false;
			
			if(GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter().Energy < FieldControl.instance.GetRefMap().play_energy)
			{
				JsonDic result = new JsonDic();
				yield return GarriNexSandBox.instance.ChargeEnergyReq(result);
				
				if("ok" == result.GetString("result") || "not yet" == result.GetString("result"))
				{
					JsonDic charge_result = result.GetDic("charge_result");
					int cur_energy = charge_result.GetInt("energy");
					
					if(cur_energy >= FieldControl.instance.GetRefMap().play_energy)
					{
						txt_replay_energy.SetColor(Color.white);
						txt_replay2_energy.SetColor(Color.white);
					}
					else
					{
						UI_Popup.Spawn_NotEnoughEnergy();
						btn_town.btn_enable = true;
						btn_map.btn_enable = true;
						btn_replay.btn_enable = true;
						yield break;
					}
				}
			}
			
			PlayerCharacter pc_Data = FieldControl.instance.GetMainPC().char_data;
			if(pc_Data.GetInventory().GetDisplayList().Length > pc_Data.InventorySize)
			{
				UI_Popup.Spawn_CommonAlert(MultiLangTable.GetString("SERR_START_BATTLE_NOT_ENOUGH_INVENTORY"));
			}
			else
			{
				// Waits for the battle to end with a replay. The buttons are re-enabled
				// afterwards, and also after an inventory alert.
				yield return FieldControl.instance.End_EndBattle(FieldControl.EndBattleType.Replay);
			}
			
			btn_town.btn_enable = true;
			btn_map.btn_enable = true;
			btn_replay.btn_enable = true;
		}
				
		/// <summary>
		/// Called by animation events in the result clips to start each portrait's gauge fill.
		/// </summary>
		public void OnEvent_Gauge_PC()
		{
			exp_pc.Start_Gauge();
		}
		
		public void OnEvent_Gauge_Guardian_01()
		{
			exp_guardians[0].Start_Gauge();
		}
		
		public void OnEvent_Gauge_Guardian_02()
		{
			exp_guardians[1].Start_Gauge();
		}
		
		public void OnEvent_Gauge_Guardian_03()
		{
			exp_guardians[2].Start_Gauge();
		}
		
		/// <summary>
		/// One event serves two clips, and the current step decides the effect: the title effect
		/// during Title_n_Exp, or the raid effect and its sound during Control. Any other step
		/// ignores it.
		/// </summary>
		public void OnEvent_TitleEffect()
		{
			if(step == Step.Title_n_Exp)
			{
				effect_title.gameObject.SetActive(true);
			}
			else if(step == Step.Control)
			{
				effect_raid.gameObject.SetActive(true);
				SoundEffectModule.Play(a_raid_appear, 0);
			}
		}
		
		/// <summary>
		/// Called by the level-up stat clip to show the hero's effect.
		/// </summary>
		public void Play_PCGarriNexEffect()
		{
			effect_garrinex.gameObject.SetActive(true);
		}
	}
}
