/*
 * Fills the raid monster panel from the user's raid battle info: name, level, HP and shield
 * gauges, a countdown to finish_time and the top reward icons. Setup then starts _LoadMonsterModel
 * on whichever scene control exists. That coroutine builds the monster model, places it under an
 * anchor chosen by scene, monster type and ref id, and reveals it after one second. Update
 * refreshes the countdown every second and hides UI_RaidBattle once the deadline passes. Without
 * raid info, test_monster_id and map 101101 are used. The reward icon toggles a description panel
 * chosen by the map's top item type.
 */
using UnityEngine;
using System.Collections;

using TelteLor;
using TelteLor.UI;
using TelteLor.MiniJSON;
using TelteLor.Scene;

using GarriNex.SandBox;
using GarriNex.Field;

namespace GarriNex.MainUI
{
	public class UI_Raid_MonsterInfo : PopupPanel
	{
		public TextLabel monster_name;
		public TextLabel monster_level;
		public TextLabel remain_time;
		
		public UI_LoadingIndicator ui_loading;
		
		/// <summary>
		/// Anchors without "_field" are used when MainControl exists, and the "_field" set when
		/// FieldControl exists. Type 32 uses the type32 anchors, ids 200178 and 200278 have their
		/// own, and any other monster uses type31.
		/// </summary>
		public Transform model_pos_type31;
		public Transform model_pos_type32;
		
		public Transform model_pos_type31_field;
		public Transform model_pos_type32_field;

		public Transform model_pos_id_200178;
		public Transform model_pos_id_200178_field;

		public Transform model_pos_id_200278;
		public Transform model_pos_id_200278_field;

		public Collider rotate_area;
		
		/// <summary>
		/// Fallback monster ref id used when there is no raid info or no ref_monster3_data.
		/// </summary>
		public int test_monster_id;
		
		/// <summary>
		/// Passed to ModifyRenderQueue as the offset on the Background queue for the model and its
		/// children.
		/// </summary>
		public int monster_render_queue_offset;
		
		public ButtonControl btn_reward_icon;
		public MeshSprite select_slot;
		public UI_ItemGrid_Desc_Equip desc_equip;
		public UI_ItemGrid_Desc_Etc desc_etc;
		public UI_ItemGrid_Desc_Summon_Stone desc_summon_stone;
		
		public MeshSprite top_item_bg;
		public MeshSprite top_item_icon;
		
		public SpriteGauge monster_shield;
		public SpriteGauge monster_hp;
		
		public TextLabel txt_monster_shield;
		public TextLabel txt_monster_hp;
		RefMap.RefMap_Record ref_map_raid = null;
		RefMonster.RefMonster_Record ref_monster;
		FieldMonster monster_model;
		
		TouchData last_touch;
		
		System.DateTime end_time;
		/// <summary>
		/// 0 stops the countdown; any positive value is the Time.time of the next refresh.
		/// </summary>
		float next_update_time;
		
		public void Init()
		{
			gameObject.SetActive(false);
			ui_loading.gameObject.SetActive(false);
		}
		
		public override void Update()
		{
			base.Update();
			
			if(next_update_time > 0.0f)
			{
				if(Time.time > next_update_time)
				{
					// TimeSpan.Hours drops whole days and the fields are not zero-padded, so 1 day
					// 2 h 3 m 4 s shows "2:3:4".
					System.TimeSpan time_diff = end_time - System.DateTime.UtcNow;
					
					remain_time.SetText(string.Format("{0}:{1}:{2}", 
					                                  time_diff.Hours,
					                                  time_diff.Minutes,
					                                  time_diff.Seconds));
					
					next_update_time = Time.time + 1.0f;
					
					// After the text update, a past deadline stops the countdown and hides the
					// whole raid panel, not only this one.
					if(time_diff.TotalSeconds < 0)
					{						
						next_update_time = 0.0f;
						UI_RaidBattle.instance.Hide();
					}
				}
			}
		}

		public void Show()
		{
			// Re-registered on every Show, before Setup fills the data the handler reads.
			btn_reward_icon.SetCallback(gameObject, "OnBtnRewardInfo");

			gameObject.SetActive(true);
			
			Setup();
			
			FadeIn();
		}
		
		public void Hide()
		{
			FadeOut();
		}
		
		void OnFadeEnd(bool is_fade_out)
		{
			if(is_fade_out)
			{
				gameObject.SetActive(false);
			}
		}
		
		UserRaidBattleInfo user_raid_info;
		
