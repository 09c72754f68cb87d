/**
 * @file UI_SkillBox.cs
 * @brief 스킬 훈련 UI.
 */

using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelteLor;
using TelteLor.UI;
using TelteLor.Scene;
using TelteLor.MiniJSON;

using GarriNex.Effect;
using GarriNex.SandBox;
using GarriNex.Popup;

namespace GarriNex.MainUI
{
	/// <summary>
	/// Skill training popup. One shared instance is created on first access to instance, then shown
	/// with Show and closed with Hide.
	/// </summary>
	public class UI_SkillBox : PopupPanel
	{
		public UI_Training_Skill skill;

		public ButtonControl btn_close;
			
		public ButtonControl btn_enchant;				// 능력치 강화.
		public ButtonControl btn_complete;				// 강화 완료.

		public ButtonControl btn_reset;				// 보유 스킬 포인트 초기화.
		public ThreeDivFrame frame_reset;

		public Transform effect_root;

		public SpriteGauge remain_gauge;

		// 훈련에 쓰이는 재료 슬롯.
		public GameObject slot_mat;
		public MeshSprite skillstone_icon;					// 스킬 강화석 아이콘.
		public Texture skillstone_default_texture;				// 스킬 강화석 보유량이 0이면 이 이미지로 대체한다.
		public TextLabel skillstone_count;
		public TextLabel skillstone_name;

		public TextLabel txt_cost_gold;					// 골드 강화 비용.
		
		public TextLabel remain_time;						// 남은 시간.

		public TextLabel remain_point;							// 보유 스킬포인트.
		public TextLabel used_point;							// 소비된 스킬포인트.

		public Texture[] btn_frame;

		public Transform deck_slot_root;
		public UI_Select_Skill_Item[] deck_skill_slots;

		public UI_Training_Confirm traning_confirm;

		static UI_SkillBox _instance;

		/// <summary>
		/// The input layer active before Show is saved so that Hide can restore it after the panel
		/// has used the layer above it.
		/// </summary>
		int prev_layer;

		bool enchant_mode;			// 스킬 강화 모드. 강화창을 열때만 스킬이 강화됨.
		/// <summary>
		/// Set to -1 by SetSkillStone when the player holds no skill stones; it is passed on to the
		/// purchase popup.
		/// </summary>
		long skill_stone_uid;							// 스킬 강화석 Unique ID.

		// 템프
		SkillActive selected_skill_active;				// 강화할 목표 스킬.
		SkillTrainingDummy training_dummy;

		PlayerCharacter cur_character;
		/// <summary>
		/// The first access loads the prefab, attaches it to the camera and activates it so that
		/// InitSingleton, called through SendMessage, can run. InitSingleton deactivates it again
		/// until Show.
		/// </summary>
		public static UI_SkillBox instance
		{
			get
			{
				if (_instance == null)
				{
					// 프리팹을 불러오기
					GameObject obj = (GameObject)GameObject.Instantiate(Resources.Load("ui/UI_SkillBox", typeof(GameObject))); 
					_instance = obj.GetComponent<UI_SkillBox>();

					if(_instance != null)
					{
						MainUI_AttachData.AttachToCamera(_instance);

						obj.SetActive(true);

						_instance.SendMessage("InitSingleton");
					}
				}
				return _instance;
			}
		}

		/// <summary>
		/// Last inventory revision shown; -1 forces a refresh on the next Check_n_Refresh.
		/// </summary>
		int revision_id;

		/// <summary>
		/// The slot under the current touch-down, waiting for its release.
		/// </summary>
		UI_Select_Skill_Item down_skill_slot;
		UI_Select_Skill_Item cur_skill_slot;
		/// <summary>
		/// Index into deck_skill_slots of the highlighted slot, -1 before any selection.
		/// </summary>
		int selected_skill_slot = -1;
		
		void InitSingleton()
		{
			gameObject.SetActive(false);
			
			btn_close.SetCallback(this.gameObject, "OnBtnClose");
			btn_enchant.SetCallback(this.gameObject, "OnBtnEnchant");
			btn_complete.SetCallback(this.gameObject, "OnBtnComplete");
			btn_reset.SetCallback(this.gameObject, "OnBtnResetPoint");
		}

