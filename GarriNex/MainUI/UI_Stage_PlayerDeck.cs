/*
 * Player battle deck panel. decks holds two skill slots at indices 0 and 1, followed by guardian
 * slots from index 2; these map to an eight-entry server deck with skills at 1 to 2 and guardians
 * at 4 to 6. LoadAndSetup fills the slots from the saved deck picked by battle mode,
 * PosetConditionSetup removes guardians that break stage rules, and GetCurrentDecks writes the
 * slots back out. Update handles touch only once SetCallback has supplied a target. A tap selects
 * or empties a slot, a long press with little movement passes the slot to the deck-select screen,
 * and selection changes are reported through SendMessage.
 */
using UnityEngine;
using System.Collections.Generic;
using TelteLor.UI;
using GarriNex.Field;

namespace GarriNex.MainUI
{
	public class UI_Stage_PlayerDeck : MonoBehaviour
	{
		public int input_layer;

		public MeshSprite ms_select;
		public TelteLor.UI.TextLabel txt_leader_skill_desc;
		public TextLabel txt_cost;
		public MeshSprite icon_char;


		public UI_SelectDeck_Item[] decks;
		public UI_SelectDeck_Item friend_guardian;

		private const float deep_press_time_value = 0.3f;
		protected TelteLor.TouchData first_touch;
		protected float deep_press_time;


		public Texture tx_unknown;
		public Texture[] char_icons;

		/// <summary>
		/// Prefers the main UI's character model, then the field's player, and returns null when
		/// neither controller exists.
		/// </summary>
		public static SandBox.PlayerCharacter GetPCData()
		{
			if (MainUI.MainControl.instance != null)
			{
				var char_model = MainControl.instance.GetCharModel();
				return char_model.char_data;
			}
			if (FieldControl.instance != null)
			{
				var pc = FieldControl.instance.GetPC();
				return pc.char_data;
			}

			return null;
		}

		UI_SelectDeck_Item _selected;
		public UI_SelectDeck_Item selected { get { return _selected; } }

		public bool IsFriendGuardianSlot()
		{
			return (_selected == friend_guardian);
		}


		/// <summary>
		/// These start values are server deck indices, not indices into decks.
		/// </summary>
		public const int skill_deck_start_slot = 1;
		public const int skill_deck_len = 2;

		public const int guardian_deck_start_slot = 4;
		public const int guardian_deck_len = 3;

		/// <summary>
		/// True only when the selection is one of the first two decks entries. It is false for
		/// guardian slots, for the friend slot and when nothing is selected.
		/// </summary>
		public bool IsSkillSlot()
		{
			for (int i = 0; i < decks.Length; ++i)
			{
				if (_selected == decks[i])
				{
					if (i < skill_deck_len) return true;
					else return false;
				}
			}

			return false;
		}

		GameObject callback_obj;
		string callback_method;

		
		/// <summary>
		/// The named method is sent to obj on each selection change. Until this is called, Update
		/// skips all input.
		/// </summary>
		public void SetCallback(GameObject obj, string methord)
		{
			callback_obj = obj;
			callback_method = methord;
		}


		public void FriendDeckEnable(bool enable)
		{
			if (friend_guardian == null) return;
			friend_guardian.gameObject.SetActive(enable);
		}


		Collider touched_col;


		private UI_SelectDeck_Item FindSlot(Collider col)
		{
			foreach (var slot in decks)
			{
				if (slot.col == col) return slot;
			}

			return null;
		}


		/// <summary>
		/// Clears touched_col so that the release which follows no longer matches a slot and is not
		/// also handled as a tap.
		/// </summary>
		public void ProcessDeepTouch(UI_SelectDeck_Item selelcted_slot)
		{
			if (selelcted_slot == null) return;
			touched_col = null;
			UI_Stage_Deck_Select.instance.SelectDeepTouched(selelcted_slot);
		}