		void Setup()
		{
			user_raid_info = GarriNexSandBox.instance.GetGameUserInfo().GetRaidBattleInfo();
			if(user_raid_info != null)
			{
				
				// Parsed like UI_RaidBattle.Show; later UtcNow comparisons measure ticks only.
				end_time = System.DateTime.Parse(user_raid_info.finish_time);
				System.TimeSpan time_diff = end_time - System.DateTime.UtcNow;
				
				remain_time.SetText(string.Format("{0}:{1}:{2}", 
				                                  time_diff.Hours,
				                                  time_diff.Minutes,
				                                  time_diff.Seconds));
				
				next_update_time = Time.time + 1.0f;

				if(user_raid_info.ref_monster3_data != null)
				{
					ref_monster = user_raid_info.ref_monster3_data;
				}
				else
				{
					Debug.LogError("Load Raid Monster Model Fail! ");
					ref_monster = RefMonster.GetMonster(test_monster_id);
					monster_level.SetText(string.Format("Lv.{0}", 0));

				}

				ref_map_raid = RefMap.GetInstance().GetMap((int)user_raid_info.map_ref_id);

				// Uses the same GetMonsterInfo(1,3) call as _LoadMonsterModel, so the gauges and
				// the model describe the same entry.
				BattleMonsterInfo bmi = user_raid_info.GetFieldBattleContext().GetMonsterInfo(1,3);
				Debug.LogWarning("bmi level : " + bmi.Level);

				// The shield gauge and text are shown only when GetMaxShield returns a value
				// above 0.
				if(bmi.GetMaxShield() > 0 )
				{
					monster_shield.gameObject.SetActive(true);
					monster_shield.SetGauge(bmi.GetShieldRatio());
					
					txt_monster_shield.gameObject.SetActive(true);
					// "N0" adds group separators and no decimals, e.g. 1234567 becomes "1,234,567"
					// under en-US culture.
					txt_monster_shield.SetText(bmi.Shield.ToString("N0"));
				}
				else
				{
					monster_shield.gameObject.SetActive(false);
					txt_monster_shield.gameObject.SetActive(false);
				}
				
				monster_hp.SetGauge(bmi.GetHpRatio());
				txt_monster_hp.SetText(bmi.Hp.ToString("N0"));

				monster_level.SetText(string.Format("Lv.{0}", user_raid_info.monster_level));

				// In the failed state (not cleared, deadline past), the top reward icons and the
				// selected raid context are left untouched; otherwise both are set.
				if(((byte)user_raid_info.cleared == 0) && (System.DateTime.UtcNow.CompareTo(end_time) > 0))
				{

				}
				else
				{
					top_item_bg.SetTexture(GameItem.GetGradeTexture_Board(ref_map_raid.top_item_grade));
					top_item_icon.SetTexture(ref_map_raid._GetItemTypeTexture(ref_map_raid.top_item_type));
				
					GarriNexSandBox.instance.GetGameUserInfo().SetSelectRaidBattleContext(user_raid_info.GetFieldBattleContext());
				}

			}
			else
			{
				Debug.LogError("Not Selected Raid Map !!");
				ref_map_raid = RefMap.GetInstance().GetMap(101101);
				ref_monster = RefMonster.GetMonster(test_monster_id);
				monster_level.SetText(string.Format("Lv.{0}", 0));

				top_item_bg.SetTexture(GameItem.GetGradeTexture_Board(1));
				top_item_icon.SetTexture(ref_map_raid._GetItemTypeTexture((1)));


			}
			
			// The coroutine runs on the scene control's object, so its lifetime follows that
			// object rather than this panel; if neither control exists, no model is loaded.
			if(MainControl.instance != null)
				MainControl.instance.StartCoroutine(_LoadMonsterModel());
			else if(FieldControl.instance != null)
				FieldControl.instance.StartCoroutine(_LoadMonsterModel());
			
			select_slot.gameObject.SetActive(false);

			monster_name.SetText(RefGameText.GetName((int)ref_monster.ref_id));
			// Writes into the parent raid panel, using this map's floor image as its background.
			UI_RaidBattle.instance.back_image.SetTexture(ref_map_raid.res_image_floor);
		}
		