		public void Show()
		{
			gameObject.SetActive(true);

			// With this patch applied, the deck slot row is hidden, although the slots are still
			// filled below.
			if (VersionConfig.IsPatchApplied("renewal_guardian_ui"))
			{
				deck_slot_root.gameObject.SetActive(false);
			}

			skill.OnShow();
			traning_confirm.gameObject.SetActive(false);

			enchant_mode = false;

			// The deck is filled before the cursor is placed, because SetSkillEmptySlot looks for
			// slots without a skill.
			SetRegistedSkill();
			SetSkillEmptySlot(true);

			skill.desc.SetDescType(UI_Training_Skill_Desc.SkillDescType.Skill);
			
			prev_layer = InputModule.layer;
			// The panel takes the layer above the current one, so input layers below it are not
			// the active layer while it is open.
			InputModule.layer = prev_layer + 1;
			BaseControl.SetInputLayer(transform, InputModule.layer);

			FadeIn();

			// 하단 아이콘 가리기.
			BgManager.HideMainHud_Bottom();
			
			// 로그
			UserDataAnalyzer.GetInstance().LogEvent(GarriNexSandBox.instance.GetGameUserInfo(),
			                                        EventDescBuilder_Common.TownSkillTraining());
		}

		public void RefreshSkillPoints()
		{
			remain_point.SetText(cur_character.PassiveSkillPoint.ToString());

			// Green when points remain, grey at zero.
			if (cur_character.PassiveSkillPoint > 0)
			{
				remain_point.SetColor(new Color(0.2f, 1.0f, 0.0f));
			}
			else
			{
				remain_point.SetColor(new Color(0.8431f, 0.8039f, 0.8039f));
			}

			// Reset is enabled, with the normal shader, only when some points have been spent;
			// otherwise it is greyed out.
			if (cur_character.GetSkillActive().GetUsedSkillPoint() > 0)
			{
				btn_reset.btn_enable = true;
				frame_reset.SetShader(Shader.Find("DSCommon/UI/Basic"));
			}
			else
			{
				btn_reset.btn_enable = false;
				frame_reset.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
			}

			used_point.SetText(cur_character.GetSkillActive().GetUsedSkillPoint().ToString());
		}

		/// <summary>
		/// Update this instance.
		/// </summary>
		public override void Update()
		{
			base.Update();

			// Input is handled first, then the point display is refreshed when the inventory
			// revision has changed.
			ProcessInput();
			Check_n_Refresh();
		}

		#region process input

		/// <summary>
		/// A tap selects a slot only when the touch goes down and up on the same slot's collider.
		/// Tapping the highlighted slot again clears the highlight.
		/// </summary>
		void ProcessInput()
		{
			// Down 입력 처리.
			TouchData down_touch_data = InputModule.SingleTouchDown();
			
			if (down_touch_data != null)
			{
				Collider down_hit = InputModule.HitCollider(down_touch_data.pos);
				
				if (down_hit != null)
				{
					down_skill_slot = FindSkillslot(down_hit);
					
					if (down_skill_slot != null)
					{
						down_skill_slot.OnDown();
					}
				}
			}
			
			// Up 입력 처리.
			TouchData up_touch_data = InputModule.SingleTouchUp();
			
			if (up_touch_data != null)
			{
				Collider up_hit = InputModule.HitCollider(up_touch_data.pos);
				
				if (down_skill_slot != null)
				{
					// Releasing over a different collider, or over nothing, changes no selection,
					// but the pressed slot still gets OnUp below.
					if (up_hit != null && down_skill_slot.col == up_hit)
					{
						if (down_skill_slot != cur_skill_slot)
						{
							if (cur_skill_slot != null)
							{
								cur_skill_slot.OnDeselected();
							}

							down_skill_slot.OnSelected();
							cur_skill_slot = down_skill_slot;

							int i;
							// The loop finds the tapped slot's index; it never misses, because
							// FindSkillslot only returns entries of deck_skill_slots.
							for (i = 0; i < deck_skill_slots.Length; i++)
							{
								if (cur_skill_slot == deck_skill_slots[i])
								{
									selected_skill_slot = i;
								}
							}
						}
						else if (down_skill_slot != null)
						{
							cur_skill_slot.OnDeselected();
							cur_skill_slot = null;
						}
					}
					
					down_skill_slot.OnUp();
					down_skill_slot = null;
				}
			}
		}

