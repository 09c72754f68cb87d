/*
 * Runs the raid battle popup. Show raises the input layer and places the monster info block
 * according to the "renewal_guardian_ui" patch flag, then picks one of two views. If the raid is
 * not cleared and its finish time has passed, it shows the failed-reward view; otherwise it shows
 * the ready-to-fight view. Show saves the background swipe position and Hide restores it, and Hide
 * also restores input layers before fading out. The buttons lead back to town, into the raid
 * (through deck select or by loading friend data first), or to claiming the failed-raid reward.
 */
using UnityEngine;
using System.Collections;

using TelteLor;
using TelteLor.UI;
using TelteLor.MiniJSON;

using GarriNex.SandBox;
using GarriNex.Field;

namespace GarriNex.MainUI
{
	public class UI_RaidBattle : PopupPanel
	{
		/// <summary>
		/// Set by InitSingleton; UI_Raid_MonsterInfo reaches this panel through it to hide it and
		/// to set back_image.
		/// </summary>
		public static UI_RaidBattle instance;

		public Transform monster_desc_root;
		/// <summary>
		/// Show uses index 1 when the patch flag is applied and index 0 otherwise, so the array
		/// needs at least two entries.
		/// </summary>
		public Vector3[] monster_info_root_poses;

		public MeshSprite back_image;

		public ButtonControl btn_town;
		public ButtonControl btn_battle;
		public ButtonControl btn_reward;

		public UI_Raid_MonsterInfo monster_info;

		public Transform result_fail;
		public MeshSprite result_fail_reward_icon;
		public MeshSprite result_fail_reward_base;
		public TextLabel txt_energy;

		public Transform battle_info;
		public Transform result_fail_item_info;


		/// <summary>
		/// Applied to the friend/guardian selector's local position in the ready view, only when
		/// the patch flag is off.
		/// </summary>
		public Vector3 select_friend_pos = new Vector3();

		int cur_tab;

		/// <summary>
		/// Captured in Show before MoveToSquare changes it, and given back to ForceSwipe in Hide.
		/// </summary>
		SectionPos last_swipe_pos;
		/// <summary>
		/// Input layer before Show's LayerUp; Hide restores it only when MainControl exists.
		/// </summary>
		int pre_input_layer;
		bool field_to_town = false;

		/// <summary>
		/// Registers the button handlers by method name on this game object, starts the panel
		/// hidden and initialises the monster info child. It must run before Show, because Show and
		/// other panels rely on instance.
		/// </summary>
		void InitSingleton()
		{
			instance = this;
			gameObject.SetActive(false);

			btn_town.SetCallback(gameObject, "OnBtnTown");
			btn_battle.SetCallback(gameObject, "OnBtnRaidBattle");
			btn_reward.SetCallback(gameObject, "OnBtnReward");

			monster_info.Init();
		}

		public void Show()
		{
			pre_input_layer = InputModule.layer;
			InputModule.LayerUp();
			field_to_town = false;
			if(VersionConfig.IsPatchApplied("renewal_guardian_ui"))
			{
				monster_desc_root.transform.localPosition = monster_info_root_poses[1];
			}
			else
			{
				monster_desc_root.transform.localPosition = monster_info_root_poses[0];
			}
			gameObject.SetActive(true);
			
			ShowMonsterInfo();

			FadeIn();

			UserRaidBattleInfo raid_info = GarriNexSandBox.instance.GetGameUserInfo().GetRaidBattleInfo();

			// DateTime.CompareTo compares ticks only, so finish_time is effectively measured
			// against the UTC clock; a string that fails to parse throws here.
			System.DateTime end_time = System.DateTime.Parse(raid_info.finish_time);

			// The failed view needs both conditions. A cleared raid past its deadline, or an
			// uncleared one still in time, gets the ready view.
			if((byte)raid_info.cleared == 0 &&  System.DateTime.UtcNow.CompareTo(end_time) > 0)
			{
				SetRaidBattleFailedReward();
				// 그냥 종료.
			}
			else
			{
				SetRaidBattleReady();
			}

			if(BgManager.instance != null)
			{
				BgManager.instance.ShowBackground(false);
				last_swipe_pos = BgManager.instance.GetSwipeSectionPos();
				BgManager.instance.MoveToSquare(true);
			}
		}
		public void Hide()
		{
			UI_Select_Friend_Guardian.instance.Hide();

			if(BgManager.instance != null)
			{
				BgManager.instance.ShowBackground(true);
				BgManager.instance.ForceSwipe(last_swipe_pos);
			}

			if(MainControl.instance != null)
			{
				// In the main scene the layer saved by Show comes back; in the field the layer
				// ends up 0 whether or not the player chose town.
				InputModule.layer = pre_input_layer;
			}
			else if(FieldControl.instance != null)
			{
				UI_Chat.instance.HideChatWnd();
				if(field_to_town == false)
				{
					InputModule.layer = 0;
				}
				else
					InputModule.layer = 0;
			}

			FadeOut();
		}

		/// <summary>
		/// A completed fade-out deactivates the panel; the other case gives this panel's inputs the
		/// current InputModule.layer, which Show raised.
		/// </summary>
		void OnFadeEnd(bool is_fade_out)
		{
			if(is_fade_out)
			{
				gameObject.SetActive(false);
			}
			else
			{
				BaseControl.SetInputLayer(transform, InputModule.layer);
			}
		}