		void ProcessInput()
		{
			// 내 층위가 아님, 현재 deck
			if (input_layer != TelteLor.InputModule.layer) return;


			// Input is handled only when the input module's current layer equals input_layer.
			var touch = TelteLor.InputModule.SingleTouchDown();
			if (touch != null)
			{
				first_touch = touch;
				deep_press_time = Time.time;

				touched_col = TelteLor.InputModule.HitCollider(touch.pos);
			}
			touch = TelteLor.InputModule.SingleTouchMove();
			if (touch != null)
			{
				// A long press fires on a move event more than 0.3 seconds after touch-down.
				// Setting deep_press_time to 0 cancels the long press for the rest of that touch.
				if (deep_press_time != 0 && (Time.time - deep_press_time) > deep_press_time_value)
				{
					var touched = FindSlot(touched_col);
					if (touched == null)
					{
						deep_press_time = 0;
					}
					else
					{
						// 일정거리 이상 움직인경우 cancel						
						Vector2 distance = (touch.pos - first_touch.pos);
						// The movement limit is a tenth of the screen height, e.g. 108 pixels on a
						// screen 1080 pixels high.
						if (distance.magnitude < (float)Screen.height / 10f)
						{
							ProcessDeepTouch(touched);
						}
						else
						{
							deep_press_time = 0;
						}
					}
				}
			}
			touch = TelteLor.InputModule.SingleTouchUp();
			if (touch != null)
			{
				var col = TelteLor.InputModule.HitCollider(touch.pos);

				// A tap counts only when the release hits the same collider as the press.
				if (touched_col == col)
				{
					var touched = FindSlot(touched_col);
					if (touched != null)
					{
						// Tapping the slot that is already selected empties it but leaves it
						// selected.
						if (_selected == touched)
						{
							// 해제
							_selected.Init(null);
							callback_obj.SendMessage(callback_method);
						}
						else
						{
							_selected = touched;
							if (ms_select != null)
							{
								ms_select.gameObject.SetActive(true);
								ms_select.transform.localPosition = selected.transform.localPosition;
							}
							callback_obj.SendMessage(callback_method);
						}
					}
				}
				touched_col = null;
			}

		}


		public void CheckIn()
		{
			_selected = null;
			if (ms_select != null) ms_select.gameObject.SetActive(false);
		}


		private void Update()
		{
			if (callback_obj != null)
				ProcessInput();
		}



		public void Clear()
		{
			// Gives the first two slots the skill board texture and every later slot the guardian
			// board texture.
			ms_select.gameObject.SetActive(false);
			// skill slot
			int i = 0;
			for (; i < skill_deck_len; ++i)
			{
				decks[i].Init(UI_Stage_Deck_Select.instance.tx_default_skill_board);
			}
			for (; i < decks.Length; ++i)
			{
				decks[i].Init(UI_Stage_Deck_Select.instance.tx_default_guardian_board);
			}
		}


		// 현재 덱의 가디언 코스트, 스킬은 제외
		public int GetCurrentGuardianCost()
		{
			int cost = 0;
			// deck_ndx walks decks 2 to 4 in step with server slots 4 to 6.
			int deck_ndx = 2;
			for (int i = guardian_deck_start_slot; i < guardian_deck_start_slot + guardian_deck_len; ++i)
			{
				var g = decks[deck_ndx].GetGuardian();
				if (g != null)
				{
					cost += g.GetCost();
				}
				++deck_ndx;
			}

			return cost;
		}


		public List<long> GetCurrentDecks()
		{
			List<long> deck_ids = new List<long>();


			// 여덟개 확보먼저 
			deck_ids.AddRange(new long[8]);



			// index 는 server와 1개 차이남, server의 슬롯 0, 3은 비어 있음

			// skill slot
			int deck_ndx = 0;
			for (int i = skill_deck_start_slot; i < skill_deck_start_slot + skill_deck_len; ++i)
			{
				// decks[0] is written to index 1 and decks[1] to index 2; an empty slot leaves 0
				// in place.
				var s = decks[deck_ndx].GetSkillActive();

				if (s != null)
				{
					// id가 동일한 특성상 id로 보냄, 왜 uid나 slot으로 안보내나?
					deck_ids[i] = s.GetSkillID();
				}
				++deck_ndx;
			}

			// guardian slot
			deck_ndx = 2;
			for (int i = guardian_deck_start_slot; i < guardian_deck_start_slot + guardian_deck_len; ++i)
			{
				var g = decks[deck_ndx].GetGuardian();
				if (g != null)
				{
					// Guardians are sent by uid rather than by id.
					deck_ids[i] = g.GuardianUid;
				}
				++deck_ndx;
			}

			return deck_ids;
		}

