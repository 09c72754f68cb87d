/*
 * Drives the PvP lobby panel: it shows the player's PvP record, reward count and first-attack
 * state, and lets the player edit a five-slot deck and start a match. The panel is a lazily built
 * singleton whose Show, fade-in and SetTab calls choose which sub-panel (ranking, revenge, skill
 * board or guardian board) is visible. Deck slots 0–1 hold skills and slots 2–4 hold guardians.
 * ProcessInput turns taps on those slots into a selected slot, and the OnSelected*Slot callbacks
 * then fill that slot. State shared across these steps lives in cur_skill_slot,
 * selected_skill_slot and selected_tab_index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using TelteLor;
using TelteLor.UI;
using TelteLor.MiniJSON;
using GarriNex.SandBox;
using GarriNex.SNS;
using GarriNex.Effect;
using GarriNex.Popup;

namespace GarriNex.MainUI
{
	public class UI_PvP : PopupPanel
	{
		
		
		/// <summary>
		/// Stays null until the first read of instance, so IsVisible reports false without forcing
		/// the prefab to load.
		/// </summary>
		static UI_PvP _instance = null;
		public static UI_PvP instance
		{
			get
			{
				if(_instance == null)
				{
					// Loads the panel prefab from Resources and clones it. It is activated before
					// InitSingleton is sent because Unity does not deliver SendMessage to inactive
					// objects; InitSingleton then hides it again.
					GameObject go = (GameObject)GameObject.Instantiate(Resources.Load("ui/UI_PvP", typeof(GameObject)));
					_instance = go.GetComponent<UI_PvP>();
					if(_instance != null)
					{
						MainUI_AttachData.AttachToCamera(_instance);
						go.SetActive(true);
						_instance.SendMessage("InitSingleton");
					}
				}
				return _instance;
			}
		}
		
		public static bool IsVisible()
		{
			if(_instance == null)
				return false;
			return _instance.gameObject.activeSelf;
		}

		public MeshSprite back_image = null;
		
		public ButtonControl btn_close;
		public ButtonControl btn_reward_info;
		public ButtonControl btn_reward;
		public ButtonControl btn_back;
		public ButtonControl btn_start_battle;
		public ButtonControl btn_first_attack;
		
		public UI_PvP_Ranking root_ranking = null;
		public Transform tr_first_attack = null;
		
		public UI_PvP_Revenge root_revenge = null;

		public UI_Skill_Board skill_board = null;
		public UI_Guardian_Board guardian_board = null;
		public UI_Equip_GuardianDesc equip_guardian_desc = null;
		public UI_Equip_SkillDesc equip_skill_desc = null;
		
		public TextLabel txt_score = null;
		public TextLabel txt_top_rate = null;
		public TextLabel txt_win = null;
		public TextLabel txt_rank = null;
		public TextLabel txt_my_name = null;

		public TextLabel txt_cost;

		public PictureControl icon_my_picture = null;
		public MeshSprite icon_my_char = null;

		public FrameBoard frame_first_attack;

		public Transform set_info;
		public UI_Challenge_DeckInfo deck_info;
		
		public TextLabel reward_count;
		public TextLabel txt_energy;		
		public TextLabel txt_first_attack_cost;
		public TextLabel txt_straight_victories;


		public Transform root_deck = null;
		public Transform root_tab = null;
		public Transform root_tabV2 = null;
		public UI_Stage_Tab[] tabs = null;
		
		/// <summary>
		/// Expected layout is five slots: indexes 0–1 are skill slots and 2–4 are guardian slots,
		/// as the loops throughout this class assume.
		/// </summary>
		public UI_Select_Skill_Item[] pvp_deck_slots = null;
		/// <summary>
		/// Slot under the finger at touch-down; a tap only counts when the touch-up lands on this
		/// same slot's collider.
		/// </summary>
		private UI_Select_Skill_Item down_skill_slot = null;
		private UI_Select_Skill_Item cur_skill_slot = null;
		/// <summary>
		/// Starts at -1 so that the first SetTab call never matches it and always applies.
		/// </summary>
		private int selected_tab_index = -1;
		/// <summary>
		/// Index into pvp_deck_slots of the slot that the next skill or guardian pick fills; -1
		/// means none is chosen and the pick callbacks do nothing.
		/// </summary>
		private int selected_skill_slot = -1;

		/// <summary>
		/// Runs once through SendMessage from the instance getter. Buttons are bound by method
		/// name, so renaming OnBtnBack, OnBtnStartBattle, OnBtnFirstAttack, OnBtnRewardInfo,
		/// OnBtnReward or OnTab breaks their binding with no compile error.
		/// </summary>
		private void InitSingleton()
		{
			gameObject.SetActive(false);
			guardian_board.gameObject.SetActive(false);
			skill_board.gameObject.SetActive(false);
			root_ranking.gameObject.SetActive(false);
			root_revenge.gameObject.SetActive(false);
			
			btn_back.SetCallback(gameObject, "OnBtnBack");
			btn_start_battle.SetCallback( gameObject, "OnBtnStartBattle");
			btn_first_attack.SetCallback(gameObject, "OnBtnFirstAttack");
			btn_reward_info.SetCallback(gameObject, "OnBtnRewardInfo");
			btn_reward.SetCallback(gameObject, "OnBtnReward");

			foreach(UI_Stage_Tab tab in tabs)
				tab.SetCallback(gameObject, "OnTab");

			deck_info.Init();
		}

		/// <summary>
		/// Clears every deck slot back to its empty look.
		/// </summary>
		public void InitSkillDeckSlot()
		{
			foreach(UI_Select_Skill_Item pvp_deck_slot in pvp_deck_slots)
				pvp_deck_slot.Init();
		}

		/// <summary>
		/// Clears only the first slot whose skill ID or guardian UID equals id, then stops. The
		/// same number could match a skill in one slot and a guardian in another, and the first
		/// match in slot order wins.
		/// </summary>
		public void InitSkillDeckSlot(long id)
		{
			foreach(UI_Select_Skill_Item pvp_deck_slot in pvp_deck_slots)
			{
				if (pvp_deck_slot.GetSkillActive() != null && pvp_deck_slot.GetSkillActive().GetSkillID() == id)
				{
					pvp_deck_slot.Init();
					break;
				}
				if (pvp_deck_slot.GetGuardian() != null && pvp_deck_slot.GetGuardian().GuardianUid == id)
				{
					pvp_deck_slot.Init();
					break;
				}
			}
		}

		/// <summary>
		/// Rebuilds the slot contents from the character's saved deck. All slots are cleared first,
		/// so a saved position of 0 leaves its slot empty. If there is no character data, the slots
		/// keep whatever they showed before.
		/// </summary>
		private void SetRegistedPvpSkill()
		{
			PlayerCharacter pc_data = MainControl.instance.GetCharModel().char_data;
			if (pc_data == null)
				return;

			InitSkillDeckSlot();

			List<long> registed_pvp_skills = pc_data.GetSkillSelected().GetDeck();
			if (registed_pvp_skills != null)
			{
				PcSkillActive active_skills = pc_data.GetSkillActive();
				byte i = 0;
				foreach (int skill_uid in registed_pvp_skills)
				{
					if (skill_uid != 0)
					{
						// Deck positions above 3 are guardian UIDs, placed two slots lower; for
						// example, position 4 goes to slot 2. Positions 1 and 2 are skill IDs,
						// placed one slot lower; positions 0 and 3 have no slot here.
						if (i > 3)
						{
							Guardian g = GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot().FindByUid(skill_uid);
							pvp_deck_slots[i - 2].Setup(g);
						}
						else if (i >= 1 && i <= 2)
						{
							pvp_deck_slots[i - 1].Setup(active_skills.FindSkill(skill_uid));
						}
					}
					i++;
				}
			}
		}

		public override void Update()
		{
			base.Update();

			ProcessInput();
		}

		/// <summary>
		/// Coroutine started by Show. If the PvP info request does not come back "ok", it stops
		/// without touching any label, so values from the previous opening stay on screen.
		/// </summary>
		IEnumerator SetMyPvpInfo()
		{
			JsonDic result = new JsonDic();
			yield return GarriNexSandBox.instance.LoadUserPvpInfoReq(result);
			if (result.GetString("result") != "ok")
				yield break;

			long my_score = (int)GarriNexSandBox.instance.GetGameUserInfo().GetUserPvpInfo().score;
			int my_rank = (int)GarriNexSandBox.instance.GetGameUserInfo().GetUserPvpInfo().rank;
			double my_top_rate = (double)GarriNexSandBox.instance.GetGameUserInfo().GetUserPvpInfo().top_rate;
			int my_win = (int)GarriNexSandBox.instance.GetGameUserInfo().GetUserPvpInfo().win;
			int my_lose = (int)GarriNexSandBox.instance.GetGameUserInfo().GetUserPvpInfo().lose;
			int my_straight_win = (int)GarriNexSandBox.instance.GetGameUserInfo().GetUserPvpInfo().straight_victories;
			
			// A score of 0 is treated as not yet ranked, so the rank, top rate and win/lose record
			// show dashes.
			if (my_score == 0)
			{
				txt_rank.SetText("-");
				txt_top_rate.SetText(MultiLangTable.GetString("CHALLENGE_REWARD_REWARD_TOPRATE_1", " - "));
				txt_rank.transform.localScale = root_ranking.rank_size[0];
				txt_win.SetText(MultiLangTable.GetString("PVP_WIN_LOSE", "-", "-"));
			}
			else
			{
				txt_rank.SetText(my_rank.ToString("N0"));
				txt_top_rate.SetText(MultiLangTable.GetString("CHALLENGE_REWARD_REWARD_TOPRATE_1", my_top_rate.ToString("F2")));
				txt_win.SetText(MultiLangTable.GetString("PVP_WIN_LOSE", my_win.ToString("N0"), my_lose.ToString("N0")));

				// Shrinks the rank label for long numbers. For example, rank 1500 is above 999 but
				// not above 99999, so it uses rank_size[1]. Ranks of 100000 and up use
				// rank_size[2].
				if (my_rank > 99999)
					txt_rank.transform.localScale = root_ranking.rank_size[2];
				else if (my_rank > 999)
					txt_rank.transform.localScale = root_ranking.rank_size[1];
				else
					txt_rank.transform.localScale = root_ranking.rank_size[0];
			}
			
			txt_score.SetText(my_score.ToString("N0"));

			if (my_straight_win == 0)
			{
				txt_straight_victories.gameObject.SetActive(false);
			}
			else
			{
				txt_straight_victories.gameObject.SetActive(true);
				txt_straight_victories.SetText(MultiLangTable.GetString("PVP_SUCCESSIVE_SCORE", my_straight_win.ToString()));
			}

			// Without a valid SNS login, the character's own name is shown and its class picks the
			// portrait. Class 1 maps to tex_char[0], so Class must be at least 1.
			if (!SNSLocalUser.IsValid())
			{
				txt_my_name.SetTextBlocks(TextLabel.MakeTextBlocks(MainControl.instance.GetCharModel().char_data.Name));
				txt_my_name.MakeLetters();
				txt_my_name.SetTextEllipsis();
				icon_my_char.SetTexture(root_ranking.tex_char[MainControl.instance.GetCharModel().char_data.Class - 1]);
			}
			else
			{
				txt_my_name.SetTextBlocks(TextLabel.MakeTextBlocks(SNSLocalUser.GetNickname()));
				txt_my_name.MakeLetters();
				txt_my_name.SetTextEllipsis();
				icon_my_picture.Setup(SNSLocalUser.GetProfileImageUrl(), SNSLocalUser.GetProfileImageFilePath());
			}

			// These run only after the request succeeds, so they read the freshly loaded PvP info.
			CheckPvPReward();
			RefreshFirstAttackState();
		}

		/// <summary>
		/// Shows the total guardian cost against the level cap. The cap is looked up by
		/// "Class:Level", so class 2 at level 15 reads key "2:15". For example, guardians of cost 3
		/// and 4 in slots 2–4 under a cap of 10 display "7/10".
		/// </summary>
		public void RefreshCost()
		{
			PlayerCharacter pc_data = MainControl.instance.GetCharModel().char_data;
			
			string table_key = pc_data.Class.ToString() + ":" + pc_data.Level.ToString();
			RefPcLevel.RefPcLevel_Record record = RefPcLevel.GetInstance()._table_data[table_key];

			int current_cost = 0;
			// Starts at 2 so the two skill slots are not counted.
			for (int i = 2; i < pvp_deck_slots.Length; i++)
			{
				var guardian = pvp_deck_slots[i].GetGuardian();
				if (guardian != null)
				{
					current_cost += guardian.GetCost();
				}
			}
			txt_cost.SetText(string.Format("{0}/{1}", current_cost, record.guardian_cost));
		}

		/// <summary>
		/// Opens the panel. SetRegistedPvpSkill must run before RefreshCost so the cost is added up
		/// from the saved deck. The panel is activated before StartCoroutine, which Unity refuses
		/// on inactive objects. The starting tab is chosen later in OnFadeEnd, once fade-in
		/// completes.
		/// </summary>
		public void Show()
		{
			BgManager.HideMainHud();

			// With the "renewal_guardian_ui" patch, the old deck area and old tab row are hidden;
			// the second tab row is shown either way.
			if (VersionConfig.IsPatchApplied("renewal_guardian_ui"))
			{
				root_deck.gameObject.SetActive(false);
				root_tab.gameObject.SetActive(false);
				root_tabV2.gameObject.SetActive(true);
			}
			else
			{
				root_deck.gameObject.SetActive(true);
				root_tab.gameObject.SetActive(true);
				root_tabV2.gameObject.SetActive(true);
			}
			
			//Chat UI Setting
			UI_Chat.instance.SetScenePos();
			UI_Chat.instance.ShowLineGroup(true);

			SetRegistedPvpSkill();
			
			txt_energy.SetText(RefConfig.GetInstance().GetInt("pvp_rp_to_match").ToString());
			txt_first_attack_cost.SetText(RefConfig.GetInstance().GetInt("pvp_gold_to_change_attack_first").ToString());

            ShowSetInfo();

			equip_guardian_desc.gameObject.SetActive(false);
			equip_skill_desc.gameObject.SetActive(false);

		    guardian_board.desc.SetDescType(UI_Guardian_Desc.GuardianDescType.PvP);
		    skill_board.desc.SetDescType(UI_Training_Skill_Desc.SkillDescType.PvP);

            gameObject.SetActive(true);
            StartCoroutine(SetMyPvpInfo());
            FadeIn();

			RefreshCost();
					
			// Re-enables start in case the previous battle request left the button disabled.
			btn_start_battle.btn_enable = true;

			// Raises the input layer for this panel; Hide lowers it again, so the two must stay
			// paired.
			InputModule.LayerUp();
			BaseControl.SetInputLayer(transform, InputModule.layer);
		}

		/// <summary>
		/// Builds the rewards earned last week and returns at most two records. The first is one
		/// rank or top-rate reward, and the second is an optional participation reward.
		/// </summary>
		public List<RefPvpReward.RefPvpReward_Record> GetMyRewardList()
		{
			List<RefPvpReward.RefPvpReward_Record> reward_list = new List<RefPvpReward.RefPvpReward_Record>();

			UserPvpInfo my_info = GarriNexSandBox.instance.GetGameUserInfo().GetUserPvpInfo();
			RefPvpReward.RefPvpReward_Record[] ref_reward = RefPvpReward.GetInstance().GetRewardList(RefPvpReward.RankType.Rank);
			// Takes the first rank record whose rank_max reaches the last-week rank. For example,
			// with rank_max values 1, 10, 100 and rank 7, the 10 record is taken. A rank of 0 gets
			// no rank reward.
			for (int i = 0; i < ref_reward.Length; i++)
			{
				if (my_info.last_week_rank > 0 && ref_reward[i].rank_max >= my_info.last_week_rank)
				{
					reward_list.Add(ref_reward[i]);
					break;
				}
			}

			// Falls back to top rate only when no rank reward applied. Unlike the rank pass, this
			// pass has no "greater than zero" check.
			if (reward_list.Count == 0)
			{
				ref_reward = RefPvpReward.GetInstance().GetRewardList(RefPvpReward.RankType.Toprate);
				for (int i = 0; i < ref_reward.Length; i++)
				{
					if (ref_reward[i].rank_max >= my_info.last_week_top_rate)
					{
						reward_list.Add(ref_reward[i]);
						break;
					}
				}
			}

			ref_reward = RefPvpReward.GetInstance().GetRewardList(RefPvpReward.RankType.JoinCount);
			// Scans from the end and takes the last record in list order whose rank_min the join
			// count reaches. A join count of 0 adds nothing.
			for (int i = ref_reward.Length - 1; i >= 0; i--)
			{
				if (my_info.last_week_join_count > 0 && my_info.last_week_join_count >= ref_reward[i].rank_min)
				{
					reward_list.Add(ref_reward[i]);
					break;
				}
			}

			return reward_list;
		}

		/// <summary>
		/// A remain_reward of 1 means rewards are waiting, and the badge then shows how many
		/// records GetMyRewardList returns.
		/// </summary>
		void CheckPvPReward()
		{
			if ((byte)GarriNexSandBox.instance.GetGameUserInfo().GetUserPvpInfo().remain_reward == 1)
			{
				reward_count.gameObject.SetActive(true);

				reward_count.SetText(GetMyRewardList().Count.ToString());
			}
			else
			{
				reward_count.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// If either board still has an item selected, it is cleared before fading out. LayerDown
		/// undoes Show's LayerUp. The object is deactivated later in OnFadeEnd.
		/// </summary>
		public void Hide()
		{
			if (guardian_board.GetSelectedItem() != null)
			{
				guardian_board.OnSameSlotSelClicked();
			}
			if(skill_board.GetSelectedItem() != null)
			{
				skill_board.OnSameSlotSelClicked();
			}
			InputModule.LayerDown();
			FadeOut();
		}

		/// <summary>
		/// Called at the end of a fade. Fade-out deactivates the panel. Fade-in force-loads the
		/// default tab (4 with the patch, 0 without), so the tab content reloads even if that tab
		/// was already selected last time.
		/// </summary>
		void OnFadeEnd(bool is_fade_out)
		{
			if(is_fade_out)
			{
				gameObject.SetActive(false);
			}
			else if (VersionConfig.IsPatchApplied("renewal_guardian_ui"))
			{
				SetTab(4, true, true);
			}
			else
			{
				SetTab(0, true, true);
			}
		}

		void OnTab(UI_Stage_Tab t)
		{
			SetTab(t.tab_index, true, false);
		}

		/// <summary>
		/// Highlights tab index and shows its content. A repeat of the current index is ignored
		/// unless force_load is set. is_pvp_tab set to true also moves focus to an empty deck slot;
		/// ProcessInput passes false so the slot the player tapped stays selected.
		/// </summary>
		void SetTab(int index, bool is_pvp_tab, bool force_load)
		{
			if(selected_tab_index == index && force_load == false)
				return;
			selected_tab_index = index;

			for(int i=0;i<tabs.Length;i++)
			{
				if(i == index)
				{
					tabs[i].SetSelect(true);
					// A raised render-queue offset draws the selected tab above its neighbours.
					tabs[i].frame_board.render_queue_offset = 2;
				}
				else
				{
					tabs[i].SetSelect(false);
					tabs[i].frame_board.render_queue_offset = 0;
				}
			}

            // Tabs 0/4 and 1/5 share content, which lets the old and patched tab rows drive the
            // same sub-panels. Any other index changes only the highlight.
            switch( index )
            {
                case 0:
                case 4:
                    {
                        guardian_board.gameObject.SetActive(false);
                        skill_board.gameObject.SetActive(false);
                        root_revenge.gameObject.SetActive(false);
                        root_ranking.gameObject.SetActive(true);
                        root_ranking.Setup();
                        break;
                    }
                case 1:
                case 5:
                    {
                        guardian_board.gameObject.SetActive(false);
                        skill_board.gameObject.SetActive(false);
                        root_ranking.gameObject.SetActive(false);
                        root_revenge.gameObject.SetActive(true);
                        root_revenge.Setup();
                        break;
                    }
                case 2:
                    {
                        root_ranking.gameObject.SetActive(false);
                        root_revenge.gameObject.SetActive(false);
                        guardian_board.gameObject.SetActive(false);
                        skill_board.gameObject.SetActive(true);
                        skill_board.OnShow();
                        skill_board.RefreshLocalRegisteredState();
                        if (is_pvp_tab)
                            SetSkillEmptySlot(true);
                        break;
                    }
                case 3:
                    {
                        root_ranking.gameObject.SetActive(false);
                        root_revenge.gameObject.SetActive(false);
                        skill_board.gameObject.SetActive(false);
                        guardian_board.gameObject.SetActive(true);
                        guardian_board.OnShow();
                        guardian_board.RefreshLocalRegisteredState();
                        if (is_pvp_tab)
                            SetGuardianEmptySlot(true);
                        break;
                    }
            }
		}


		void OnBtnTab(UI_Stage_Tab t)
		{
			SetTab(t.tab_index, true, false);
		}

		void OnBtnRewardInfo( ButtonControl b )
		{
			UI_Challenge_Reward_Info.instance.Show(UI_Challenge_Reward_Info.RewardType.PvP);
		}

		void OnBtnReward( ButtonControl b )
		{
			UI_Challenge_Reward.instance.Show(UI_Challenge_Reward.RewardType.PvP);
		}
		
		/// <summary>
		/// Swaps the player's own set info for another account's deck view; ShowSetInfo swaps back.
		/// </summary>
		public void ShowDeckInfo(string account_id, string account_type, int pc_uid)
		{
			set_info.gameObject.SetActive(false);
			deck_info.Show(account_id, account_type, pc_uid, UI_Challenge_DeckInfo.ShowType.PvP);
		}

        public void ShowSetInfo()
        {
            deck_info.root_guardian_info.gameObject.SetActive(false);
            deck_info.Hide();
            set_info.gameObject.SetActive(true);
        }

		/// <summary>
		/// Leaves PvP: hides the panel, then restores the main HUD and ends the PvP background.
		/// </summary>
		public void OnBtnBack()
		{
			Hide();
			BgManager.ShowMainHud();
			BgManager.instance.EndPvp();
		}

		/// <summary>
		/// With the patch, deck selection and the battle start are handed to the deck-select popup.
		/// Otherwise the button is disabled first to block repeat taps. It is re-enabled when the
		/// deck lacks a valid guardian or skill, or when the server refuses. On success it stays
		/// disabled until the next Show.
		/// </summary>
		public IEnumerator OnBtnStartBattle()
		{
			if (VersionConfig.IsPatchApplied("renewal_guardian_ui"))
			{
				UI_Stage_Deck_Select.instance.ShowPvpBattle(FieldBattleMode.PVP, string.Empty, string.Empty);
				yield break;
			}

			btn_start_battle.btn_enable = false;

			PlayerCharacter pc_data = MainControl.instance.GetCharModel().char_data;
			if (pc_data != null)
			{
				if (pc_data.GetSkillSelected().GetValidGuardianCount() == 0 || pc_data.GetSkillSelected().GetValidSkillCount() == 0)
				{
					btn_start_battle.btn_enable = true;
					UI_Popup.Spawn_CommonAlert(MultiLangTable.GetString("POPUP_PVP_NEED_DECK_SETTING"));
					yield break;
				}
			}
	
			JsonDic result = new JsonDic();
			yield return GarriNexSandBox.instance.TryToStartPvPBattle(string.Empty, string.Empty, result);
			if (result.GetString("result") != "ok")
			{
				btn_start_battle.btn_enable = true;
			}
		}

		/// <summary>
		/// Checks gold against the configured cost before asking the server. LayerUp blocks other
		/// input while the request is in flight, and LayerDown runs whether the request succeeds or
		/// not.
		/// </summary>
		public IEnumerator OnBtnFirstAttack(ButtonControl b)
		{
			if (RefConfig.GetInstance().GetInt("pvp_gold_to_change_attack_first") > GarriNexSandBox.instance.GetGameUserInfo().Gold)
			{
				UI_Popup.Spawn_NotEnoughMoney(MultiLangTable.GetString("POPUP_GOLD_SHORT_SHOP_DESCRIPTION"), UI_CashShop.Category_Type.Gold, 0);
				yield break;
			}

			InputModule.LayerUp();
			JsonDic result = new JsonDic();
			yield return GarriNexSandBox.instance.ChangeFirstAttackReq(result);
			if (result.GetString("result") == "ok")
			{
				RefreshFirstAttackState();
			}
			InputModule.LayerDown();
		}

		/// <summary>
		/// A first_attack value of 1 means first attack is already owned, so the buy button is
		/// hidden and the owned marker is shown.
		/// </summary>
		public void RefreshFirstAttackState()
		{
			if ((byte)GarriNexSandBox.instance.GetGameUserInfo().GetUserPvpInfo().first_attack == 1)
			{
				btn_first_attack.gameObject.SetActive(false);
				tr_first_attack.gameObject.SetActive(true);
			}
			else
			{
				btn_first_attack.gameObject.SetActive(true);
				tr_first_attack.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Picking a skill already in the saved deck acts as a toggle and clears whichever skill
		/// slot (0 or 1) holds it. Membership is checked against the saved deck, not the slots on
		/// screen. Any other skill goes into selected_skill_slot, and the slot is then deselected.
		/// </summary>
		public void OnSelectedSkillSlot(SkillActive skill_active)
		{
			PlayerCharacter pc_data = MainControl.instance.GetCharModel().char_data;
            List<long> registed_pooled_pvp_skills = pc_data.GetSkillSelected().GetDeck();

			if (registed_pooled_pvp_skills.Contains(skill_active.GetSkillID()))
			{
				for (int i = 0; i < 2; i++)
				{
					SkillActive slot_skill_active = pvp_deck_slots[i].GetSkillActive();
					if (slot_skill_active != null && slot_skill_active.GetSkillID() == skill_active.GetSkillID())
					{
						pvp_deck_slots[i].Init();
						return;
					}
				}
			}
			else
			{
				if (selected_skill_slot != -1)
				{
					pvp_deck_slots[selected_skill_slot].Setup(skill_active);
					pvp_deck_slots[selected_skill_slot].img_select.gameObject.SetActive(true);
					pvp_deck_slots[selected_skill_slot].OnDeselected();
				}
			}
		}
		
		public void OnSameSlotSelClicked()
		{
		}
		
		/// <summary>
		/// Picking a guardian in the saved deck clears its slot among 2–4 and moves focus to an
		/// empty one. Any other guardian is placed into the selected slot only if the new total
		/// stays within the level cap.
		/// </summary>
		void OnSelectedGuardianSlot(UI_Guardian_Item guardian_slot)
		{			
			PlayerCharacter pc_data = MainControl.instance.GetCharModel().char_data;
			List<long> registed_pooled_pvp_skills = pc_data.GetSkillSelected().GetDeck();

			if (registed_pooled_pvp_skills.Contains(guardian_slot.GetGuardian().GuardianUid))
			{
				for (int i = 2; i < 5; i++)
				{
					Guardian slot_guardian = pvp_deck_slots[i].GetGuardian();
					if (slot_guardian != null && slot_guardian.GuardianUid == guardian_slot.GetGuardian().GuardianUid)
					{
						pvp_deck_slots[i].Init();
						SetGuardianEmptySlot(false);
						return;
					}
				}
			}
			else
			{
				if (selected_skill_slot != -1)
				{
					string table_key = pc_data.Class.ToString() + ":" + pc_data.Level.ToString();
					RefPcLevel.RefPcLevel_Record record = RefPcLevel.GetInstance()._table_data[table_key];

					int current_cost = 0;
					// Leaves out the target slot because its guardian will be replaced. For
					// example, with a cap of 10, slot costs 3/4/2 and slot 3 selected, the base is
					// 5; a new guardian costing 6 makes 11, which is refused.
					for (int i = 2; i < 5; i++)
					{
						if (selected_skill_slot == i) // cur slot is expect
							continue;
						var guardian = pvp_deck_slots[i].GetGuardian();
						if (guardian != null)
						{
							current_cost += guardian.GetCost();
						}
					}

					current_cost += guardian_slot.GetGuardian().GetCost();
					if (current_cost > record.guardian_cost)
					{
						UI_Popup.Spawn_ExceedGuardianCost();
						return;
					}

					pvp_deck_slots[selected_skill_slot].Setup(guardian_slot.GetGuardian());
					pvp_deck_slots[selected_skill_slot].img_select.gameObject.SetActive(true);
					pvp_deck_slots[selected_skill_slot].OnDeselected();
					SetGuardianEmptySlot(false);
					this.equip_guardian_desc.gameObject.SetActive(false);
				}
			}
		}

		
		/// <summary>
		/// Returns the deck slot whose collider is col, or null if none matches.
		/// </summary>
		private UI_Select_Skill_Item FindSkillslot(Collider col)
		{
			foreach (UI_Select_Skill_Item item in pvp_deck_slots)
			{
				if ((item != null) && (item.col == col) )
				{
					return item;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Runs every frame from Update. Taps are ignored while any popup is open or the ranking is
		/// refreshing.
		/// </summary>
		private void ProcessInput()
		{
			if (UI_Popup.instance.gameObject.activeSelf || UI_Popup_Buy.instance.gameObject.activeSelf || UI_OpenChest.instance.gameObject.activeSelf || UI_Popup_StackCount.instance.gameObject.activeSelf || root_ranking.IsUpdating())
				return;

			TouchData touch = InputModule.SingleTouchDown();
			if (touch != null)
			{
				Collider c = InputModule.HitCollider(touch.pos);
				if (c != null)
				{
					down_skill_slot = FindSkillslot(c);
					if (down_skill_slot != null)
						down_skill_slot.OnDown();
				}
			}

			touch = InputModule.SingleTouchUp();
			if (touch != null)
			{
				Collider c = InputModule.HitCollider(touch.pos);
				if ((down_skill_slot != null))
				{
					if ( (c != null) && (down_skill_slot.col == c) )
					{
						// Tapping a different slot selects it and opens the matching board without
						// auto-focus. Slots above 1 are guardians and open tab 3; the rest open
						// tab 2. A filled slot also shows its description.
						if (down_skill_slot != cur_skill_slot)
						{
							equip_guardian_desc.gameObject.SetActive(false);
							equip_skill_desc.gameObject.SetActive(false);
							foreach (UI_Select_Skill_Item item in this.pvp_deck_slots)
							{
								item.OnDeselected();
							}
							down_skill_slot.OnSelected();
							cur_skill_slot = down_skill_slot;

							for (int i = 0; i < this.pvp_deck_slots.Length; i++)
							{
								if (cur_skill_slot == this.pvp_deck_slots[i])
								{
									selected_skill_slot = i;
									if (selected_skill_slot > 1)
									{
										instance.SetTab(3, false, false);
										if (cur_skill_slot.GetGuardian() != null)
										{
											equip_guardian_desc.gameObject.SetActive(true);
											equip_guardian_desc.Setup(cur_skill_slot.GetGuardian());
										}
									}
									else
									{
										instance.SetTab(2, false, false);
										if (cur_skill_slot.GetSkillActive() != null)
										{
											equip_skill_desc.gameObject.SetActive(true);
											equip_skill_desc.Setup(cur_skill_slot.GetSkillActive());
										}
									}
								}
							}
						}
						else if (down_skill_slot != null)
						{
							equip_guardian_desc.gameObject.SetActive(false); 
							equip_skill_desc.gameObject.SetActive(false);
							if ( selected_tab_index == 0 ||
								selected_tab_index == 1){
								cur_skill_slot.OnDeselected();
							}
							cur_skill_slot = null;
						}
					}
					// Runs for every release after a down on a slot, even off-target, so the
					// pressed look is always undone.
					down_skill_slot.OnUp();
					down_skill_slot = null;
				}
			}
		}

		/// <summary>
		/// Returns the skill IDs of filled skill slots in slot order. Empty slots are skipped, so
		/// the list has 0–2 entries and does not keep slot positions.
		/// </summary>
		public List<long> GetSkillLocalSetting()
		{
			List<long> skill_uid_list = new List<long>();
			
			for (int i = 0; i < 2; i++)
			{
				if(pvp_deck_slots[i].GetSkillActive() != null)
				{
					skill_uid_list.Add((long)pvp_deck_slots[i].GetSkillActive().GetSkillID());
				}
			}

			return skill_uid_list;
		}

		/// <summary>
		/// Returns guardian UIDs from slots 2–4, skipping empty slots;
		/// GetGuardianLocalSetting_RefID below does the same with table IDs.
		/// </summary>
		public List<long> GetGuardianLocalSetting()
		{
			List<long> guardian_uid_list = new List<long>();

			for (int i = 2; i < 5; i++)
			{
				if (pvp_deck_slots[i].GetGuardian() != null)
				{
					guardian_uid_list.Add(pvp_deck_slots[i].GetGuardian().GuardianUid);
				}
			}

			return guardian_uid_list;
		}

		public List<int> GetGuardianLocalSetting_RefID()
		{
			List<int> guardian_ref_id_list = new List<int>();

			for (int i = 2; i < 5; i++)
			{
				if (pvp_deck_slots[i].GetGuardian() != null)
				{
					guardian_ref_id_list.Add(pvp_deck_slots[i].GetGuardian().RefId);
				}
			}

			return guardian_ref_id_list;
		}

		/// <summary>
		/// Focuses the first empty guardian slot. If all three are full, it focuses slot 2 when
		/// first is true or no slot is current; otherwise it keeps the current slot.
		/// </summary>
		public void SetGuardianEmptySlot(bool first)
		{
			// All slots are deselected first, which is why a kept current slot has OnSelected
			// called again at the end.
			foreach (UI_Select_Skill_Item item in this.pvp_deck_slots)
			{
				item.OnDeselected();
			}

			for ( int i = 2; i < 5; i++ )
			{
				if (pvp_deck_slots[i].GetGuardian() == null)
				{
					pvp_deck_slots[i].OnSelected();
					cur_skill_slot = pvp_deck_slots[i];
					selected_skill_slot = i;
					Effect_BasicParam.Spawn("ui_select_focus", TelteLor.Scene.AssetType.etc, cur_skill_slot.transform, cur_skill_slot.transform);
					return;
				}
			}

			if (first || cur_skill_slot == null)
			{
				pvp_deck_slots[2].OnSelected();
				cur_skill_slot = pvp_deck_slots[2];
				selected_skill_slot = 2;
			}

			Effect_BasicParam.Spawn("ui_select_focus", TelteLor.Scene.AssetType.etc, cur_skill_slot.transform, cur_skill_slot.transform);
			
			cur_skill_slot.OnSelected();
		}

		/// <summary>
		/// Focuses the first empty skill slot. If both are full, it picks slot 0 when first is
		/// true; otherwise it moves to the other slot, so 0 goes to 1 and 1 goes back to 0. A
		/// selected_skill_slot of -1 goes to 0.
		/// </summary>
		public void SetSkillEmptySlot(bool first)
		{
			foreach (UI_Select_Skill_Item item in this.pvp_deck_slots)
			{
				item.OnDeselected();
			}

			for (int i = 0; i < 2; i++)
			{
				if (pvp_deck_slots[i].GetSkillActive() == null)
				{
					pvp_deck_slots[i].OnSelected();
					cur_skill_slot = pvp_deck_slots[i];
					selected_skill_slot = i;
					Effect_BasicParam.Spawn("ui_select_focus", TelteLor.Scene.AssetType.etc, cur_skill_slot.transform, cur_skill_slot.transform);
					return;
				}
			}

			if (first)
			{
				pvp_deck_slots[0].OnSelected();
				cur_skill_slot = pvp_deck_slots[0];
				selected_skill_slot = 0;				
			}
			else
			{
				if (selected_skill_slot == 1)
					selected_skill_slot = 0;
				else
					selected_skill_slot++;
				cur_skill_slot = pvp_deck_slots[selected_skill_slot];
				cur_skill_slot.OnSelected();
			}

			Effect_BasicParam.Spawn("ui_select_focus", TelteLor.Scene.AssetType.etc, cur_skill_slot.transform, cur_skill_slot.transform);
		}
	}
}