		/// <summary>
		/// Returns the first non-null deck slot whose collider is col, or null.
		/// </summary>
		UI_Select_Skill_Item FindSkillslot(Collider col)
		{
            foreach (var i in deck_skill_slots)
            {
                if (i != null && 
                    i.col == col)
                {
					return i;
				}
			}

			return null;
		}

		public UI_Training_Skill_Item FindIndexedSkillSlot(int skill_index)
		{
			return skill.FindIndexedSkillSlot(skill_index);
		}

		#endregion

		public void Hide()
		{
			// The layer is restored at once, but the panel is deactivated only when the fade-out
			// ends, in OnFadeEnd.
			InputModule.layer = prev_layer;
			traning_confirm.gameObject.SetActive(false);

			FadeOut();
		}

		/// <summary>
		/// A finished fade-out deactivates the panel, and a finished fade-in unlocks the back
		/// button.
		/// </summary>
		void OnFadeEnd(bool is_fade_out)
		{
			if (is_fade_out)
			{
				gameObject.SetActive(false);
			}
			else
			{
				AlphaFader.SceneChangeBackButtonLock = false;
			}
		}

		#region 버튼 이벤트 처리.

		// Close 버튼 처리.
		void OnBtnClose(ButtonControl b)
		{
			Hide();

			BgManager.instance.End_Training();

			BgManager.ShowMainHud_Bottom();
		}
		
		#endregion

		#region 스킬 강화.

		/// <summary>
		/// Sets the enchant mode.
		/// </summary>
		/// <param name="b">If set to <c>true</c> b.</param>
		public void SetEnchantMode(bool b)
		{
			enchant_mode = b;
		}

		public bool IsEnchantMode()
		{
			return enchant_mode;
		}

		#endregion

		/// <summary>
		/// Swaps the training gauge for the material slot and shows stones held against stones
		/// required, along with the gold cost of the next training step.
		/// </summary>
		public void SetSkillStone()
		{
			remain_gauge.gameObject.SetActive(false);
			slot_mat.SetActive(true);

			PcInventory inven = MainControl.instance.GetCharModel().char_data.GetInventory();
			GameItem[] skillstone_items = inven.GetItemListByType(15, MainControl.instance.GetCharModel().char_data.Class);

			// Counts from all matching stacks are summed, but the icon and uid come from the first
			// stack.
			int skillstone_count = 0;
			foreach(var i in skillstone_items)
				skillstone_count += i.Count;

			if (skillstone_count > 0)
			{
				skillstone_icon.SetTexture(skillstone_items[0].GetIconTexturePath());
				skill_stone_uid = skillstone_items[0].ItemUid;
			}
			// 재료 스킬 강화석이 없을 때.
			else
			{
				skillstone_icon.SetTexture(skillstone_default_texture);
				skill_stone_uid = -1;
			}

			this.skillstone_count.gameObject.SetActive(true);

			int max_skillstone_count = selected_skill_active.GetNextTrainingInfo().require_skill_stone_count;
			// With stacks of 3 and 4 and a requirement of 10, this reads "7 / 10", and the label
			// turns red below.
			string count_text = string.Format("{0} / {1}", skillstone_count.ToString("N0"), max_skillstone_count.ToString("N0"));
			this.skillstone_count.SetText(count_text);

			// 캐릭터 클래스에 따라서 기본 스킬 강화석 이름을 바꿔준다.
			switch (MainControl.instance.GetCharModel().char_data.Class)
			{
			case (int)ClassType.WARRIOR:
				skillstone_name.SetText(MultiLangTable.GetString("TRAINING_SKILL_STONE_WARRIOR"));
				break;
				
			case (int)ClassType.ARCHER:
				skillstone_name.SetText(MultiLangTable.GetString("TRAINING_SKILL_STONE_ARCHER"));
				break;
				
			case (int)ClassType.SORCERESS:
				skillstone_name.SetText(MultiLangTable.GetString("TRAINING_SKILL_STONE_SORCERESS"));
				break;
			}
			
			if (skillstone_count < max_skillstone_count)
			{
				this.skillstone_count.SetColor(Color.red);
				skillstone_name.SetColor(Color.red);
			}
			else
			{
				this.skillstone_count.SetColor(Color.white);
				skillstone_name.SetColor(Color.white);
			}
			
			RefSkillActiveTraining.RefSkillActiveTraining_Record next_training_info = selected_skill_active.GetNextTrainingInfo();
			int txt_cost = (int)next_training_info.cost_to_learn;
			txt_cost_gold.SetText(txt_cost.ToString("N0"));
		}