		/// <summary>
		/// Checks every decks entry, skill slots included, and collects non-null guardians in slot
		/// order. The friend slot is not part of decks.
		/// </summary>
		public SandBox.Guardian[] GetSelectedGuardians()
		{
			List<SandBox.Guardian> select_guardians = new List<SandBox.Guardian>();
			foreach (var item in decks)
			{
				if (item.GetGuardian()!= null)
				{
					select_guardians.Add(item.GetGuardian());
				}
			}

			return select_guardians.ToArray();
		}

		void LoadDefaultGuardian()
		{
			// 마지막에 저장된 deck으로 로딩
			SandBox.PlayerCharacter pc = GetPCData();
			// Uses the deck returned by GetDeck() with no group. It fills the slots like
			// LoadAndSetup but without the skill level check. A null deck empties every slot.
			SandBox.PcSkillSelected pc_select = pc.GetSkillSelected();
			SandBox.PcSkillActive pc_skill_active = pc.GetSkillActive();

			List<long> ds = pc_select.GetDeck();
			if (ds != null)
			{
				// skill slot
				int i = 0;
				for (int deck_i = skill_deck_start_slot; deck_i < skill_deck_start_slot + skill_deck_len; ++deck_i)
				{
					if(ds[deck_i] != 0)
					{
						decks[i].Setup(pc_skill_active.FindSkill((int)ds[deck_i]));
					}
					else
					{
						decks[i].Init(null);
					}
					++i;
				}
				for (int deck_i = guardian_deck_start_slot; deck_i < guardian_deck_start_slot + guardian_deck_len; ++deck_i)
				{
					// The uid is stored as a long but cast to int for the lookup; 0 means an empty
					// slot.
					int uid = (int)ds[deck_i];
					SandBox.Guardian g = null;
					if (uid != 0)
						g = SandBox.GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot().FindByUid(uid);
					
					if (g != null)
					{
						decks[i].Setup(g);
					}
					else
					{
						decks[i].Init(null);
					}
					++i;
				}
			}
			else
			{
				// 초기화
				foreach (var item in decks)
				{
					item.Init(null);
				}
			}
		}




		public void LoadAndSetup(SandBox.RefMap.RefMap_Record map_r, SandBox.FieldBattleMode battle_mode)
		{
			SandBox.PlayerCharacter pc = GetPCData();
			SandBox.PcSkillSelected pc_select = pc.GetSkillSelected();

			// Class is 1-based, so class 1 uses char_icons[0].
			icon_char.SetTexture(char_icons[pc.Class - 1]);


			List<long> ds = null;

			SandBox.PcSkillActive pc_skill_active = pc.GetSkillActive();

			// 2014-11-18 클라이언트는 PVP, Challenge, 혹은 일반전투만 처리한다
			switch (battle_mode)
			{
				case SandBox.FieldBattleMode.PVP:
					ds = pc_select.GetDeck(4);
					break;

				case SandBox.FieldBattleMode.Challenge:
					ds = pc_select.GetDeck(3);
					break;

				default:
					ds = pc_select.GetDeck(map_r.deck_group_id);
					break;
			}


			if (ds != null)
			{
				// skill slot
				int i = 0;
				for (int deck_i = skill_deck_start_slot; deck_i < skill_deck_start_slot + skill_deck_len; ++deck_i)
				{
					// A skill that is missing or at level 0 leaves its slot empty.
					SandBox.SkillActive skill = pc_skill_active.FindSkill((int)ds[deck_i]);

					// 2015-01-07 : 레벨 1 이상의 스킬이면 default로 설정
					if (skill != null
						&& skill.GetLevel() > 0
						)
					{
						// id가 동일한 특성상 id로 보냄, 왜 uid나 slot으로 안보내나?
						decks[i].Setup(pc_skill_active.FindSkill((int)ds[deck_i]));
					}
					else
					{
						// 스킬을 찾지 못할 경우가 처음 진짜 있었네
						decks[i].Init(null);

					}
					++i;
				}


				// guardian slot
				for (int deck_i = guardian_deck_start_slot; deck_i < guardian_deck_start_slot + guardian_deck_len; ++deck_i)
				{
					int uid = (int)ds[deck_i];
					SandBox.Guardian g = null;

					if (uid != 0)
						g = SandBox.GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot().FindByUid(uid);
					
					if (g != null)
					{
						decks[i].Setup(g);
					}
					else
					{
						decks[i].Init(null);
					}
					++i;
				}
			}
			else
			{
				// When there is no saved deck for this group, the default deck is loaded instead.
				LoadDefaultGuardian();
			}


			// Runs after the guardian slots are filled, because the leader skill text is read from
			// decks[2].
			RefreshLeaderSkillDesc();

		}




