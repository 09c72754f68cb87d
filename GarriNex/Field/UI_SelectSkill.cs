/*
 * Runs the battle skill-selection panel. Show fetches the current character and calls SetupSkills,
 * which builds one icons array from the character's three PC skills, the skills of up to three
 * deck guardians and an optional friend, then centres the non-friend icons under icon_root. Each
 * Update polls touch input to press, drag and release icons. In auto mode it instead scores every
 * ready skill with AutoSelectSkillData, sorts them with CompareActiveSkill and takes the best.
 * Start_SelectBegin opens a choice and Start_SelectEnd closes it and hands control back to
 * FieldControl. Separate methods advance cooldowns, reserve friend skills, pick PVP opponent
 * skills, and light series effects and turn labels.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GarriNex.SandBox;
using TelteLor;
using TelteLor.UI;
using TelteLor.Scene;
using GarriNex.Popup;
using GarriNex.MainUI;


namespace GarriNex.Field
{
	/// <summary>
	/// Popup panel reached through the static instance set in InitSingleton; nearly every method
	/// reads FieldControl.instance, so it must exist while this panel is shown.
	/// </summary>
	public class UI_SelectSkill : TelteLor.UI.PopupPanel
	{
		/// <summary>
		/// Plain record pairing a skill icon with its SkillActive and two integer counters.
		/// </summary>
		public class SelectSkillInfo
		{
			public UI_SelectSkill_Icon icon = null;
			public SkillActive pc_skill;
			public int combo;
			public int remain_slide_count;
		}

		//============================================
		//  Singleton
		//============================================
		public static UI_SelectSkill instance;

		//============================================
		//  Inspector
		//============================================
		public Transform icon_root;
		/// <summary>
		/// Guardian info panels, indexed like the guardian deck slots; SetupSkills stops at
		/// whichever of guardians or g_infos is shorter.
		/// </summary>
		public UI_SelectSkill_GuardianInfo[] g_infos;
		/// <summary>
		/// Three icons: index 0 shows the class default skill, and indices 1 and 2 show the deck
		/// entries at those same indices.
		/// </summary>
		public UI_SelectSkill_Icon[] pc_icons;
		/// <summary>
		/// Icons for guardian slot 0, the leader, which may use skill slots 1 to 3; the g2 and g3
		/// sets serve slots 1 and 2, which skip skill slot 1.
		/// </summary>
		public UI_SelectSkill_Icon[] g1_icons;
		public UI_SelectSkill_Icon[] g2_icons;
		public UI_SelectSkill_Icon[] g3_icons;
		/// <summary>
		/// Friend guardian icon; it stands for all friend guardian skills and shows whichever one
		/// is currently reserved through ChangeSkill.
		/// </summary>
		public UI_SelectSkill_Icon fg_icon;
		/// <summary>
		/// Friend PC icon; like fg_icon, it shows the reserved friend PC skill.
		/// </summary>
		public UI_SelectSkill_Icon fpc_icon;
		/// <summary>
		/// Shows the frame for the leader guardian's type, and is hidden when there is no leader
		/// guardian.
		/// </summary>
		public MeshSprite type_icon;
		public MeshSprite pc_image;
		/// <summary>
		/// RefreshSeriesState lights star, moon or sun when the current character's HpSeries is 1,
		/// 2 or 3 and beats the target.
		/// </summary>
		public GameObject effect_series_star;
		public GameObject effect_series_moon;
		public GameObject effect_series_sun;
		/// <summary>
		/// Hidden when the field has neither friend PC nor friend guardian data.
		/// </summary>
		public Transform friend_board;
		public ButtonControl btn_exit;
		public AudioClip audio_skill_click;
		public AudioClip audio_skill_single;
		public AudioClip audio_skill_double;
		public AudioClip audio_skill_triple;
		/// <summary>
		/// Filled per guardian slot by SetupSkills with the number of that slot's icons left
		/// inactive; an empty slot counts all of its icons.
		/// </summary>
		protected int[] g_icon_hidden_counts = new int[4];
		/// <summary>
		/// Tooltip shown while a skill icon is held down and hidden on release.
		/// </summary>
		public UI_SelectSkill_Tip skill_tip;

		public MeshSprite stage_image;
		public TextLabel stage_text;
		public TextLabel turn_count;
		/// <summary>
		/// Accumulated turn label; Show only makes it visible when the "stage_trophy" patch is
		/// applied.
		/// </summary>
		public TextLabel acc_turn_count;
		public ButtonControl btn_auto_select;
		public MeshSprite image_auto_select;
        public Texture[] image_auto_select_texs;
		/// <summary>
		/// Indexed by FieldControl's battle mode index; an index past the end leaves stage_image
		/// unchanged.
		/// </summary>
		public Texture[] mode_texs;
        /// <summary>
        /// Indexed by character Class minus one.
        /// </summary>
        public Texture[] tex_pc;
		public ButtonControl btn_speed_x2;
		public MeshSprite image_speed_select;
		/// <summary>
		/// UpdateTimeService applies index 1 when the speed-up runs out.
		/// </summary>
		public Texture[] image_speed_select_texs;

		/// <summary>
		/// Countdown label for the remaining speed-up time, driven by UpdateTimeService.
		/// </summary>
		public TextLabel remain_time_speed_up;

		/// <summary>
		/// Kind of the reserved friend skill: -1 means none, 1 a friend guardian skill, 2 a friend
		/// PC skill.
		/// </summary>
		protected int reserved_friend_skill_type = -1;

		/// <summary>
		/// Fades out while the player is choosing and fades back in after a choice.
		/// </summary>
		public UI_SelectSkill_SkillBoard skill_board;
        public UI_SelectSkill_ChallengeBoard challenge_board;
		public UI_SelectSkill_MonsterTip monster_tip;
		/// <summary>
		/// Played each time the battle turn count changes.
		/// </summary>
		public Animation ani_controlboard;
		public GameObject effect_auto;
		public GameObject effect_speed_2x;

		/// <summary>
		/// When null, UpdateTimeService hides the countdown label and stops polling.
		/// </summary>
		protected UserTimeServiceData speedup_time_service = null;
		/// <summary>
		/// Time.time of the next countdown refresh; 0 stops the countdown.
		/// </summary>
		protected float next_update_time = 0;

		/// <summary>
		/// Mirrors UI_SelectBattleEnv's flag and reads false when that panel does not exist; the
		/// setter needs the instance to exist.
		/// </summary>
		protected bool auto_select_skill { 
						get  { 
								if(UI_SelectBattleEnv.instance == null) return false;
								return UI_SelectBattleEnv.instance.IsAutoSelect; }
						set  { UI_SelectBattleEnv.instance.IsAutoSelect = value;
						}
				}
		/// <summary>
		/// Same mirroring as auto_select_skill, but for the double-speed flag.
		/// </summary>
		protected bool speed_up_x2 { 
						get  { 
								if(UI_SelectBattleEnv.instance == null) return false;
								return UI_SelectBattleEnv.instance.IsSpeedX2Select; }
						set  { UI_SelectBattleEnv.instance.IsSpeedX2Select = value;
						}
				}

        //============================================
        //  Cache
        //============================================
        protected PlayerCharacter cur_pc;
		/// <summary>
		/// Cached by Show from cur_pc; SetupSkills looks up the skill objects here by ID.
		/// </summary>
		protected PcSkillActive pc_skills;
		protected PcSkillSelected pc_skill_selected;
		/// <summary>
		/// True only between Start_SelectBegin and Start_SelectEnd; it gates both auto-selection
		/// and tap-to-select.
		/// </summary>
		protected bool select_icon_enabled = false;

		/// <summary>
		/// Icon of the chosen skill; GetSelectedGuardian, GetSelectedSkill and
		/// SetUseSkill(bool,bool) dereference it, so they need a choice to have been made.
		/// </summary>
		protected UI_SelectSkill_Icon selected_skill;

		/// <summary>
		/// Every active icon in build order: PC icons, then guardian icons, then the friend
		/// guardian icon and the friend PC icon; this order sets slot_index.
		/// </summary>
		protected UI_SelectSkill_Icon[] icons;
		/// <summary>
		/// Icon currently held down, or null; it must be released through SkillIcon_OnUp before it
		/// is replaced.
		/// </summary>
		protected UI_SelectSkill_Icon cur_down;
		protected Squad cur_squad;
		/// <summary>
		/// Start time of the current choice, used to delay auto-selection by 0.1 s.
		/// </summary>
		protected float select_begin_time;
		/// <summary>
		/// Last turn count written to the labels; labels are rewritten only when FieldControl
		/// reports a different value.
		/// </summary>
		protected int last_battle_turn;
		/// <summary>
		/// Monster whose tooltip is shown by the current touch; the tooltip is hidden on touch up.
		/// </summary>
		protected FieldMonster cur_down_monster;

		//--------------------------------------------
		// friend skill
		//--------------------------------------------
		protected PlayerCharacter friend_pc;
		/// <summary>
		/// Friend PC skill objects; friend_skills holds references into these, and the
		/// default-skill fallback looks up skills here.
		/// </summary>
		protected PcSkillActive friend_pc_skill_active;
		protected PcSkillSelected friend_pc_skill_selected;
		protected Guardian friend_guardian;
		protected SkillActive[] friend_skills;
		protected SkillActive reserved_friend_skill;
		/// <summary>
		/// True from SetupSkills until the first friend guardian skill is picked; that first pick
		/// rests the other guardian skills.
		/// </summary>
		protected bool first_select_friend_guardian_skill = false;
		protected bool first_select_friend_pc_skill = false;
		/// <summary>
		/// Round-robin cursor into friend_skills, used only when there is no friend PC.
		/// </summary>
		protected int last_selected_friend_skill_index = 0;

        /// <summary>
        /// Built by SetupOpponentSkills: PC skills first, where index 0 is the opponent class
        /// default when it was found, then the active guardian skills.
        /// </summary>
        protected SkillActive[] opponent_skills;

		//============================================
		//  Init / Discard
		//============================================
		public virtual void InitSingleton ()
		{
			// Sets the singleton before anything else and keeps the panel hidden until Show.
			instance = this;

			// 화면 끄기
			gameObject.SetActive(false);

			// 돌아가기 버튼 콜백
			btn_exit.SetCallback(gameObject, "OnBtnExit");

			// The tooltip starts hidden; the skill board starts visible, since selection has not
			// begun.
			skill_tip.gameObject.SetActive(false);
			skill_board.gameObject.SetActive(true);

			monster_tip.gameObject.SetActive(false);
		}
		/// <summary>
		/// Clears the singleton so callers that check for null do not reach a destroyed panel.
		/// </summary>
		public virtual void OnDestroy()
		{
			instance = null;
		}

		public void DiscardResources ()
		{
		}

		//============================================
		//  Show / Hide
		//============================================
		public virtual void Show (bool reset_skill_cooltime)
		{
			//--------------------------------------------
			// turn count
			//--------------------------------------------
			acc_turn_count.gameObject.SetActive(VersionConfig.IsPatchApplied("stage_trophy"));
			// Resets the accumulated turn text to "0" on every Show, before any turn change
			// rewrites it.
			acc_turn_count.SetText(MultiLangTable.GetString("STAGE_BATTLE_ACCUMULATE_TURN_COUNT", "0"));

			//--------------------------------------------
			// skills
			//--------------------------------------------
			// fetch infos
			cur_pc = GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter();
			// SetupSkills reads cur_pc, pc_skills and pc_skill_selected, so these must be cached
			// before it is called below.
			pc_skills = cur_pc.GetSkillActive();
			pc_skill_selected = cur_pc.GetSkillSelected();

			// A missing leader guardian hides the type frame instead of leaving the previous
			// texture.
			if(cur_pc.GetLeaderGuardian() != null) {
                type_icon.gameObject.SetActive(true);
                type_icon.SetTexture(Guardian.GetGuardianTypeFrame(cur_pc.GetLeaderGuardian().GetGuardianType()), AssetType.etc);            
			} else {
				type_icon.gameObject.SetActive(false);
			}

            // Rebuilds all icons; in PVP the opponent list is rebuilt right after it.
            SetupSkills(reset_skill_cooltime);
            if(FieldControl.instance.GetBattleMode() == FieldBattleMode.PVP) {
                SetupOpponentSkills();
            }

            // Skips the texture when the mode index is past the end of mode_texs.
            int mode_index = FieldControl.instance.GetBattleModeIndex();
			if(mode_index < mode_texs.Length) {
				stage_image.SetTexture(mode_texs[mode_index]);
			}

            // 도전 UI
			if(FieldControl.instance.GetBattleContext().battle_mode == FieldBattleMode.Challenge) {
                // The challenge board is shown only in Challenge mode and hidden otherwise.
                challenge_board.gameObject.SetActive(true);
            }
            else {
                challenge_board.gameObject.SetActive(false);
            }


			// Only a hidden panel re-enables exit and fades in; calling Show while the panel is
			// visible just refreshes its content.
			if(gameObject.activeSelf == false) 
			{
				btn_exit.btn_enable = true;

				gameObject.SetActive(true);
				FadeIn();
			}

			//--------------------------------------------
			// debug
			//--------------------------------------------
			btn_auto_select.gameObject.SetActive(false);
			// This toggle and the auto-select button above are hidden on every Show.
			btn_speed_x2.gameObject.SetActive(false);

			// Tells the battle environment panel to start applying its settings, when that panel
			// exists.
			if(UI_SelectBattleEnv.instance !=null)
			{
				// 가속ON
				UI_SelectBattleEnv.instance.ApplyStart = true;
			}

			// In the editor only, moves the debug state panel under this panel's parent and places
			// it at that parent's origin.
			if (Application.isEditor) 
			{
				UI_DebugState.instance.Show();
				UI_DebugState.instance.gameObject.transform.parent = this.transform.parent;
				UI_DebugState.instance.transform.localPosition = Vector3.zero;
				UI_DebugState.instance.transform.localRotation = Quaternion.identity;
            }

            // Series effects start off; RefreshSeriesState turns the right one on.
            effect_series_star.gameObject.SetActive(false);
            effect_series_moon.gameObject.SetActive(false);
            effect_series_sun.gameObject.SetActive(false);

			// Class is 1-based: for example, Class 1 uses tex_pc[0].
			pc_image.SetTexture(tex_pc[cur_pc.Class - 1]);
        }
		public void Hide()
		{
			// Fades out the leave-field popup too, if it is open, so it does not stay over the
			// field.
			if(UI_Popup.instance.gameObject.activeSelf && UI_Popup.instance.leave_field_popup)
				UI_Popup.instance.FadeOut();

            // Deactivation happens later, in OnFadeEnd, once the fade-out finishes.
            FadeOut();
		}
		/// <summary>
		/// Fade completion callback; a finished fade-in leaves the panel active.
		/// </summary>
		private void OnFadeEnd(bool is_fade_out)
		{
			if(is_fade_out)
			{
				gameObject.SetActive(false);
			}
		}

        // 대결일때 상대방 타입
        public virtual void SetupOpponentSkills()
        {
            // Builds opponent_skills from the PVP battle context, mirroring SetupSkills without
            // any icons.
            PlayerCharacter opp_pc = FieldControl.instance.GetBattleContext().pvp_opponent_pc_data;
            Guardian[] opp_g = FieldControl.instance.GetBattleContext().pvp_opponent_guardians;
            int[] def_skills = SkillConst.GetDefaultSkills();
            // The default skill is picked by the opponent's 1-based Class.
            int def_skill = def_skills[opp_pc.Class - 1];

            List<SkillActive> skills = new List<SkillActive>();

            // Only deck entries 1 and 2 are read; entry 0 is replaced by the class default skill.
            long[] deck = opp_pc.GetSkillSelected().GetDeck().ToArray();
            
            // 3개는 PC스킬
            for(int i=0; i<3 ;i++)
            {
                SkillActive skill = null;
                // A skill that is not found is logged and left out, so the indices of later
                // entries shift down.
                if(i == 0) // default
                {
                    skill = opp_pc.GetSkillActive().FindSkill(def_skill);
                    if(skill == null) {
                        Debug.LogError("no default skill : " + def_skill);
                    }
                }
                else
                {
                    skill = opp_pc.GetSkillActive().FindSkill((int)deck[i]);
                    if(skill == null) {
                        Debug.LogError("no pc skill : " + (int)deck[i]);
                    }
                }

                if(skill != null) {
                    skills.Add(skill);
                }
            }

            // 나머지는 가디언 스킬
            for(int i=0; i<opp_g.Length; i++)
            {
                // Empty guardian slots are skipped.
                Guardian g = opp_g[i];
                if(g == null) {
                    continue;
                }

                for(int skill_slot = 1; skill_slot <= 3; skill_slot++)
                {
                    // Only the leader (index 0) offers skill slot 1, so the leader gives up to
                    // three skills and each other guardian up to two.
                    if(skill_slot == 1 && i != 0) { // 자기 리더 가디언의 1번만 허용
                        continue;
                    }

                    SkillActive skill = g.GetSkill(skill_slot);
                    if(skill == null) {
                        continue;
                    }
                    // Passive skills are left out here, which the player's own guardian icons do
                    // not do.
                    if(skill.IsPassive()) {
                        continue;
                    }
                    skills.Add(skill);
                }

            }

            // Order matters: AutoSelectActiveSkill_Opponent skips index 0, and
            // _ProcessOpponentSelect falls back to it.
            opponent_skills = skills.ToArray();

            // 마이 스킬 쿨타임 초기화!
            foreach(SkillActive skill in opponent_skills)
            {
                // Each collected opponent skill gets ResetCoolTime(true) before the match starts.
                skill.ResetCoolTime(true);
            }
        }
		//============================================
		//  Setup Skill
		//============================================
		public virtual void SetupSkills(bool reset_skill_cool_time)
		{
			//--------------------------------------------
			// 스킬 쿨타임 등 상태 초기화
			//--------------------------------------------
			if(cur_down != null)
			{
				// Releases a held icon and its tooltip before icons is rebuilt, so no pressed
				// state is left on icons that may be reassigned.
				SkillIcon_OnUp(cur_down);
				HideToolTip();
				cur_down = null;
			}

			// Any earlier choice is cleared; a new one comes only from the next selection.
			selected_skill = null;

			// get default skill
			int[] def_skills = SkillConst.GetDefaultSkills();
			// Class is 1-based, as in SetupOpponentSkills.
			int def_skill = def_skills[cur_pc.Class - 1];
			// Entries 1 and 2 fill pc_icons[1] and pc_icons[2].
			long[] pc_deck = pc_skill_selected.GetDeck().ToArray();

			if(FieldControl.instance.GetBattleMode() == FieldBattleMode.PVP) {
				pc_deck = pc_skill_selected.GetDeck().ToArray();
			}

			// setup pc skill icon
			List<UI_SelectSkill_Icon> icon_list = new List<UI_SelectSkill_Icon>();
			for (int i = 0; i < 3; ++i)	// [0]: default skill, [1,2]: pc_skills
			{
				SkillActive pc_skill = null;
				if(i == 0)	// default
				{
					pc_skill = pc_skills.FindSkill(def_skill);
					if(pc_skill == null) {
						Debug.LogError("no default skill : " + def_skill);
					}
				}
				else
				{
					// A deck skill that is not found hides its icon and leaves it out of icons.
					pc_skill = pc_skills.FindSkill((int)pc_deck[i]);
				}

				if(pc_skill != null) {
					pc_icons[i].gameObject.SetActive(true);
					pc_icons[i].Setup(pc_skill);
					icon_list.Add(pc_icons[i]);
				} else {
					pc_icons[i].gameObject.SetActive(false);
				}

			}

			// setup guardian skill icon
			long[] g_deck = cur_pc.GetGuardians();
			// In PVP the guardian list comes from the skill selection instead of the character.
			if(FieldControl.instance.GetBattleMode() == FieldBattleMode.PVP) {
				g_deck = pc_skill_selected.GetGuardians().ToArray();
			}

			// Empty deck slots come back as null entries, which hide that slot's panel and icons.
			Guardian[] guardians = UserGuardianSlot.instance.GetListFromDeck(g_deck);
			for (int i = 0; i < guardians.Length && i<g_infos.Length; ++i)
			{

				// Defaults to g1_icons; the switch below chooses the set for slots 0 to 2.
				UI_SelectSkill_Icon[] g_skill_icons = g1_icons;
				Guardian g = guardians[i];

				switch(i)
				{
				case 0: g_skill_icons = g1_icons; break;
				case 1: g_skill_icons = g2_icons; break;
				case 2: g_skill_icons = g3_icons; break;
				}

				// 가디언이 없는 슬롯에 대해서 아이콘들을 숨김.
				if(g == null) 
				{
					// Empty slot: hides the info panel and every icon, and counts them all as
					// hidden.
					g_infos[i].gameObject.SetActive(false);

					foreach(UI_SelectSkill_Icon icon in g_skill_icons) {
						icon.gameObject.SetActive(false);
					}

					g_icon_hidden_counts[i] = g_skill_icons.Length;
				} 
				else 
				{
					// icon setup
					g_infos[i].gameObject.SetActive(true);
					// Turns all icons on first; any icon not filled below is turned off again.
					foreach(UI_SelectSkill_Icon icon in g_skill_icons) {
						icon.gameObject.SetActive(true);
					}
					g_infos[i].Setup(g);

					// skill_count packs skills to the front: a non-guardian-leader with only skill
					// slot 3 fills icon [0], since a null slot 2 does not advance the index.
					int skill_count = 0;
					for(int skill_slot = 1; skill_slot <= 3; skill_slot++) 
					{
						// 자기 리더 가디언의 1번만 허용
						if(skill_slot == 1 && i != 0) {
							continue;
						}

						SkillActive skill = g.GetSkill(skill_slot);
						if(skill == null) {
							g_skill_icons[skill_count].gameObject.SetActive(false);
							continue;
						}

						// Passive guardian skills still get icons; they are filtered out later,
						// when a skill is picked.
						g_skill_icons[skill_count].gameObject.SetActive(true);
						g_skill_icons[skill_count].Setup(g,skill);
						icon_list.Add(g_skill_icons[skill_count]);

						skill_count++;
					}

					// 여유로 만들어놓은 OBJ는 숨김.
					for(int n = skill_count; n < g_skill_icons.Length; n++) {
						g_skill_icons[n].gameObject.SetActive(false);
					}

					// Recounted from the icons' active state: for example, a non-leader with two
					// skills and three icons records 1.
					g_icon_hidden_counts[i] = 0;
					// 숨김 횟수 기록
					for(int n = 0; n < g_skill_icons.Length; n++) {
						if(!g_skill_icons[n].gameObject.activeSelf) {
							g_icon_hidden_counts[i]++;
						}
					}
				}
			}

			// 2nd: 친구신청한 유저의 스킬
			// setup friend pc/guardian skill icon
			friend_pc = FieldControl.instance.GetFriendPCData();
			friend_guardian = FieldControl.instance.GetFriendGuardianData();
			List<SkillActive> friend_skill_list = new List<SkillActive>();
			
			friend_skills = null;
			// With no friend data, friend_skills stays null, so AutoSelectNextSkill_Friend returns
			// at once.
			if(friend_pc == null && friend_guardian == null) 
			{
				friend_board.gameObject.SetActive(false);
			}
			else
			{
				friend_board.gameObject.SetActive(true);

				// guardian
				if(friend_guardian != null) {
					// The friend guardian adds only its non-passive skills from slots 1 to 3, each
					// rested with ResetCoolTime(true); only fg_icon itself joins icons.
					fg_icon.gameObject.SetActive(true);
					fg_icon.Setup_FriendGuardian(friend_guardian);
					
					for(int skill_slot = 1; skill_slot <= 3; skill_slot++) {
						SkillActive skill = friend_guardian.GetSkill(skill_slot);
						if(skill == null) {
							continue;
						}
						if(skill.IsPassive()) {
							continue;
						}
						skill.ResetCoolTime(true);
						friend_skill_list.Add(skill);
					}
					icon_list.Add(fg_icon);
				}
				else {
					fg_icon.gameObject.SetActive(false);
				}

				// pc
				if(friend_pc != null) {
					// Reads friend deck indices 1 to 3, so the friend deck needs at least four
					// entries; found skills are rested and added.
					fpc_icon.gameObject.SetActive(true);
					fpc_icon.Setup_FriendPC(friend_pc);

					friend_pc_skill_active = friend_pc.GetSkillActive();
					friend_pc_skill_selected = friend_pc.GetSkillSelected();

					pc_deck = friend_pc_skill_selected.GetDeck().ToArray();
					
					for(int skill_slot = 1; skill_slot <= 3; skill_slot++)
					{
						SkillActive skill = friend_pc_skill_active.FindSkill((int)pc_deck[skill_slot]);
						if(skill != null) {
							skill.ResetCoolTime(true);
							friend_skill_list.Add(skill);
						}
					}
					icon_list.Add(fpc_icon);
				}
				else {
					fpc_icon.gameObject.SetActive(false);
				}

				// setup friend skill list
				friend_skills = friend_skill_list.ToArray();
				first_select_friend_guardian_skill = true;
				first_select_friend_pc_skill = true;
				last_selected_friend_skill_index = 0;

				AutoSelectNextSkill_Friend();
			}


			// icon set completion!
			icons = icon_list.ToArray();
			// Layout runs on every rebuild, because the number of visible icons varies.
			RearrangeSkillIcons();

			// skill icon 쿨타임 초기화 (덱변경이나, 업적 등록시 False)
			if(reset_skill_cool_time)
			{
				// slot_index is numbered from 1 only when the flag is set, so the default icon
				// gets 1, which auto-selection skips; otherwise earlier indices stay. Friend icons
				// get numbers, but their cooldowns are not reset here.
				int slot_index = 1;
                foreach(UI_SelectSkill_Icon icon in icons)
                {
					icon.slot_index = slot_index;
					slot_index++;

					if(icon.pc_skill != null && !icon.is_friend) {
						icon.pc_skill.ResetCoolTime(true);
					}
                }
			}
		}
		/// <summary>
		/// Places the non-friend icons edge to edge from x = 0 and then centres the row: widths
		/// 100, 100 and 80 give centres 50, 150 and 240, a total of 280, and a root at -140.
		/// </summary>
		protected void RearrangeSkillIcons()
		{
			float cur_x_size = 0f;
			float total_x_size = 0f;

			foreach(UI_SelectSkill_Icon icon in icons)
			{
				if(icon.is_friend) {
					continue;
				}

				cur_x_size += (icon.GetLocalWidth()/2f);
				icon.transform.localPosition = new Vector3(cur_x_size,0f,0f);
				cur_x_size += (icon.GetLocalWidth()/2f);

				total_x_size += icon.GetLocalWidth();

            }

			icon_root.transform.localPosition = new Vector3(-total_x_size/2f,0f,0f);
        }
		//============================================
		//  Select Skill
		//============================================
		protected void SkillIcon_OnDown(UI_SelectSkill_Icon sel_icon)
		{
			// Presses the icon and any other icons holding the same SkillActive object, with at
			// most three icons in all.
			int same_icon_count = 1; // sel_icon 포함
			
			sel_icon.OnDown();

			foreach(UI_SelectSkill_Icon icon in icons)
			{
				if(icon == sel_icon) 
					continue;

				if(icon.pc_skill != sel_icon.pc_skill) 
					continue;
				
				icon.OnDown();
				same_icon_count++;

				// 아이콘은 총3개라서. 제한
				if(same_icon_count >= 3) 
					break;
			}
		}
		/// <summary>
		/// Releases the same group that SkillIcon_OnDown pressed, using the same match rule and the
		/// same limit of three.
		/// </summary>
		protected void SkillIcon_OnUp(UI_SelectSkill_Icon sel_icon)
		{
			int same_icon_count = 1; // sel_icon 포함
			
			sel_icon.OnUp();
			
			foreach(UI_SelectSkill_Icon icon in icons)
			{
				if(icon == sel_icon) 
					continue;
				
				if(icon.pc_skill != sel_icon.pc_skill) 
					continue;
				
				icon.OnUp();
				same_icon_count++;
				
				// 아이콘은 총3개라서. 제한
				if(same_icon_count >= 3) 
					break;
			}
		}

		/// <summary>
		/// Gathers ready, enabled, active, non-friend, non-default skills, scores them, sorts them
		/// with CompareActiveSkill (lowest priority first) and returns the first that is not a
		/// wasted heal; it returns null when none qualify.
		/// </summary>
		private UI_SelectSkill_Icon AutoSelectActiveSkill()
		{
			List<AutoSelectSkillData> candidates = new List<AutoSelectSkillData>();

			//-------------------------------------
			// 후보 쿼리
			//-------------------------------------
			foreach(UI_SelectSkill_Icon icon in icons)
			{
				// 첫번째는 디폴트 스킬이므로 제외
				if(icon.slot_index == 1)
					continue;

				// 친구 스킬은 제외
				if(icon.is_friend) 
					continue;

				// 자동 스킬 선택은 Active 스킬 중에서만.
				if(icon.pc_skill.IsPassive())
					continue;

				// 가디언 진화 안한 슬롯는 무시
				if(VersionConfig.IsPatchApplied("guardian_evolve")) {
					// With the "guardian_evolve" patch applied, disabled skills are skipped.
					if(icon.pc_skill.IsEnabled() == false) {
						continue;
					}
				}

				// 쿨타임 돌아온 스킬만.
				if(icon.pc_skill.GetRemainCoolTime() > 0)
					continue;

				// 스킬 정보 추출
				AutoSelectSkillData skill_info = null;

				// PVP 모드일 때
				if(FieldControl.instance.GetBattleMode() == FieldBattleMode.PVP) {
					// In PVP the simulated target is the opponent PC's data; otherwise it is the
					// current target monster.
					skill_info = new AutoSelectSkillData(icon.pc_skill.GetSkillOwner(),icon.pc_skill, FieldControl.instance.GetOpponentPC().char_data, icon, icon.slot_index);	
				} else {
					skill_info = new AutoSelectSkillData(icon.pc_skill.GetSkillOwner(),icon.pc_skill, FieldControl.instance.GetTargetMonster().GetBattleMonsterInfo(), icon, icon.slot_index);
				}

				// 후보에 등록
				candidates.Add(skill_info);
			}

			// 우선순위로 정렬
			candidates.Sort( new CompareActiveSkill());

			// 후보가 없음
			if(candidates.Count <= 0)
				return null;

			//--------------------------------------
			// 낭비되는 힐 스킬은 제외시킴
			//-------------------------------------
			foreach(AutoSelectSkillData skill in candidates)
			{
				// 낭비되는 힐 스킬은 제외
				if(skill.heal_skill_wasted) 
					continue;

				// 첫째걸 리턴해줌.
				return skill.icon;
			}


			// Reached when every candidate was a wasted heal.
			return null;
		}
		/// <summary>
		/// Waits 0.1 s after Start_SelectBegin, then picks a skill and closes the choice.
		/// </summary>
		private void Process_AutoSelectSkill()
		{
			// 대기시간 -.-
			if(Time.time < select_begin_time + 0.1f)
			{
				return;
			}

			//--------------------------------------------
			// 초기화 안된 경우
			//--------------------------------------------
			if(icons == null || icons.Length <=0)
			{
				return;
			}

			//--------------------------------------------
			// 스킬 자동 선택
			//--------------------------------------------
			selected_skill = AutoSelectActiveSkill();

			// error handling
			if(selected_skill == null)
			{
				// Falls back to icons[0], the default skill icon whenever that skill was found.
				selected_skill = icons[0];
			}
			// Clears select_icon_enabled, so this runs once per choice.
			Start_SelectEnd();

		}

		/// <summary>
		/// Auto-selection runs first; touch handling still runs afterwards, for tooltips and
		/// targeting.
		/// </summary>
		private void Process_SelectSkill()
		{
			//--------------------------------------------
			// 자동 스킬 선택 모드!
			//--------------------------------------------
			if(auto_select_skill && select_icon_enabled)
			{
				Process_AutoSelectSkill();
			}


			//--------------------------------------------
			// 스킬 선택 가지고 오기
			//--------------------------------------------
			if(InputModule.layer != 0)
			{
				// While another input layer is active, a held icon is released and all touches are
				// ignored.
				if(cur_down != null)
				{
					SkillIcon_OnUp(cur_down);
					cur_down = null;
				}
				return;
			}

			//--------------------------------------------
			// Down S
			//--------------------------------------------
			TouchData touch_down = InputModule.SingleTouchDown ();

			// On touch down: clears the monster tooltip state, releases any leftover press, then
			// tests for an icon, and only if no icon was hit, tests for monsters.
			if(touch_down != null)
			{
				cur_down_monster = null;

				// 혹시모를 고아 down 처리 
				if(cur_down != null)
				{
					SkillIcon_OnUp(cur_down);
					cur_down = null;
				}

				// 아이콘을 눌렀는지..
				cur_down = TouchSkillIcon(touch_down);

				// 어떤 아이콘을 누른거다!!
				if(cur_down != null)
				{
					SkillIcon_OnDown(cur_down);
					ShowToolTip(cur_down);
				}
				else if(FieldControl.instance.GetSquad() != null)
				{
					//--------------------------------------------
					// 몬스터 체력바 툴팁
					//--------------------------------------------
					Collider col = InputModule.HitCollider(touch_down.pos);

					Squad squad = FieldControl.instance.GetSquad();
					// Matches a living monster by collider; the target changes even when Show
					// returns false and no tooltip is tracked.
					foreach(FieldMonster fm in squad.monsters)
					{
						if(fm.IsDead())
							continue;

						if(fm.collider == col)
						{
							// Toolip
							if(monster_tip.Show(fm))
							{
								// 툴팁 표시 중인 몬스터
								cur_down_monster = fm;
							}

							// 몬스터 타겟팅 변경
							FieldControl.instance.ChangeTargetMonster(fm);

							break;
						}
					}
				}
			}

			//--------------------------------------------
			// Move S
			//--------------------------------------------
			TouchData touch_move = InputModule.SingleTouchMove ();
			// Dragging matters only while an icon is held: moving onto another icon moves the
			// press there, and moving onto nothing keeps the current press.
			if(touch_move != null)
			{
				if(cur_down != null)
				{
					UI_SelectSkill_Icon new_down = TouchSkillIcon(touch_move);
					if(new_down != null)
					{
						if(new_down != cur_down)
						{
							if(cur_down != null)
							{
								SkillIcon_OnUp(cur_down);
								cur_down = null;
							}

							cur_down = new_down;
							SkillIcon_OnDown(cur_down);
							ShowToolTip(cur_down);
						}
					}
				}
			}

			//--------------------------------------------
			// up
			//--------------------------------------------
			TouchData touch_up = InputModule.SingleTouchUp ();
			// The choice is the icon under the release point, not the pressed one: pressing A,
			// sliding off and releasing on empty space selects nothing.
			if(touch_up != null)
			{
				//몬스터 체력바 툴팁
				if(cur_down_monster != null)
				{
					monster_tip.Hide();
					cur_down_monster = null;
				}

				// 고아 처리
				if(cur_down != null)
				{
					SkillIcon_OnUp(cur_down);

					// 저장             
					cur_down = null;

					UI_SelectSkill_Icon up = TouchSkillIcon(touch_up);
					HideToolTip();

					// Manual choice needs selection to be open, auto mode to be off, and
					// CanSelectSkillIcon to pass.
					if(select_icon_enabled && auto_select_skill == false && CanSelectSkillIcon(up))
					{
						selected_skill = up;

						// 스킬 사용 (순서보장됨)
						Start_SelectEnd();
					}
				}

			}
		}
        /// <summary>
        /// Rejects a null icon, an icon with no skill, passive skills, skills still cooling down,
        /// and friend icons, in that order.
        /// </summary>
        public bool CanSelectSkillIcon(UI_SelectSkill_Icon i)
        {
            if(i == null) {
                return false;
            }

            if(i.pc_skill == null) {
                return false;
            }

            if(i.pc_skill.IsPassive()) {
                return false;
            }

            if(i.pc_skill.IsCoolTimeOver() == false) {
                return false;
            }

            if(i.is_friend) {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Returns the first icon whose collider was hit, or null when nothing was hit or icons is
        /// not built yet.
        /// </summary>
        private UI_SelectSkill_Icon TouchSkillIcon(TouchData touch)
		{
			// 검출된 콜라이더 정보 수집
			Collider col = InputModule.HitCollider (touch.pos);
            if (col == null)
            {
                return null;
            }

            if(icons == null) {
                return null;
            }

            foreach(UI_SelectSkill_Icon i in icons) {
                if(i.col == col) {
                    return i;
                }
            }

            return null;
		}

        /// <summary>
        /// Against a monster: the current character's HpSeries is compared with the monster's
        /// HpSeries, and a positive result lights the effect for series 1, 2 or 3. Any other series
        /// value lights nothing.
        /// </summary>
        public void RefreshSeriesState(BattleMonsterInfo bmi)
        {
            // 시리즈 효과 초기화
            effect_series_star.gameObject.SetActive(false);
            effect_series_moon.gameObject.SetActive(false);
            effect_series_sun.gameObject.SetActive(false);

            int result = BattleSeriesComparer.Compare(cur_pc.HpSeries, bmi.HpSeries);
            if(result > 0)
            {
                if (cur_pc.HpSeries == 1)
                {
                    effect_series_star.gameObject.SetActive(true);
                }
                else if (cur_pc.HpSeries == 2)
                {
                    effect_series_moon.gameObject.SetActive(true);
                }
                else if (cur_pc.HpSeries == 3)
                {
                    effect_series_sun.gameObject.SetActive(true);
                }
            }

            // 가디언
            foreach(UI_SelectSkill_GuardianInfo gi in g_infos)
            {
                if(gi != null)
                {
                    gi.effect_series_star.gameObject.SetActive(false);
                    gi.effect_series_moon.gameObject.SetActive(false);
                    gi.effect_series_sun.gameObject.SetActive(false);

                    if(gi.guardian != null)
                    {
                        // Guardians use their ShieldSeries; a win also shows the passive buff
                        // effect, a tie or loss hides it, and a panel with no guardian keeps its
                        // buff state.
                        int g_result = BattleSeriesComparer.Compare(gi.guardian.ShieldSeries, bmi.HpSeries);
                        if (g_result > 0)
                        {
                            if (gi.guardian.ShieldSeries == 1)
                            {
                                gi.effect_series_star.gameObject.SetActive(true);
                            }
                            else if (gi.guardian.ShieldSeries == 2)
                            {
                                gi.effect_series_moon.gameObject.SetActive(true);
                            }
                            else if (gi.guardian.ShieldSeries == 3)
                            {
                                gi.effect_series_sun.gameObject.SetActive(true);
                            }

                            gi.effect_passive_buff.gameObject.SetActive(true);
                        }
                        else if(g_result < 0)
                        {
                            gi.effect_passive_buff.gameObject.SetActive(false);
                        }
                        else
                        {
                            gi.effect_passive_buff.gameObject.SetActive(false);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Against a PC: the opponent's ShieldSeries is used while its Shield is above 0, and its
        /// HpSeries otherwise. For example, Shield 50 compares shields, and Shield 0 compares HP
        /// series.
        /// </summary>
        public void RefreshSeriesState(PlayerCharacter pc_data)
        {
            // 시리즈 효과 초기화
            effect_series_star.gameObject.SetActive(false);
            effect_series_moon.gameObject.SetActive(false);
            effect_series_sun.gameObject.SetActive(false);

            int result = 0;
            if(pc_data.Shield > 0)
            {
                result = BattleSeriesComparer.Compare(cur_pc.HpSeries, pc_data.ShieldSeries);
            }
            else
            {
                result = BattleSeriesComparer.Compare(cur_pc.HpSeries, pc_data.HpSeries);
            }

            if(result > 0)
            {
                if (cur_pc.HpSeries == 1)
                {
                    effect_series_star.gameObject.SetActive(true);
                }
                else if (cur_pc.HpSeries == 2)
                {
                    effect_series_moon.gameObject.SetActive(true);
                }
                else if (cur_pc.HpSeries == 3)
                {
                    effect_series_sun.gameObject.SetActive(true);
                }
            }

            // 가디언
            foreach(UI_SelectSkill_GuardianInfo gi in g_infos)
            {
                if(gi != null)
                {
                    gi.effect_series_star.gameObject.SetActive(false);
                    gi.effect_series_moon.gameObject.SetActive(false);
                    gi.effect_series_sun.gameObject.SetActive(false);

                    if(gi.guardian != null)
                    {
                        int g_result = 0;
                        if(pc_data.Shield > 0)
                        {
                            // Guardians follow the same shield-or-HP rule for the opponent side,
                            // always using their own ShieldSeries.
                            g_result = BattleSeriesComparer.Compare(gi.guardian.ShieldSeries, pc_data.ShieldSeries);
                        }
                        else
                        {
                            g_result = BattleSeriesComparer.Compare(gi.guardian.ShieldSeries, pc_data.HpSeries);
                        }

                        if (g_result > 0)
                        {
                            if (gi.guardian.ShieldSeries == 1)
                            {
                                gi.effect_series_star.gameObject.SetActive(true);
                            }
                            else if (gi.guardian.ShieldSeries == 2)
                            {
                                gi.effect_series_moon.gameObject.SetActive(true);
                            }
                            else if (gi.guardian.ShieldSeries == 3)
                            {
                                gi.effect_series_sun.gameObject.SetActive(true);
                            }

                            gi.effect_passive_buff.gameObject.SetActive(true);
                        }
                        else if(g_result < 0)
                        {
                            gi.effect_passive_buff.gameObject.SetActive(false);
                        }
                        else
                        {
                            gi.effect_passive_buff.gameObject.SetActive(false);
                        }
                    }
                }
            }

        }
        private void ShowToolTip(UI_SelectSkill_Icon skill_icon)
		{
			skill_tip.Show(skill_icon);
		}
        /// <summary>
        /// SendMessage with DontRequireReceiver raises no error if no component on the tooltip
        /// handles "Hide".
        /// </summary>
        protected void HideToolTip()
		{
			skill_tip.SendMessage("Hide", SendMessageOptions.DontRequireReceiver);
		}


        //============================================
        //  Update
        //============================================
        public override void Update()
		{
			// Base update first, then input, then labels, so the labels show this frame's state.
			base.Update();

			Process_SelectSkill();

			//--------------------------------------------
			// UI
			//--------------------------------------------
			UpdateRemainCount();
			UpdateBattleTurnCount();
		}

		/// <summary>
		/// Opens a choice: enables the icons, starts the 0.1 s auto-select delay and fades the
		/// skill board out.
		/// </summary>
		public void Start_SelectBegin()
		{
			select_icon_enabled = true;
			BaseControl.EnableControl(icon_root,select_icon_enabled);
			select_begin_time = Time.time;

			skill_board.FadeOut();
		}
		/// <summary>
		/// Icons are disabled before FieldControl.End_SelectSkill runs, so neither the release path
		/// nor auto mode can choose again until Start_SelectBegin.
		/// </summary>
		public void Start_SelectEnd()
		{
			select_icon_enabled = false;
			BaseControl.EnableControl(icon_root,select_icon_enabled);

			FieldControl.instance.End_SelectSkill();
			skill_board.FadeIn();
		}

		public Guardian GetSelectedGuardian()
		{
			return selected_skill.guardian;
		}
		public SkillActive GetSelectedSkill()
		{
			return selected_skill.pc_skill;
		}

		/// <summary>
		/// Updates the icon's use state; when bBegin is false, the used skill's cooldown is reset
		/// and, if requested, every other non-friend icon with a skill advances one turn.
		/// </summary>
		public void SetUseSkill(UI_SelectSkill_Icon target_icon, bool bBegin, bool NoEffect, bool bUpdateCoolTurn)
		{
			target_icon.SetUse(bBegin,NoEffect);

			// 사용 후 쿨타임 관리
			if(bBegin == false)
			{
				target_icon.pc_skill.ResetCoolTime(false);

				if(bUpdateCoolTurn)
				{
					// 쿨타임 관리 (동일한 스킬의 경우 2개의 Icon 인스턴스가 존재하기 때문에 2개 쿨 타임 턴 갱신함)
					foreach(UI_SelectSkill_Icon icon in icons)
					{
						if(icon == target_icon) 
							continue;

						if(icon.pc_skill == null)
							continue;

						if(icon.is_friend)
							continue;

						icon.pc_skill.UpdateTurn();
					}
				}
			}
		}
		/// <summary>
		/// Applies to selected_skill and always advances the other icons' turns.
		/// </summary>
		public void SetUseSkill(bool bBegin, bool NoEffect)
		{
			SetUseSkill(selected_skill, bBegin, NoEffect, true);
		}
		/// <summary>
		/// Unlike SetUseSkill, friend icons are not skipped: every icon other than selected_skill
		/// that has a skill advances one turn.
		/// </summary>
		public void UpdateTurns()
		{
			// 쿨타임 관리 (동일한 스킬의 경우 2개의 Icon 인스턴스가 존재하기 때문에 2개 쿨 타임 턴 갱신함)
			foreach(UI_SelectSkill_Icon icon in icons)
			{
				if(icon == selected_skill) 
					continue;

				if(icon.pc_skill == null)
					continue;

				icon.pc_skill.UpdateTurn();
			}
		}

		/// <summary>
		/// While the tutorial panel is active, a locked-exit popup replaces the leave prompt.
		/// </summary>
		private void OnBtnExit(ButtonControl b)
		{
			// 튜토리얼 체크
			if(UI_Tutorial.instance.gameObject.activeSelf)
			{
				UI_Popup.Spawn_BattleExitLocked_Tutorial();
			}
			else
			{
				UI_Popup.Spawn_LeaveField();
			}
		}

		//============================================
		//  Update UI
		//============================================
		private void UpdateRemainCount()
		{
			// Rewrites the stage text only when the squad reference changes, and never while the
			// squad is null.
			bool bChanged = false;

			if(FieldControl.instance.GetSquad() != cur_squad)
			{
				cur_squad = FieldControl.instance.GetSquad();
				bChanged = true;
			}
			if(cur_squad == null) return;
			if(bChanged == false) return;

			//--------------------------------------------
			// Text UI Update
			//--------------------------------------------
			stage_text.SetText(MultiLangTable.GetString("BATTLE_UI_BATTLE_COUNT", FieldControl.instance.GetCurSequenceIndex(), FieldControl.instance.GetSequenceCount()));
		}

		private void UpdateBattleTurnCount()
		{
			// Starts from 0, so the labels are untouched until the turn count first differs from
			// 0.
			if(FieldControl.instance.GetBattleTurnCount() != last_battle_turn)
			{
				last_battle_turn = FieldControl.instance.GetBattleTurnCount();
				turn_count.SetText(last_battle_turn.ToString());

				if(acc_turn_count != null)
				{
					// "N0" adds group separators without decimals: for example, 12345 becomes
					// "12,345" in an English culture.
					acc_turn_count.SetText(MultiLangTable.GetString("STAGE_BATTLE_ACCUMULATE_TURN_COUNT", FieldControl.instance.GetBattleTurnAllCount().ToString("N0")));
				}

				ani_controlboard.Play();
			}
		}

		//============================================
		//  Speed Up Time Service
		//============================================
		public void StartUpdateTimeService()
		{
			// Schedules the first countdown refresh one second from now.
			next_update_time = Time.time + 1.0f;

			// 이벤트 즉시 적용
			if(UI_SelectBattleEnv.instance != null)
			{
				// Applies the speed-up at once through the environment panel, when it exists.
				UI_SelectBattleEnv.instance.OnBtnSpeedUp(null);
			}
		}
		/// <summary>
		/// About once per second, shows the largest non-zero unit of time left until expired_date.
		/// For example, 1 day 3 hours shows the day format with "1", and 45 minutes shows "45".
		/// </summary>
		private void UpdateTimeService()
		{
			if(next_update_time > 0 && next_update_time < Time.time)
			{
				if(speedup_time_service == null)
				{
					remain_time_speed_up.gameObject.SetActive(false);
					next_update_time = 0;
					return;
				}

				DateTime expired_time = DateTime.Parse(speedup_time_service.expired_date);
				TimeSpan remain_time = expired_time - DateTime.UtcNow;

				// A positive time below one second has no whole unit, so the else branch below
				// ends double speed.
				if(remain_time.TotalSeconds > 0)
				{
					remain_time_speed_up.gameObject.SetActive(true);

					if(remain_time.Days > 0)
					{
						remain_time_speed_up.SetText(MultiLangTable.GetString("STAGE_EVENT_REMAIN_TIME_FORMAT_DAY", remain_time.Days.ToString()));
					}
					else if(remain_time.Hours > 0)
					{
						remain_time_speed_up.SetText(MultiLangTable.GetString("STAGE_EVENT_REMAIN_TIME_FORMAT_HOUR", remain_time.Hours.ToString()));
					}
					else if(remain_time.Minutes > 0)
					{
						remain_time_speed_up.SetText(MultiLangTable.GetString("STAGE_EVENT_REMAIN_TIME_FORMAT_MINUTE", remain_time.Minutes.ToString()));
					}
					else if(remain_time.Seconds > 0)
					{
						remain_time_speed_up.SetText(MultiLangTable.GetString("STAGE_EVENT_REMAIN_TIME_FORMAT_SECOND", remain_time.Seconds.ToString()));
					}
					// 우선 가속 종료 UI 껏다 켯다 하는 식으로 처리
					else
					{
						// Turns double speed off, shows texture index 1, hides the label and stops
						// polling.
						speed_up_x2 = false;
						effect_speed_2x.SetActive(false);
						image_speed_select.SetTexture(image_speed_select_texs[1]);
						remain_time_speed_up.gameObject.SetActive(false);
						next_update_time = 0f;
						return;
					}
				}
				else
				{
					remain_time_speed_up.gameObject.SetActive(false);
					next_update_time = 0f;
					return;
				}

				// Only the branches that show a unit reschedule the next refresh.
				next_update_time = Time.time + 1.0f;
			}
		}

		//============================================
		//  추가 기능
		//============================================
		public void SpawnEffect_AffectedPassiveSkills(HashSet<int> skills)
		{
			// Plays the affected effect on passive icons whose skill ID is in the set; active
			// icons are skipped.
			foreach(UI_SelectSkill_Icon icon in icons)
			{
				if(icon.pc_skill == null)
					continue;

				if(icon.pc_skill.IsPassive()==false) 
					continue;

				if(skills.Contains(icon.pc_skill.GetSkillID())) 
				{
					// 이펙트 발동
					icon.SpawnPassiveAffectedEffect();
				}
			}
		}
		//--------------------------------------------
		// friend skill
		//--------------------------------------------
		public void AutoSelectNextSkill_Friend()
		{
			// Does nothing without friend skills, or while a reservation (a type other than -1
			// plus a skill) is held.
			if(friend_skills == null || friend_skills.Length <= 0)
				return;

			if(this.reserved_friend_skill_type != -1 && this.reserved_friend_skill != null) 
				return;

			int selected_friend_skill_index = 0;
			SkillActive selected_friend_skill = null;

			//--------------------------------------------
			// find cool time minmum skill
			//--------------------------------------------
			if(friend_pc != null)
			{
				// With a friend PC, takes the friend skill with the lowest remaining cooldown,
				// guardian or PC, and the earliest one on ties. Cooldowns of [2, 0, 0] pick index
				// 1; if every cooldown is 100 or more, nothing is picked.
				int min_cool_time = 100;
				for(int i = 0; i < friend_skills.Length; i++)
				{
					SkillActive sa = friend_skills[i];
					if(sa.GetRemainCoolTime() < min_cool_time)
					{
						min_cool_time = sa.GetRemainCoolTime();
						selected_friend_skill = sa;
					}
				}
			}
			// only guardian
			else
			{
				//--------------------------------------------
				// select next skill
				//--------------------------------------------
				if(last_selected_friend_skill_index >= friend_skills.Length)
					last_selected_friend_skill_index = 0;

				selected_friend_skill_index = last_selected_friend_skill_index;
				selected_friend_skill = friend_skills[selected_friend_skill_index];
				
				if(first_select_friend_guardian_skill)
				{
					friend_skills[selected_friend_skill_index].ResetCoolTime(true);
				}
				else
				{
					friend_skills[selected_friend_skill_index].ResetCoolTime(false);
				}
				last_selected_friend_skill_index++;
			}

			if(selected_friend_skill == null)
			{
				return;
			}

			//--------------------------------------------
			// slot animation
			//--------------------------------------------
			if(first_select_friend_guardian_skill && selected_friend_skill.GetSkillOwner().GetType() == typeof(GarriNex.SandBox.Friends.FriendGuardian))
			{
				// The first friend guardian pick rests the other friend guardian skills with
				// ResetCoolTime(false); the flag then clears, so this happens once per
				// SetupSkills.
				first_select_friend_guardian_skill = false;
				
				foreach(SkillActive sa in friend_skills)
				{
					if(sa == selected_friend_skill) continue;
					if(sa.GetSkillOwner().GetType() != typeof(GarriNex.SandBox.Friends.FriendGuardian)) continue;
				
					sa.ResetCoolTime(false);
				}
			}

			// Same first-pick handling for friend PC skills; owner types are compared exactly, so
			// subclasses do not match.
			if(first_select_friend_pc_skill && selected_friend_skill.GetSkillOwner().GetType() == typeof(GarriNex.SandBox.PlayerCharacter))
			{
				first_select_friend_pc_skill = false;

				foreach(SkillActive sa in friend_skills)
				{
					if(sa == selected_friend_skill) continue;
					if(sa.GetSkillOwner().GetType() != typeof(GarriNex.SandBox.PlayerCharacter)) continue;
				
					sa.ResetCoolTime(false);
				}
			}
			
			//--------------------------------------------
			// icon control
			//--------------------------------------------
			if(selected_friend_skill.GetSkillOwner().GetType() == typeof(GarriNex.SandBox.Friends.FriendGuardian))
			{
				// A guardian skill shows on fg_icon with its cool overlay off and the PC overlay
				// on, and is reserved as type 1.
				fg_icon.ChangeSkill(selected_friend_skill);

				fg_icon.cool_image.gameObject.SetActive(false);
				fpc_icon.cool_image.gameObject.SetActive(true);

				reserved_friend_skill_type = 1;
				reserved_friend_skill = selected_friend_skill;
			}
			else if(selected_friend_skill.GetSkillOwner().GetType() == typeof(GarriNex.SandBox.PlayerCharacter))
			{
				// A PC skill is reserved as type 2. An owner of any other type leaves no
				// reservation.
				fpc_icon.ChangeSkill(selected_friend_skill);

				fg_icon.cool_image.gameObject.SetActive(true);
				fpc_icon.cool_image.gameObject.SetActive(false);

				reserved_friend_skill_type = 2;
				reserved_friend_skill = selected_friend_skill;
			}
		}

		/// <summary>
		/// Returns the reservation. If its skill is still cooling down, it is replaced by the
		/// friend PC class default skill (type 2); if that is not possible, the type becomes -1
		/// while skill still holds the cooled skill.
		/// </summary>
		public void GetReserved_FriendSkill(out int type, out SkillActive skill)
		{
			type = reserved_friend_skill_type;
			skill = reserved_friend_skill;

			// 쿨타임 중인 스킬 예외처리
			if(skill != null)
			{
				if(skill.GetRemainCoolTime() > 0)
				{
					// 친구 캐릭터가 있으면 기본 스킬로 대체
					if(friend_pc != null)
					{
						int[] def_skills = SkillConst.GetDefaultSkills();
						int def_skill = def_skills[friend_pc.Class - 1];
						SkillActive default_skill = friend_pc_skill_active.FindSkill(def_skill);

						// 기본 스킬로 변경
						if(default_skill != null) {
							skill = default_skill;
							type = 2;
							return;
						}
					}

					// 불발!
					type = -1;
				}
			}
		}

		/// <summary>
		/// Clearing the type alone is enough, because the guard in AutoSelectNextSkill_Friend needs
		/// both the type and the skill.
		/// </summary>
		public void CancelReserve_FriendSkill()
		{
			this.reserved_friend_skill_type = -1;
			AutoSelectNextSkill_Friend();
		}
		/// <summary>
		/// All friend turns advance before the used skill's cooldown is reset; in the other order,
		/// the just-used skill would lose a turn.
		/// </summary>
		public void EndUseReserved_FriendSkill()
		{
			//--------------------------------------------
			// update cooltime
			//--------------------------------------------
			UpdateTurn_FriendSkills();

			//--------------------------------------------
			// use skill
			//--------------------------------------------
			if(this.reserved_friend_skill_type != -1 && this.reserved_friend_skill != null) 
			{
				this.reserved_friend_skill.ResetCoolTime(false);
			}

			this.reserved_friend_skill_type = -1;

			//--------------------------------------------
			// Next select
			//--------------------------------------------
			AutoSelectNextSkill_Friend();
		}

		/// <summary>
		/// Each friend skill, reserved or not, advances one cooldown turn.
		/// </summary>
		public void UpdateTurn_FriendSkills()
		{
			//--------------------------------------------
			// update cool turn count
			//--------------------------------------------
			if(friend_skills != null)
			{
				foreach(SkillActive sa in friend_skills)
				{
					sa.UpdateTurn();
				}
			}
		}

		/// <summary>
		/// Returns the first icon with the ID, so shared skills resolve to the earliest icon; every
		/// icon must have a skill.
		/// </summary>
		public UI_SelectSkill_Icon FindSkillIcon(int skill_ref_id)
		{
			foreach(UI_SelectSkill_Icon icon in icons)
			{
				if(icon.pc_skill.GetSkillID() == skill_ref_id)
				{
					return icon;
				}
			}

			return null;
		}

        //--------------------------------------------
        // PVP Opponent Skill
        //--------------------------------------------
        public void Start_WaitOpponentSelect()
        {
            // Runs the opponent's choice as a coroutine on this panel, so it stops if the panel is
            // deactivated.
            StartCoroutine(_ProcessOpponentSelect());
        }
        public IEnumerator _ProcessOpponentSelect()
        {
            // A 0.1 s pause before choosing, matching the player's auto-select delay.
            yield return new WaitForSeconds(0.1f);

			SkillActive op_skill = AutoSelectActiveSkill_Opponent();

			// Falls back to opponent_skills[0], which is the default skill when it was found.
			if(op_skill == null) {
				op_skill = opponent_skills[0];
			}

			FieldControl.instance.End_WaitOppoentSelect(op_skill);
        }

        public void UpdateOpponentSkillTurn(SkillActive used_skill)
        {
            // Matched by reference: the used skill is reset and every other opponent skill
            // advances a turn.
            foreach(SkillActive skill in opponent_skills)
            {
                if(skill == used_skill) {
                    skill.ResetCoolTime(false);
                }
                else {
                    skill.UpdateTurn();
                }
            }
        }

		/// <summary>
		/// Same scoring as AutoSelectActiveSkill, but over opponent_skills from index 1 and against
		/// the player PC, with the array index as slot_index and no icon.
		/// </summary>
		private SkillActive AutoSelectActiveSkill_Opponent()
		{
			List<AutoSelectSkillData> candidates = new List<AutoSelectSkillData>();


			//-------------------------------------
			// 쿼리
			//-------------------------------------
			for(int i=1;i<opponent_skills.Length;i++)
			{
				SkillActive skill = opponent_skills[i];

				// 자동 스킬 선택은 Active 스킬 중에서만.
				if(skill.IsPassive())
					continue;

				// 쿨타임 돌아온 스킬만.
				if(skill.GetRemainCoolTime() > 0)
					continue;

				// 스킬 정보 추출
				AutoSelectSkillData skill_info = null;

				// PVP 모드일 때
				skill_info = new AutoSelectSkillData(skill.GetSkillOwner(), skill, FieldControl.instance.GetPC().char_data, null, i);	

				// 후보에 등록
				candidates.Add(skill_info);
			}

			// 우선순위로 정렬
			candidates.Sort(new CompareActiveSkill());

			// 후보가 없음
			if(candidates.Count <= 0)
				return null;

			//--------------------------------------
			// 낭비되는 힐 스킬은 제외시킴
			//-------------------------------------
			foreach(AutoSelectSkillData skill in candidates)
			{
				// 낭비되는 힐 스킬은 제외
				if(skill.heal_skill_wasted) 
					continue;

				// 첫째걸 리턴해줌.
				return skill.skill;
			}

			return null;
		}

        //============================================
        //  Data
        //============================================
        public class AutoSelectSkillData
        {
            /// <summary>
            /// Score for one candidate skill; icon is null for opponent candidates.
            /// </summary>
            public UI_SelectSkill_Icon icon;
            /// <summary>
            /// Result of simulating the attack on the current battle objects; the priority checks
            /// read it.
            /// </summary>
            public AttackResult attack_result;

            /// <summary>
            /// Lower is better: candidates are sorted ascending and the first that is not wasted is
            /// chosen.
            /// </summary>
            public int priority = 0;
            public bool heal_skill_wasted = false;

            /// <summary>
            /// Tie-breaker: on equal priority, skills without a condition sort first.
            /// </summary>
            public bool has_condition = false;
            public bool has_heal_hp = false;
            public bool has_heal_shield = false;

            public SkillActive skill;

            private BattleObject attacker;
            private BattleObject victim;

            /// <summary>
            /// Final tie-breaker: the lower slot sorts first.
            /// </summary>
            public int slot_index = 0;

            /// <summary>
            /// Character whose status and ratios the checks read: the opponent PC when the
            /// attacker's ObjGroup is "B", otherwise the player PC.
            /// </summary>
            public PlayerCharacter pc_data;

            public AutoSelectSkillData(BattleObject attacker, SkillActive s, BattleObject tbo, UI_SelectSkill_Icon i, int slot_index)
            {
                this.skill = s;

                this.icon = i;

                this.attacker = attacker;
                this.victim = tbo;

                //--------------------------------------
                // attack result
                //--------------------------------------
                int stage_index = FieldControl.instance.GetCurSequenceIndex();
                int action_count = FieldControl.instance.GetBattleTurnCount();
                BattleObjectSet objs = FieldControl.instance.GetBattleObjMgr().GetCurBattleObjects(stage_index);

                has_condition = this.skill.HasCondition();

                // Builds the simulated result before any priority step, since
                // CalcConditionPriority reads it.
                attack_result = BattleManager.Attack(attacker, objs, tbo.ObjId, this.skill, action_count, stage_index, false);

                if(attacker.ObjGroup == "B") {
                    pc_data = FieldControl.instance.GetOpponentPC().char_data;
                }
                else {
                    pc_data = FieldControl.instance.GetPC().char_data;
                }


                // Order matters: the base score is set, then the turn lock, then the series
                // offset; attribute type 153 overrides all of that with 10, and heal checks may
                // override again with 500 or 501.
                CalcConditionPriority();
                CheckConditionTurn();
                ApplySeries();

                // 상태이상 체크
                if(Has_Attr(153)) {
                    priority = 10;
                }

                // 힐스킬의 경우 스킬 사용 유무를 체크
                CheckHealSkill();
            }

            // 우선순위.. 상대마다 다를 수 있음..
            static int[] priority_array = new int[]{
                5,  // + 공격력
                24, // + 생존 피해량
                41, // - 보호막 생존 피해량
                3,  // 상태이상
                45, // + 특수공격 생존 피해량
                10, // 피 흡수
                8,  // 고정 공격
                15, // 반사 공격
                16, // 반격
                25, // + 생존 약점
                42, // - 보호막 생존 약점
                4, // 방어막 회복
                46, // + 특수공격 생존 약점
                17, // + 방어력
                6, // 연속 공격
                7, // 연속 공격 추가 타격
                28, // 공격 상태이상 해제
            };

            /// <summary>
            /// Starts at 1000. The first entry of priority_array found in any simulated result at
            /// index i gives 100 + i: a match only on the third entry gives 102. A skill with
            /// attribute type 234 is decided by the first result alone: 1 if a removable status
            /// exists, else 1000000.
            /// </summary>
            public void CalcConditionPriority()
            {
                priority = 1000;

                for(int i = 0; i < AutoSelectSkillData.priority_array.Length; i++)
                {
                    foreach(AttackResultSub ars in attack_result.attack_results.Values)
                    {
                        // 타입이 CureStatusEffect라면 별도 체크
                        if(HasCureStatusEffect() == true)
                        {
                            if(Check_CureStatusEffect(ars) == true) 
                            {
                                this.priority = 1;
                            } 
                            else 
                            {
                                this.priority = 1000000;
                            }

                            return;
                        }
                        else
                        {
                            if(Check_ConditionType(ars,AutoSelectSkillData.priority_array[i])) 
                            {
                                // 100번대
                                this.priority = i + 100;
                                return;
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// True when any skill attribute has type 234.
            /// </summary>
            public bool HasCureStatusEffect()
            {
                foreach(RefSkillActiveSub.RefSkillActiveSub_Record attr in skill.GetSkillAttr())
                {
                    if(attr.attr_type == 234) {
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// For attacker and victim sides carrying type 234, looks up each applied attribute's
            /// attr_param1 among pc_data's status effects; any hit returns true.
            /// </summary>
            public bool Check_CureStatusEffect(AttackResultSub ars)
            {
                // 공격자
                if(ars.a !=null && ars.a.AppliedAttrType.Contains(234)) 
                {
                    foreach(SkillData sd in ars.a.AppliedSkillData)
                    {
                        StatusEffectResult sd_st = pc_data.StatusEffects.GetStatusEffect((int)sd.attr.attr_param1);

                        // 피격자의 상태에 해제시킬 ref가 존재함.
                        if(sd_st != null) {
                            return true;
                        }
                    }
                }

                // 피격자
                if(ars.v !=null && ars.v.AppliedAttrType.Contains(234)) 
                {
                    foreach(SkillData sd in ars.v.AppliedSkillData)
                    {
                        StatusEffectResult sd_st = pc_data.StatusEffects.GetStatusEffect((int)sd.attr.attr_param1);

                        // 피격자의 상태에 해제시킬 ref가 존재함.
                        if(sd_st != null) {
                            return true;
                        }
                    }

                }

                return false;
            }

            /// <summary>
            /// True when either side's applied condition types contain the given type.
            /// </summary>
            public bool Check_ConditionType(AttackResultSub ars, int condition_type)
            {
                // 공격자
                if(ars.a !=null && ars.a.AppliedConditionType.Contains(condition_type)) {
                    return true;
                }

                // 피격자
                if(ars.v !=null && ars.v.AppliedConditionType.Contains(condition_type)) {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Attribute types 216, 303 and 304 lock the skill until attr_param3 turns have passed:
            /// param3 5 at turn 3 sets 1000000, and ApplySeries then adds on top.
            /// </summary>
            public void CheckConditionTurn()
            {
                foreach(RefSkillActiveSub.RefSkillActiveSub_Record attr in skill.GetSkillAttr())
                {
                    if(attr.attr_type == 216 || attr.attr_type == 303 || attr.attr_type == 304)
                    {
                        // 아직 누적턴이 도달 안함
                        if((int)attr.attr_param3 > FieldControl.instance.GetBattleTurnCount())
                        {
                            priority = 1000000;
                        }
                    }
                }

            }

            /// <summary>
            /// True when any attribute matches either type.
            /// </summary>
            public bool Has_Attr(int type1, int type2)
            {
                foreach(RefSkillActiveSub.RefSkillActiveSub_Record attr in skill.GetSkillAttr())
                {
                    if(attr.attr_type == type1 || attr.attr_type == type2) {
                        return true;
                    }
                }

                return false;
            }

            public bool Has_Attr(int type)
            {
                foreach(RefSkillActiveSub.RefSkillActiveSub_Record attr in skill.GetSkillAttr())
                {
                    if(attr.attr_type == type) {
                        return true;
                    }
                }

                return false;
            }

            public void CheckHealSkill()
            {
                // Flags reset first. A wasted check returns at once and skips later checks, while
                // a later match overwrites the priority set by an earlier one.
                heal_skill_wasted = false;
                has_heal_hp = false;
                has_heal_shield = false;

                // hp 회복
                if(Has_Attr(215,202))
                {
                    has_heal_hp = true;

                    // 체력이 많으면 사용 안함.
                    if(pc_data.GetHpRatio() > 0.9f)
                    {
                        heal_skill_wasted = true;
                        return;
                    }

                    // 힐은 우선순위가 낮음.
                    priority = 500;
                }

                // 쉴드 회복
                if(Has_Attr(240,203))
                {
                    has_heal_shield = true;

                    // 보호막이 있다면 사용 안함.
                    if(pc_data.GuardianShieldMax > 0 && pc_data.GetShieldRatio() > 0.9f)
                    {
                        heal_skill_wasted = true;
                        return;
                    }

                    priority = 501;
                }


                // 체력 회복 (레벨업 스킬)
                if(Has_Attr(184))
                {
                    has_heal_hp = true;

                    // 체력이 많으면 사용 안함. or 쉴드가 없으면 쓰지마.
                    if(pc_data.GetHpRatio() > 0.7f ||
                        pc_data.GetShieldRatio() < 0.05f)
                    {
                        heal_skill_wasted = true;
                        return;
                    }

                    // 힐은 우선순위가 낮음.
                    priority = 500;
                }

                // 쉴드 회복 (레벨업 스킬)
                if(Has_Attr(185))
                {
                    has_heal_shield = true;

                    // 체력이 적으면 사용 안함. or 쉴드가 있으면 쓰지마.
                    if(pc_data.GetHpRatio() < 0.4f ||
                        pc_data.GetShieldRatio() > 0.7f)
                    {
                        heal_skill_wasted = true;
                        return;
                    }

                    priority = 501;
                }
            }

            /// <summary>
            /// Compares the attacker's HpSeries with the victim's ShieldSeries: a loss adds 20000,
            /// a tie 10000, and a win nothing. For example, 101 after a loss becomes 20101 and
            /// sorts after a winning 1000.
            /// </summary>
            public void ApplySeries()
            {
                int result = BattleSeriesComparer.Compare(attacker.HpSeries, victim.ShieldSeries);
                if(result < 0) 
                {
                    priority += 20000;
                }
                else if(result == 0)
                {
                    priority += 10000;
                }
            }

            /// <summary>
            /// Adds 100000 when a "p" attacker's skill is its default skill.
            /// </summary>
            public void CheckPlayerDefaultSkill()
            {
                // 플레이어 기본 스킬일 때
                if(attacker.ObjType == "p" && skill.IsDefaultSkill())
                {
                    priority += 100000;
                }
            }
        }

        //============================================
        //  Comparer
        //============================================
        public class CompareActiveSkill : IComparer<AutoSelectSkillData>
        {
            /// <summary>
            /// Orders by ascending priority, then by condition-free first, then by lower
            /// slot_index; it returns 0 only when all three are equal.
            /// </summary>
            public int Compare( AutoSelectSkillData a, AutoSelectSkillData b )
            {
                // 우선순위
                if(a.priority < b.priority) {
                    return -1;
                }
                else if(a.priority > b.priority) {
                    return 1;
                }

                // 조건부 < 조건지, 순서 잠금
                if(a.has_condition == false && b.has_condition == true) {
                    return -1;
                }
                else if(a.has_condition == true && b.has_condition == false) {
                    return 1;
                }

                // 순서잠금
                if(a.slot_index < b.slot_index) {
                    return -1;
                }
                else if(a.slot_index > b.slot_index) {
                    return 1;
                }


                return 0;
            }
        }

	}
}