		#region 스킬 슬롯 처리.

		/// <summary>
		/// Picking a skill that is already in the deck clears the slot that shows it. Otherwise the
		/// skill goes into the selected slot, and the cursor moves on through
		/// SetSkillEmptySlot(false).
		/// </summary>
		public void OnRegisterSkillSlot(SkillActive skill_active)
		{
			// 보조스킬 목록에서 이미 사용중인 스킬을 선택했을 때. 무시하기로 한다.
			PlayerCharacter player_char = MainControl.instance.GetCharModel().char_data;
			List<long> regist_list = player_char.GetSkillSelected().GetDeck();

			if (regist_list.Contains(skill_active.GetSkillID()))
			{
				int i;
				for (i = 0; i < deck_skill_slots.Length; i++)
				{
					SkillActive pc_skill = deck_skill_slots[i].GetSkillActive();
					
					if (pc_skill != null && pc_skill.GetSkillID() == skill_active.GetSkillID())
					{
						deck_skill_slots[i].Init();
						break;
					}
				}
			}
			else if (selected_skill_slot != -1)
			{
				deck_skill_slots[selected_skill_slot].Setup(skill_active);
				deck_skill_slots[selected_skill_slot].img_select.gameObject.SetActive(true);
				deck_skill_slots[selected_skill_slot].OnDeselected();

				SetSkillEmptySlot(false);
			}
		}

		public void OnSelectedSkillSlot(UI_Training_Skill_Item skill_slot)
		{
			slot_mat.SetActive(false);
			remain_gauge.gameObject.SetActive(false);
		}

		public void OnSameSlotSelClicked()
		{
		}
		
		#endregion


		#region 강화 판정 처리.

		/// <summary>
		/// Nothing happens while the training dummy is occupied, or while it holds a completed
		/// lesson. Otherwise a purchase popup opens for the selected skill, with a count of 1 and
		/// the stone uid.
		/// </summary>
		public IEnumerator OnBtnEnchant(ButtonControl b)
		{
			if (training_dummy != null)
			{
				if (training_dummy.IsOccupied() == true || (training_dummy.learning_skill_id != 0 && training_dummy.IsCompleted() == true))
				{
					yield break;
				}
			}

			if (selected_skill_active != null)
			{
				UI_Popup_Buy.Spawn_LearnActiveSkill(1, selected_skill_active, skill_stone_uid);
			}
		}

		/// <summary>
		/// 스킬 강화 완료.
		/// </summary>
		/// <param name="b"></param>
		public IEnumerator OnBtnComplete(ButtonControl b)
		{
			if (training_dummy.IsCompleted() == false)
				yield break;

			// The input layer is raised and then lowered around the result handling.
			InputModule.LayerUp();

			JsonDic result = new JsonDic();
			if(result.GetString("result") == "ok")
			{
				SetSkillStone();
			}

			InputModule.LayerDown();
		}

		/// <summary>
		/// 포인트 초기화 버튼.
		/// </summary>
		/// <param name="b"></param>
		void OnBtnResetPoint(ButtonControl b)
		{
			UI_Popup_ResetSkill.Spawn_ResetSkillPoint(cur_character.GetSkillActive().GetUsedSkillPoint());
		}

		#endregion

		/// <summary>
		/// Runs every frame but refreshes only when the inventory revision changes. A character
		/// switch resets revision_id to -1, so the new character is always refreshed once.
		/// </summary>
		public void Check_n_Refresh()
		{
			PlayerCharacter test_character = MainControl.instance.GetCharModel().char_data;
			if (test_character == null)
				return;

			if (cur_character != test_character)
			{
				revision_id = -1;
				cur_character = test_character;
			}

			if (UI_Inventory.instance.Get_UI_InventoryRevisionID() == revision_id)
				return;

			RefreshSkillPoints();

			revision_id = UI_Inventory.instance.Get_UI_InventoryRevisionID();
		}