		public void PosetConditionSetup(Dictionary<int, List<int>> conditions)
		{

			// 2014-11-18 client는 guardian만 처리
			List<int> guardian_types = null;
			List<int> guardian_classes = null;

			// Key 2 lists the allowed guardian types and key 3 the allowed classes; a missing key
			// means no limit. A guardian that fails either list is removed from its slot, and
			// skill slots are left untouched.
			conditions.TryGetValue(2, out guardian_types);
			conditions.TryGetValue(3, out guardian_classes);

			int deck_ndx = 2;
			for (int i = guardian_deck_start_slot; i < guardian_deck_start_slot + guardian_deck_len; ++i)
			{
				SandBox.Guardian g = decks[deck_ndx].GetGuardian();
				if (g != null)
				{
					if (guardian_types != null && !(guardian_types.Contains( g.GetGuardianType() )) )
					{
						decks[deck_ndx].Init(null);
					}
					else if (guardian_classes != null && !(guardian_classes.Contains( g.GetGuardianClassType() )) )
					{
						decks[deck_ndx].Init(null);
					}
					else
					{
						// 조건을 만족시킴
						
					}
				}
				++deck_ndx;
			}
		}




		public void LoadPvpOpponentFriendPlayerDeck(string account_id, string account_type)
		{
			SandBox.PlayerCharacter pc = SandBox.Friends.instance.GetPlayerCharacterByAccountId(account_id);

			// Shows the friend's class icon but hides every slot behind the unknown texture.
			icon_char.SetTexture(char_icons[pc.Class - 1]);

			foreach (var slot in decks)
			{
				slot.Init(tx_unknown);
			}

			RefreshLeaderSkillDesc();
		}


		public void LoadPvpOpponentPlayerDeck()
		{
			// Hides both the class icon and every slot behind the unknown texture.
			icon_char.SetTexture(tx_unknown);

			foreach (var slot in decks)
			{
				slot.Init(tx_unknown);
			}

			RefreshLeaderSkillDesc();
		}



		public void RefreshLeaderSkillDesc()
		{
			if (txt_leader_skill_desc != null)
			{
				// The leader skill comes from the first guardian slot, decks[2]. Each text block
				// is recolored yellow and has its newlines replaced with spaces, so the
				// description runs on one line.
				if (decks[2].GetGuardian() != null)
				{
					SandBox.Guardian guardian = decks[2].GetGuardian();
					SandBox.SkillActive skill = guardian.GetLeaderSkill();

					var blocks = skill.GetLevelDesc();

					foreach (var block in blocks)
					{
						block.color = Color.yellow;
						block.text = block.text.Replace("\n", " ");
					}

					txt_leader_skill_desc.SetTextBlocks(blocks);
				}
				else
				{
					txt_leader_skill_desc.SetText(string.Empty);
				}
			}
		}





		public void SetDefaultSelectSelect()
		{
			// Selects the first active slot that has neither a guardian nor a skill, or decks[2]
			// if there is no such slot. It then moves the marker there and notifies the callback
			// target.
			_selected = null;

			// 가디언부터 선택하자고 했다가, 제일 앞에 빈슬롯을 기본 선택하게 로직 수정 (2014. 11. 14 10:45)
			foreach (var slot in decks)
			{
				if (slot.GetGuardian() == null && slot.GetSkillActive() == null && slot.gameObject.activeSelf)
				{
					_selected = slot;
					break;
				}
			}

			if (selected == null)
			{
				_selected = decks[2];
			}

			if (ms_select != null)
			{
				ms_select.gameObject.SetActive(true);
				ms_select.transform.localPosition = selected.transform.localPosition;
			}

			callback_obj.SendMessage(callback_method);
		}
	}
}