		/// <summary>
		/// Destroys any earlier model first, so repeated Show calls keep one model. Without raid
		/// info, a battle monster is built from a small dictionary holding test_monster_id and slot
		/// 1. A null load result ends the coroutine early.
		/// </summary>
		IEnumerator _LoadMonsterModel()
		{
			ui_loading.gameObject.SetActive(true);
			
			if(monster_model != null)
			{
				GameObject.Destroy(monster_model.gameObject);
				monster_model = null;
			}
			
			BattleMonsterInfo bm = null;

			if(user_raid_info != null)
				bm = user_raid_info.GetFieldBattleContext().GetMonsterInfo(1, 3);
			else
			{
				JsonDic dic = new JsonDic();
				dic.Add("monster_ref_id", (double)test_monster_id);
				dic.Add("slot_id", 1.0);

				bm = new BattleMonsterInfo();
				bm.Parse(dic, 1);
			}

			AssetLoadResult ar = new AssetLoadResult();
			yield return FieldMonster.CreateMonster(bm, false, ar);
			
			
			
			if(ar.obj_result == null)
			{
				
				yield break;
			}
			
			GameObject new_o = (GameObject)ar.obj_result;
			monster_model = new_o.GetComponent<FieldMonster>();
			// Kept inactive while it is placed and its render queue is set, then revealed after
			// the one-second wait.
			monster_model.gameObject.SetActive(false);
			
			
			if(MainControl.instance != null)
			{
				if((int)ref_monster.type == 32)
					monster_model.transform.parent = model_pos_type32;
				else
				{	
					switch((int)ref_monster.ref_id)
					{
						// 200078 gets the same anchor as the default case.
						case 200078:
							monster_model.transform.parent = model_pos_type31;
						break;
						case 200178:
							monster_model.transform.parent = model_pos_id_200178;
						break;
						case 200278:
							monster_model.transform.parent = model_pos_id_200278;
						break;
						
						default:
							monster_model.transform.parent = model_pos_type31;
						break;
					}
				}
	
				
				
				
			}
			else if(FieldControl.instance != null)
			{
				if((int)ref_monster.type == 32)
					monster_model.transform.parent = model_pos_type32_field;
				else
				{	
					switch((int)ref_monster.ref_id)
					{
						case 200078:
							monster_model.transform.parent = model_pos_type31_field;
						break;
						case 200178:
							monster_model.transform.parent = model_pos_id_200178_field;
						break;
						case 200278:
							monster_model.transform.parent = model_pos_id_200278_field;
						break;
						
						default:
							monster_model.transform.parent = model_pos_type31_field;
						break;
					}
				}
				
				
				
			}
			
			monster_model.transform.localPosition = Vector3.zero;
			monster_model.transform.localScale = Vector3.one;
			// Yaw of 30 degrees around the vertical axis at the anchor's origin.
			monster_model.transform.localRotation = Quaternion.Euler(0, 30, 0);
			
			ModifyRenderQueue script = monster_model.gameObject.AddComponent<ModifyRenderQueue>();
			
			// All fields are set before Reset is called.
			script.children = true;
			script.queue_base = ModifyRenderQueue.QueueTag.Background;
			script.queue_offset = monster_render_queue_offset;
			script.Reset();
			
			yield return new WaitForSeconds(1.0f);
			
			monster_model.gameObject.SetActive(true);
			ui_loading.gameObject.SetActive(false);
			
		}

		public RefMap.RefMap_Record GetRaidMapInfo()
		{
			return ref_map_raid;
		}
		
		/// <summary>
		/// Flipped on each press of the reward icon: the first press opens a description, the next
		/// closes everything.
		/// </summary>
		bool selected_slot = false;
		void OnBtnRewardInfo(ButtonControl b)
		{
			selected_slot = !selected_slot;
			
			if(selected_slot == true)
			{
				if(ref_map_raid != null)
				{
					// Types 1 to 9 show the equipment description. Types 18, 20, 21, 26 and 27
					// build an item from grades 1 to 4 (item ids 920, 911, 912, 913). Type 10
					// builds an item from season_id. Types 11 to 15 show the etc description. Any
					// other type only shows the slot highlight.
					switch(ref_map_raid.top_item_type)
					{
					case 1: case 2: case 3: case 4: case 5: case 6: case 7: case 8: case 9: 
						desc_etc.gameObject.SetActive(false);
						desc_summon_stone.gameObject.SetActive(false);
						desc_equip.gameObject.SetActive(true);
						
						break;
					case 18: case 20: case 21: case 26: case 27:
						GameItem gi = new GameItem();
						switch(ref_map_raid.top_item_grade)
						{
							case 1:
								gi.Parse(920, 1);
							break;
							case 2:
								gi.Parse(911, 1);
							break;
							case 3:
								gi.Parse(912, 1);
							break;
							case 4:
								gi.Parse(913, 1);
							break;
						}
						
						desc_etc.gameObject.gameObject.SetActive(false);
						desc_equip.gameObject.SetActive(false);
						desc_summon_stone.Setup(gi);
						
						desc_summon_stone.gameObject.SetActive(true);
						break;				
					case 10:
						GameItem season_item = new GameItem();
						
						switch(ref_map_raid.season_id)
						{
						case 100100: 	season_item.Parse(141, 1);
							break;
						case 100200: 	season_item.Parse(142, 1);
							break;
						case 100300: 	season_item.Parse(143, 1);
							break;
						}
						
						desc_etc.gameObject.gameObject.SetActive(true);
						desc_etc.Setup(season_item);
						break;
					case 11: case 12: case 13: case 14: case 15:
						desc_etc.gameObject.gameObject.SetActive(true);
						desc_summon_stone.gameObject.SetActive(false);
						desc_equip.gameObject.SetActive(false);
						break;
						
					}
				}
				
				
				
				select_slot.gameObject.SetActive(true);
			}
			else
			{
				// Closing hides the highlight and all three description panels, whichever one was
				// open.
				select_slot.gameObject.SetActive(false);
				desc_etc.gameObject.gameObject.SetActive(false);
				desc_summon_stone.gameObject.SetActive(false);
				desc_equip.gameObject.SetActive(false);
			}
		}
	}
}