		/// <summary>
		/// With a training dummy, the remaining-time gauge replaces the material slot.
		/// </summary>
		public void Setup(SkillTrainingDummy td)
		{
			slot_mat.SetActive(false);
			remain_gauge.gameObject.SetActive(true);
			training_dummy = td;
		}

		public void RefreshTrainingDummy()
		{
			Setup(training_dummy);
		}

		/// <summary>
		/// 캐릭터 스킬 훈련 애니메이션.
		/// </summary>
		/// <param name="bStart"></param>
		public void StartTraningAnimation(bool bStart)
		{
			// Sorceress training also spawns a hit effect at effect_root, when it is assigned.
			if (cur_character.Class == (int)ClassType.SORCERESS &&
			    effect_root != null)
			{
				Effect_BasicParam.Spawn("ui_sorceress_hit", AssetType.etc, effect_root, effect_root);
			}

			// 캐릭터 스킬 훈련 애니메이션 시작.
			BgManager.instance.StartTrainingCharacter(cur_character.Class, bStart);
		}

		#region 스킬덱 세팅.
		/// <summary>
		/// 스킬 슬롯 리셋.
		/// </summary>
		void InitSkillDeckSlot()
		{
            // Unlike FindSkillslot, this calls every entry without a null check, so the array must
            // not contain nulls.
            foreach (var i in deck_skill_slots)
            {
                i.Init();
            }
		}

		/// <summary>
		/// 현재 사용하고 있는 스킬덱 처리.
		/// </summary>
		public void SetRegistedSkill()
		{
			InitSkillDeckSlot();

			PlayerCharacter player = MainControl.instance.GetCharModel().char_data;
			if (player == null)
				return;

			PcSkillActive hpsa = player.GetSkillActive();
			InitSkillDeckSlot();
			
			List<long> regist_list = player.GetSkillSelected().GetDeck();
			// The deck is read in order; an entry of 0 is an empty slot. Entry i goes into
			// deck_skill_slots[i - 1], and only entries with i from 1 to 3 are placed.
			byte i = 0;

            // Deck IDs are longs; the int loop variable casts each one explicitly.
            foreach (int j in regist_list)
            {
                if (j != 0 &&
                    i >= 1 && i <= 3)
                {
					deck_skill_slots[i - 1].Setup(hpsa.FindSkill(j));
				}

				i++;
			}
		}

		/// <summary>
		/// 커서 초기화.
		/// </summary>
		/// <param name="first"></param>
		public void SetSkillEmptySlot(bool first)
		{
			// Moves the cursor to the first slot among indices 0 and 1 without a skill. When both
			// are filled, it uses slot 0 on the first call, and otherwise advances cyclically.
			if (cur_skill_slot != null)
			{
				cur_skill_slot.OnDeselected();
			}

			int i;
			for (i = 0; i < 2; i++)
			{
				if (deck_skill_slots[i].GetSkillActive() == null)
				{
					deck_skill_slots[i].OnSelected();
					cur_skill_slot = deck_skill_slots[i];
					selected_skill_slot = i;

					Effect_BasicParam.Spawn("ui_select_focus", AssetType.etc, cur_skill_slot.transform, cur_skill_slot.transform);
					
					return;
				}
			}
			
			if (first == true)
			{
				deck_skill_slots[0].OnSelected();
				cur_skill_slot = deck_skill_slots[0];
				selected_skill_slot = 0;
			}
			else
			{
				// With three slots, index 2 wraps to 0, and index 0 moves to 1.
				if (selected_skill_slot == deck_skill_slots.Length-1)
				{
					selected_skill_slot = 0;
				}
				else
				{
					selected_skill_slot++;
				}
				cur_skill_slot = deck_skill_slots[selected_skill_slot];
				cur_skill_slot.OnSelected();
			}
			
			// The focus effect marks whichever slot was chosen in the fallback branches.
			Effect_BasicParam.Spawn("ui_select_focus", AssetType.etc, cur_skill_slot.transform, cur_skill_slot.transform);
		}
		#endregion
	}
}