		/// <summary>
		/// In the field, the battle is ended with the Town type before the panel hides; in the main
		/// scene the button only hides.
		/// </summary>
		void OnBtnTown(ButtonControl b)
		{
			if(FieldControl.instance != null)
			{
				FieldControl.instance.End_EndBattle(FieldControl.EndBattleType.Town);
				field_to_town = true;
				
			}
			Hide();
		}	
		
		/// <summary>
		/// With the patch flag on, it opens deck select for the current raid map. Otherwise, if a
		/// friend is chosen, it loads that friend's equipment and then active skills one after the
		/// other, and any result other than "ok" stops without entering. Without a friend it enters
		/// directly, passing a null friend.
		/// </summary>
		IEnumerator OnBtnRaidBattle(ButtonControl b)
		{
			if(VersionConfig.IsPatchApplied("renewal_guardian_ui"))
			{
				GarriNex.MainUI.UI_Stage_Deck_Select.instance.Show(monster_info.GetRaidMapInfo(), FieldBattleMode.Raid);
			}
			else
			{
				if(UI_Select_Friend_Guardian.instance.cur_friend != null)
				{			
					// Raises input to block touches while the requests run; each exit path below
					// lowers it again.
					InputModule.LayerUp();

					JsonDic result = new JsonDic();
					yield return GarriNexSandBox.instance.LoadFriendInfoEquipReq(UI_Select_Friend_Guardian.instance.cur_friend.AccountId, UI_Select_Friend_Guardian.instance.cur_friend.AccountType, UI_Select_Friend_Guardian.instance.cur_friend.PcUid, result);
					if(result.GetString("result") != "ok")
					{
						InputModule.LayerDown();
						yield break;
					}
					// Reuses the same dictionary, so it is emptied before the skill request fills
					// it.
					result.Clear();
					yield return GarriNexSandBox.instance.LoadFriendInfoSkillActiveReq(UI_Select_Friend_Guardian.instance.cur_friend.AccountId, 
					                                                                  UI_Select_Friend_Guardian.instance.cur_friend.AccountType, 
						                                                              UI_Select_Friend_Guardian.instance.cur_friend.PcUid,
					                                                                  result);

					if(result.GetString("result") != "ok")
					{
						InputModule.LayerDown();
						yield break;
					}
					
					InputModule.LayerDown();
				}

				GarriNexSandBox.instance.TryToEnterMap(FieldBattleMode.Raid, monster_info.GetRaidMapInfo(), UI_Select_Friend_Guardian.instance.cur_friend, UI_Select_Friend_Guardian.instance.cur_guardian);
			}
		}

		/// <summary>
		/// Whatever the claim returns, raid info is rechecked and the panel hides.
		/// </summary>
		IEnumerator OnBtnReward()
		{
			JsonDic result = new JsonDic();

			yield return GarriNexSandBox.instance.ClaimRaidRewardOnFail(result);

			if(result.GetString("result") == "ok")
			{

			}

			UI_MoveToRaid.instance.CheckRaidInfo();
			Hide();
		}

		public void ShowMonsterInfo()
		{
			monster_info.Show();
		}

		/// <summary>
		/// Shows the failure block and hides the friend selector, battle info, town and battle
		/// buttons. The reward icon comes from reward_item_ref_id; an unknown ref id hides the item
		/// info and logs a warning.
		/// </summary>
		void SetRaidBattleFailedReward()
		{
			result_fail.gameObject.SetActive(true);
			UI_Select_Friend_Guardian.instance.gameObject.SetActive(false);
			
			// 보상 정보 표시..
			int ref_id = (int)GarriNexSandBox.instance.GetGameUserInfo().GetRaidBattleInfo().reward_item_ref_id;
			RefItems.RefItems_Record record = RefItems.GetRefItem(ref_id);

			if(record != null)
			{
				result_fail_item_info.gameObject.SetActive(true);
	            result_fail_reward_base.SetTexture(GameItem.GetGradeTexture_Board((int)record.grade));
	            result_fail_reward_icon.SetTexture(record.item_icon);
			}
			else
			{
				Debug.LogWarning("Raid Battle Fail.. No Item..");
				result_fail_item_info.gameObject.SetActive(false);
			}

			battle_info.gameObject.SetActive(false);

			
			btn_town.gameObject.SetActive(false);
			btn_battle.gameObject.SetActive(false);

		}

		/// <summary>
		/// Uses the raid's map record, or map 101101 when it is null, for the energy cost text.
		/// Without the patch flag it opens the friend/guardian selector for that map.
		/// </summary>
		void SetRaidBattleReady()
		{
			result_fail.gameObject.SetActive(false);

			RefMap.RefMap_Record record = GarriNexSandBox.instance.GetGameUserInfo().GetRaidBattleInfo().ref_map_data;
			
			if(record == null)
				record = RefMap.GetInstance().GetMap(101101);
			
			txt_energy.SetText(record.play_energy.ToString());
			
			if(VersionConfig.IsPatchApplied("renewal_guardian_ui"))
			{

			}
			else
			{
				UI_Select_Friend_Guardian.instance.Show(record, GarriNex.SandBox.FieldBattleMode.Raid);
				UI_Select_Friend_Guardian.instance.transform.localPosition = select_friend_pos;
			}

			battle_info.gameObject.SetActive(true);
			btn_town.gameObject.SetActive(true);
			btn_battle.gameObject.SetActive(true);
		}
	}
}
