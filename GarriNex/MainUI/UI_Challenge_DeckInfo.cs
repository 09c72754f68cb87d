/*
 * Shows a read-only popup of another account's deck: a player character on the first deck button
 * and up to three guardians on the others, each with equipment or rune slots, skills, stats and a
 * 3D model that can be turned by dragging. Show activates the panel and runs the Setup coroutine,
 * which fetches the account data that is not yet cached, fills the deck buttons and selects the
 * first. Selecting a deck button calls SetupDetail, which fills the slots and only flags a model
 * load. Update then calls LoadModel once no earlier load is pending, and on a later frame adopts
 * the finished model. A revision counter shared by ClearModels, Setup and _LoadModel lets Update
 * discard models whose load began before the shown data changed.
 */
using TelteLor.UI;
using GarriNex.SandBox;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TelteLor;
using TelteLor.MiniJSON;
using TelteLor.Scene;


namespace GarriNex.MainUI
{
	public class UI_Challenge_DeckInfo : PopupPanel 
	{
		public ButtonControl btn_close;
		public UI_Challenge_DeckButton[] deck_btns;
		public UI_Equip_ItemSlot[] equip_slots;
		public UI_Challenge_Skill_Icon[] skill_slots;
		public MeshSprite leader_skill_icon;
		public UI_Equip_ItemDesc desc_equip;
		public UI_Equip_StatDesc desc_stat;
		public UI_Challenge_Desc_Skill desc_skill;
		public UI_Equip_RuneDesc desc_rune;
		public TextLabel txt_name_under;
		public TextLabel txt_level_under;
		public TextLabel txt_win_lose;
		public TextLabel txt_successive;
		public UI_LoadingIndicator ui_loading;
		public Transform model_pos;
		public Collider rotate_area;


		public Transform root_guardian_info;
		public TextLabel txt_guardian_name;
		public TextLabel txt_level;
		public TextLabel txt_force;
		public TextLabel txt_shield;
		public TextLabel txt_cost;
		public TextLabel txt_type;
		public TextLabel txt_enchant;
		public MeshSprite icon_type;
		public MeshSpriteArray arr_star;
		public MeshSprite single_star;

		public Transform root_skill_slots;
		public Vector3 pos_skill_guardian = new Vector3();

		public Texture tex_empty_rune_boards;
		public Texture tex_lock_rune_boards;

		/// <summary>
		/// Cached guardian models, indexed by the deck button's guardian_index. Reselecting a
		/// guardian reuses its entry, and only ClearModels destroys them.
		/// </summary>
		GuardianModel[] g_models = new GuardianModel[3];

		UI_Challenge_DeckButton selected_deck;
		UI_Equip_ItemSlot selected_equip_slot;
		UI_Challenge_Skill_Icon selected_skill_slot;

		/// <summary>
		/// Cached player model, reused by LoadModel instead of loading again.
		/// </summary>
		CharModel pc_model;
		/// <summary>
		/// SetupDetail sets these two fields. Update turns them into a LoadModel call once the
		/// previous load has finished and its result has been taken, so only the last selection
		/// made in the meantime gets loaded.
		/// </summary>
		bool deferred_load_model;
		UI_Challenge_DeckButton load_model_target;

		/// <summary>
		/// model_loading is true while _LoadModel runs. model_loading_completed is true from a
		/// successful load until Update consumes the result.
		/// </summary>
		bool model_loading;
		bool model_loading_completed;
		/// <summary>
		/// Output of _LoadModel, kept inactive under model_pos until Update either adopts it into
		/// pc_model or g_models[loaded_g_model_index], or destroys it.
		/// </summary>
		CharModel loaded_pc_model;
		GuardianModel loaded_g_model;
		int loaded_g_model_index;

		/// <summary>
		/// Yaw in degrees, applied to model_pos on top of or_rotation. Process_RotateModel copies
		/// target_angle straight into cur_angle, so the turn is not eased.
		/// </summary>
		float target_angle;
		float cur_angle;

		TouchData last_touch;
		bool rotating;
		/// <summary>
		/// Rest rotation of model_pos, captured in Init. Both the drag rotation and the reset in
		/// LoadModel are based on it.
		/// </summary>
		Quaternion or_rotation;

		/// <summary>
		/// Reused vector, so setting the label scale does not allocate.
		/// </summary>
		Vector3 scale_successive = new Vector3();

		/// <summary>
		/// data_revision_id rises whenever the shown data changes, in ClearModels and at the end of
		/// Setup. load_revision_id records its value when a load starts. Example: a load starts at
		/// revision 4, then Setup for another account raises the counter to 6, so Update destroys
		/// the finished model instead of showing it.
		/// </summary>
		int data_revision_id;
		int load_revision_id;

		/// <summary>
		/// Chooses which requests Setup sends for an account whose character is not cached.
		/// </summary>
		public enum ShowType 
		{
			Normal,
			Challenge,
			PvP
		}

		public override void Update()
		{
			base.Update();

			// LoadModel is only called from here, and only after the previous load has finished
			// and been consumed. So two loads never overlap, and the loaded_* fields are never
			// overwritten before Update reads them.
			if (deferred_load_model)
			{
				if (!model_loading && !model_loading_completed)
				{
					deferred_load_model = false;
					LoadModel(load_model_target);
				}
			}

			if (model_loading_completed)
			{
				model_loading_completed = false;

				// The load started under an older revision, so its models belong to replaced data
				// and are destroyed.
				if (load_revision_id != data_revision_id) {
					if (loaded_pc_model != null) {
						GameObject.Destroy(loaded_pc_model.gameObject);
						loaded_pc_model = null;
					}
					
					if (loaded_g_model != null) {
						GameObject.Destroy(loaded_g_model.gameObject);
						loaded_g_model = null;
					}
				} else {
					// Hides every model under model_pos first, so only the newly adopted model is
					// visible.
					HideAllModels ();
					if (loaded_pc_model != null) {
						pc_model = loaded_pc_model;
						pc_model.gameObject.SetActive (true);
						loaded_pc_model = null;
					}
					
					if (loaded_g_model != null) {
						g_models [loaded_g_model_index] = loaded_g_model;
						g_models [loaded_g_model_index].gameObject.SetActive (true);
						loaded_g_model = null;
					}
				}
			}

			Process_RotateModel();
		}


		/// <summary>
		/// Registers the click handlers by method name on this object and starts the panel hidden.
		/// It must run before Show, because or_rotation is read by LoadModel and by the drag
		/// rotation.
		/// </summary>
		public void Init()
		{
			foreach( UI_Challenge_DeckButton d in deck_btns )
			{
				d.SetCallback(gameObject, "OnBtnIcon");
			}
			
			foreach( UI_Equip_ItemSlot equip in equip_slots )
			{
				equip.GetComponent<ButtonControl>().SetCallback(gameObject, "OnBtnEquipItem");
			}
			
			foreach( UI_Challenge_Skill_Icon s in skill_slots )
			{
				s.SetCallback(gameObject, "OnBtnSkillItem");
			}
			
			btn_close.SetCallback(gameObject, "OnBtnClose");
			
			gameObject.SetActive(false);

			desc_equip.gameObject.SetActive(false);
			desc_stat.gameObject.SetActive(false);
			desc_skill.gameObject.SetActive(false);
			desc_rune.gameObject.SetActive(false);

			ui_loading.gameObject.SetActive(false);
			or_rotation = model_pos.localRotation;

			synced_back_button = btn_close;
    }
    		
		/// <summary>
		/// The object is activated before StartCoroutine, because Unity cannot start a coroutine on
		/// an inactive object.
		/// </summary>
		public void Show(string account_id, string account_type, int pc_uid, ShowType show_type)
		{
			gameObject.SetActive(true);
			
			UI_Challenge.instance.char_light.gameObject.SetActive (true);

			StartCoroutine(Setup(account_id, account_type, pc_uid, show_type));

			FadeIn();
		}

		/// <summary>
		/// Clears the deck selection and starts the fade. OnFadeEnd deactivates the panel
		/// afterwards.
		/// </summary>
		public void Hide()
		{
			if( selected_deck != null )
			{
				selected_deck.SetSelect(false);
				selected_deck = null;
			}
			
			FadeOut();

			// The patch flag decides which screen's boss_info is set up again.
			if (SandBox.VersionConfig.IsPatchApplied("new_challenge_mode"))
			{
				UI_NewChallenge.instance.boss_info.Setup();				
			}
			else
			{
				UI_Challenge.instance.boss_info.Setup();
			}			
		}


		/// <summary>
		/// Deactivates the panel only when a fade-out ends; the end of a fade-in does nothing.
		/// </summary>
		void OnFadeEnd(bool is_fade_out)
		{
			if( is_fade_out )
			{
				gameObject.SetActive(false);
			}
			else
			{
			}
		}


		/// <summary>
		/// Destroys every cached model and raises the revision, so any load still running for the
		/// previous data is discarded when it finishes.
		/// </summary>
		void ClearModels()
		{
			if( pc_model != null )
			{
				GameObject.Destroy(pc_model.gameObject);
				pc_model = null;
			}
			
			for( int i = 0; i < g_models.Length; ++i )
			{
				if( g_models[i] != null )
				{
					GameObject.Destroy(g_models[i].gameObject);
					g_models[i] = null;
				}
			}

			data_revision_id++;						
		}

		public IEnumerator Setup(string account_id, string account_type, int pc_uid, ShowType show_type)
		{
			// Models from the previously shown account are dropped before anything is fetched.
			ClearModels();

			// A null result means the character is not cached yet; this branch fetches it first,
			// with requests chosen by show_type.
			PlayerCharacter ranker_pc = Friends.instance.GetPlayerCharacterByAccountId(account_id);
			if (ranker_pc == null) {
				JsonDic result = new JsonDic();
				if (show_type == ShowType.Normal) {
					// The Normal path sends four requests in sequence, reusing one result
					// dictionary and clearing it between calls. The first reply sets deck button
					// 0.
					yield return GarriNexSandBox.instance.LoadFriendInfoPlayerCharactersReq (account_id, account_type, result);
					if (result.GetString ("result") == "ok") {
						string pc_key = string.Format ("{0}:{1}", account_id, account_type);
						ranker_pc = Friends.instance.GetPlayerCharacter (pc_key);
						deck_btns[0].Setup(ranker_pc);
					}
					
					result.Clear ();
					yield return GarriNexSandBox.instance.LoadFriendInfoEquipReq (account_id, account_type, pc_uid, result);
					if (result.GetString ("result") != "ok") {
					}
					result.Clear ();
					yield return GarriNexSandBox.instance.LoadFriendInfoSkillActiveReq (account_id, account_type, pc_uid, result);
					if (result.GetString ("result") != "ok") {
					}			

					result.Clear ();
					yield return GarriNexSandBox.instance.LoadFriendInfoGuardiansReq (account_id, account_type, result);
				} else if (show_type == ShowType.PvP) {
					yield return GarriNexSandBox.instance.LoadUserBattleInfoByAccount(account_id, account_type, result);
				} else if (show_type == ShowType.Challenge) {
					yield return GarriNexSandBox.instance.LoadChallengeModeBattleInfoReq(account_id, account_type, result);
				}

				// Guardian buttons 1 to 3 are emptied and hidden, then shown again only as
				// matching guardians are found.
				for (int i =1; i<4; ++i) {
					deck_btns [i].MakeEmpty ();
					deck_btns [i].gameObject.SetActive (false);
				}				

				// result holds only the last reply. For Normal this is the guardians request; for
				// PvP and Challenge it is the single battle-info request.
				if (result.GetString ("result") == "ok") {
					if (show_type == ShowType.PvP || show_type == ShowType.Challenge) {
						string pc_key = string.Format ("{0}:{1}", account_id, account_type);
						ranker_pc = Friends.instance.GetPlayerCharacter (pc_key);
						deck_btns [0].Setup (ranker_pc);
					}

					List<Guardian> list_guardians = null;
					string guardian_key = account_id + ":" + account_type;
					if (Friends.instance.guardians_list.TryGetValue (guardian_key, out list_guardians)) {					
						// Deck uids are matched against the friend's guardian list in deck order.
						// Example: deck [5, 9, 7] with guardians 5 and 7 known fills slot 1 with 5
						// and slot 2 with 7, and leaves slot 3 hidden.
						List<long> deck_guardian = ranker_pc.GetSkillSelected ().GetGuardians ();
						int slot_index = 1;
						foreach (long guardian_uid in deck_guardian) {
							if (slot_index > 3)
								break;

							foreach (Guardian g in list_guardians) {
								if (guardian_uid == g.GuardianUid) {
									deck_btns [slot_index].gameObject.SetActive (true);
									deck_btns [slot_index].Setup (g);
									slot_index++;
									// A uid with no match uses no slot; break stops after the
									// first match.
									break;
								}
							}
						}
					}
				}
			} else {
				// The character is already cached, so button 0 is filled at once and only missing
				// data is requested.
				deck_btns[0].Setup(ranker_pc);
				// PvP loads battle info here. Because the Challenge test below is separate, PvP
				// also goes through the else branch and fetches any missing equip, skill and
				// guardian data.
				if (show_type == ShowType.PvP) {
					JsonDic result = new JsonDic();
					yield return GarriNexSandBox.instance.LoadUserBattleInfoByAccount(account_id, account_type, result);
				}
				if (show_type == ShowType.Challenge) {
					JsonDic result = new JsonDic();
					yield return GarriNexSandBox.instance.LoadChallengeModeBattleInfoReq(account_id, account_type, result);
				} else {
					JsonDic result = new JsonDic();
					// The equip, skill and guardian requests are skipped when that data is already
					// loaded.
					if (!ranker_pc.IsLoadedEquipInfo ()) {
						yield return GarriNexSandBox.instance.LoadFriendInfoEquipReq (account_id, account_type, pc_uid, result);
						if (result.GetString ("result") != "ok") {
						}
					}
					if (!ranker_pc.IsLoadedSkillInfo ()) {
						result.Clear ();
						yield return GarriNexSandBox.instance.LoadFriendInfoSkillActiveReq (account_id, account_type, pc_uid, result);
						if (result.GetString ("result") != "ok") {
						}			
					}
					if (!Friends.instance.IsLoadedFriendGuardians (ranker_pc.AccountId, ranker_pc.AccountType)) {
						result.Clear ();
						yield return GarriNexSandBox.instance.LoadFriendInfoGuardiansReq (account_id, account_type, result);
					}
				}

				for (int i =1; i<4; ++i) {
					deck_btns [i].MakeEmpty ();
					deck_btns [i].gameObject.SetActive (false);
				}
				
				List<Guardian> list_guardians = null;
				string guardian_key = account_id + ":" + account_type;
				if (Friends.instance.guardians_list.TryGetValue (guardian_key, out list_guardians)) {					
					List<long> deck_guardian = ranker_pc.GetSkillSelected ().GetGuardians ();
					int slot_index = 1;
					foreach (long guardian_uid in deck_guardian) {
						if (slot_index > 3)
							break;
						
						foreach (Guardian g in list_guardians) {
							if (guardian_uid == g.GuardianUid) {
								deck_btns [slot_index].gameObject.SetActive (true);
								deck_btns [slot_index].Setup (g);
								slot_index++;
								break;
							}
						}
					}
				}
			}			

			// Raised after all the awaits. A load started by a click while Setup was waiting
			// therefore no longer matches and is discarded. The load flagged by SetupDetail below
			// starts after this and keeps the new revision.
			data_revision_id++;

			desc_equip.gameObject.SetActive(false);
			desc_stat.gameObject.SetActive(false);
			desc_skill.gameObject.SetActive(false);
			desc_rune.gameObject.SetActive(false);

			// Button 0 always holds the player character, so it is selected by default.
			selected_deck = deck_btns[0];
			selected_deck.SetSelect(true);
			
			SetupDetail(deck_btns[0]);
		}
		
		
		/// <summary>
		/// Hands closing to whichever parent screen is active; if neither is active, nothing
		/// happens.
		/// </summary>
		void OnBtnClose(ButtonControl b)
		{
			if (UI_Challenge.instance.gameObject.activeSelf)
			{
				UI_Challenge.instance.ShowBossInfo();
			}
			else if (UI_PvP.instance.gameObject.activeSelf)
			{
				UI_PvP.instance.ShowSetInfo();
			}
		}
		
		
		/// <summary>
		/// Clicking the already selected button is ignored, so its details and model are not
		/// rebuilt.
		/// </summary>
		void OnBtnIcon(UI_Challenge_DeckButton d)
		{
			if( selected_deck == d )
				return;
			
			if( selected_deck != null )
			{
				selected_deck.SetSelect(false);
			}
			
			d.SetSelect(true);
			selected_deck = d;
			
			SetupDetail(d);
		}


		/// <summary>
		/// Fills the slots and labels for one deck entry, either player or guardian. The model
		/// itself is loaded later by Update.
		/// </summary>
		void SetupDetail(UI_Challenge_DeckButton d)
		{
			// An empty button changes nothing and flags no load.
			if( d.pc_data == null && d.g_data == null)
				return;

			deferred_load_model = true;
			load_model_target = d;

			if( desc_stat.gameObject.activeSelf )
			{
				desc_stat.FadeOut();
			}
			if (desc_equip.gameObject.activeSelf)
			{
				desc_equip.FadeOut();
			}
			if (desc_rune.gameObject.activeSelf)
			{
				desc_rune.FadeOut ();
			}
			if( desc_skill.gameObject.activeSelf )
			{
				desc_skill.FadeOut();
			}
			
			
			// Clearing both selections means the next slot click opens a description instead of
			// toggling one off.
			selected_equip_slot = null;
			selected_skill_slot = null;
			
			if( d.pc_data != null )
			{
				Dictionary<short, GameItem> equip_list = d.pc_data.GetEquips().GetEquips();
				
				// Every slot except the last is shown and emptied. The last slot's visibility is
				// set at the end of each branch.
				for( int i = 0; i < equip_slots.Length-1; ++i )
				{
					equip_slots[i].gameObject.SetActive(true);
					equip_slots[i].MakeEmpty();
				}
				
				// Each equip goes into the slot whose slot_index equals its key. A key that
				// matches no slot is not shown.
				foreach( KeyValuePair<short, GameItem> pair in equip_list )
				{
					for( int i = 0; i < equip_slots.Length; ++i )
					{
						if( equip_slots[i].slot_index == pair.Key )
							equip_slots[i].Setup(pair.Value);
					}
				}
				
				for( int i = 0; i < 3; ++i )
				{
					skill_slots[i].MakeEmpty();
				}
				
				List<int> selected_skill = d.pc_data.GetSkillSelected().GetSkills();
				int skill_index = 0;
				// A 0 entry leaves its slot empty but takes a position, while a default skill is
				// skipped without taking one. Example: [0, 12, 3] with 12 default puts skill 3
				// into slot 1 and leaves slot 0 empty.
				foreach( int s_id in selected_skill )
				{
					if ( s_id == 0 )
					{
						skill_index++;
						continue;
					}
					else
					{
						SkillActive s = d.pc_data.GetSkillActive().FindSkill(s_id);
						if( s.IsDefaultSkill() )
							continue;
						
						skill_slots[skill_index].Setup(s);
						skill_index++;
					}
				}
								
				// The leader skill icon is shown only for guardians.
				leader_skill_icon.gameObject.SetActive(false);

				// Both labels are optional and skipped when either is unassigned.
				if( txt_win_lose != null && txt_successive != null )
				{
					string key = string.Format("{0}:{1}", d.pc_data.AccountId, d.pc_data.AccountType);
					PvpRankerInfo pvp = PvpRanking.GetInstance().GetPvPInfo(key);
					if( pvp != null )
					{
						txt_win_lose.SetText(MultiLangTable.GetString("PVP_WIN_LOSE",
							pvp._user_pvp_info.win.ToString(),
							pvp._user_pvp_info.lose.ToString()));
						if (pvp._user_pvp_info.straight_victories > 0) {
							txt_successive.SetText(MultiLangTable.GetString("PVP_SUCCESSIVE_SCORE", pvp._user_pvp_info.straight_victories.ToString()));
						} else {
							txt_successive.SetText("-");
						}
					}
					else
					{
						txt_win_lose.SetText("-");
						txt_successive.SetText("-");
					}
					// Japanese text gets a smaller scale for the win-streak label than other
					// languages.
					if (MultiLangTable.GetCurLanguage () == MultiLangType.JAPANESE) {
						scale_successive.Set (0.4224804f, 0.4224804f, 0.4224804f);
					} else {
						scale_successive.Set (0.786584f, 0.786584f, 0.786584f);
					}
					txt_successive.transform.localScale = scale_successive;
				}
				
				// The name is broken into letters and cut with an ellipsis to fit the label.
				txt_name_under.SetTextBlocks(TextLabel.MakeTextBlocks(d.pc_data.Name));
				txt_name_under.MakeLetters();
				txt_name_under.SetTextEllipsis();
				txt_level_under.SetText(string.Format("Lv.{0}", d.pc_data.Level));

				// Hides the guardian stat panel and puts the skill slots back at their local
				// origin.
				root_guardian_info.gameObject.SetActive(false);
				root_skill_slots.localPosition = Vector3.zero;

				// The last equip slot is visible for the player character and hidden for
				// guardians.
				equip_slots[equip_slots.Length-1].gameObject.SetActive(true);
			}
			else
			{
				// Rune positions are 1-based: slot i shows rune index i+1.
				int max_slot = d.g_data.GetMaxEquipSlot();
				for( int i = 0; i < max_slot; ++i )
				{
					
					short index = (short)(i+1);
					equip_slots[i].gameObject.SetActive(true);
					GameItem rune = d.g_data.GetEquipedItem(index);
					if( rune != null )
					{
						equip_slots[i].Setup(rune);
					}
					else
					{
						equip_slots[i].MakeEmpty();
						// An empty rune slot shows a locked board or an empty board, depending on
						// whether the guardian has that slot locked.
						if( d.g_data.IsLockEquipItemSlot(index) )
						{
							equip_slots[i].board.SetTexture(tex_lock_rune_boards);
						}
						else
						{
							equip_slots[i].board.SetTexture(tex_empty_rune_boards);
						}
					}
				}
				
				// Hides the slots beyond the guardian's count, up to the last slot. Example: with
				// 6 slots and max_slot 3, slots 3 and 4 are hidden here and slot 5 further down.
				for( int i = max_slot; i < equip_slots.Length-1; ++i )
				{
					equip_slots[i].gameObject.SetActive(false);
				}
				
				leader_skill_icon.gameObject.SetActive(true);
				// Guardian skills 1 to 3 go into skill slots 0 to 2, and a missing skill leaves
				// its slot empty.
				for( int i = 0; i < 3; ++i )
				{
					SkillActive s = d.g_data.GetSkill(i+1);
					if( s != null )
					{
						skill_slots[i].Setup(s);
					}
					else
					{
						skill_slots[i].MakeEmpty();
					}
				}

				txt_guardian_name.SetText(d.g_data.GetName());
				txt_level.SetText(string.Format("Level {0}", d.g_data.Level));
				// "N0" adds group separators and drops decimals in the current culture, for
				// example 12345 becomes "12,345".
				txt_force.SetText(d.g_data.GetGuardianAttack().ToString("N0"));
				txt_shield.SetText(d.g_data.GetGuardianShield().ToString("N0"));
				txt_cost.SetText(d.g_data.GetCost().ToString());
				
				// With the patch flag set, the guardian's class type decides the type name and
				// icon; otherwise its plain type does.
				if (VersionConfig.IsPatchApplied("guardian_evolve"))
				{
					txt_type.SetText(Guardian.GetGuardianClassTypeName(d.g_data.GetGuardianClassType()));
					icon_type.SetTexture(Guardian.GetGuardianClassTypeFrame(d.g_data.GetGuardianClassType()), AssetType.etc);
				}
				else
				{
					txt_type.SetText(Guardian.GetGuardianTypeName(d.g_data.GetGuardianType()));
					icon_type.SetTexture(Guardian.GetGuardianTypeFrame(d.g_data.GetGuardianType()), AssetType.etc);
				}
				
				// A single repeated star sprite is used when assigned; otherwise the star array
				// shows the grade.
				if( single_star != null )
				{
					single_star.SetRepeatCount(d.g_data.GetGrade());
				}
				else
				{
					arr_star.Setup(d.g_data.GetGrade());
				}
				
				// The enchant label, such as "+3", appears only for a level above zero.
				if(d.g_data.EnchantedLevel > 0 )
				{
					txt_enchant.SetText(string.Format("+{0}", d.g_data.EnchantedLevel));
					txt_enchant.gameObject.SetActive(true);
				}
				else
				{
					txt_enchant.gameObject.SetActive(false);
				}

				root_guardian_info.gameObject.SetActive(true);

				equip_slots[equip_slots.Length-1].gameObject.SetActive(false);
			}			
		}


		/// <summary>
		/// Clicking the selected slot again closes the stat, equip and rune descriptions. Clicking
		/// another slot closes the skill description and opens the matching one.
		/// </summary>
		void OnBtnEquipItem(ButtonControl b)
		{
			if( selected_deck == null )
				return;
			
			UI_Equip_ItemSlot s = b.GetComponent<UI_Equip_ItemSlot>();
			if( s == selected_equip_slot )
			{
				if( desc_stat.gameObject.activeSelf )
				{
					desc_stat.FadeOut();
				}
				if( desc_equip.gameObject.activeSelf )
				{
					desc_equip.FadeOut();
				}
				if (desc_rune.gameObject.activeSelf)
				{
					desc_rune.FadeOut();
				}
				selected_equip_slot = null;
			}
			else
			{
				if( desc_skill.gameObject.activeSelf )
				{
					desc_skill.FadeOut();
				}
				
				// slot_index 0 opens the character stat description. It only does so for a player
				// entry; for a guardian, nothing opens.
				if( s.slot_index == 0 )
				{
					if( selected_deck.pc_data != null )
					{
						selected_equip_slot = s;
						desc_stat.SetExternalCharacter(selected_deck.pc_data);
						
						desc_stat.gameObject.SetActive(true);
						desc_stat.FadeIn();
						
						if( desc_equip.gameObject.activeSelf )
						{
							desc_equip.FadeOut();
						}
						if (desc_rune.gameObject.activeSelf)
						{
							desc_rune.FadeOut ();
						}
					}
				}
				else
				{
					// An empty slot opens nothing and leaves the earlier selection in place.
					if( s.game_item != null )
					{
						selected_equip_slot = s;
						if( desc_stat.gameObject.activeSelf )
						{
							desc_stat.FadeOut();
						}

						// Runes use the rune description; any other item uses the equip
						// description.
						if( s.game_item.GetItemType() == (short)ItemType.RUNE )
						{
							desc_rune.Setup(s.game_item);

							desc_rune.gameObject.SetActive(true);
							desc_rune.FadeIn();
						}
						else
						{
							desc_equip.Setup(s.game_item);
							desc_equip.SetButtons(null, false);

							desc_equip.gameObject.SetActive(true);
							desc_equip.FadeIn();
						}
					}
				}
			}			
		}
		
		
		/// <summary>
		/// The clicked slot is recorded even when it holds no skill, so a second click on it only
		/// clears the selection.
		/// </summary>
		void OnBtnSkillItem(ButtonControl b)
		{
			UI_Challenge_Skill_Icon s = b.GetComponent<UI_Challenge_Skill_Icon>();
			if( s == selected_skill_slot )
			{
				if( desc_skill.gameObject.activeSelf )
				{
					desc_skill.FadeOut();
				}
				
				selected_skill_slot = null;
			}
			else
			{
				selected_skill_slot = s;
			
				if( s.skill_data != null )
				{
					if( desc_stat.gameObject.activeSelf )
					{
						desc_stat.FadeOut();
					}
					if( desc_equip.gameObject.activeSelf )
					{
						desc_equip.FadeOut();
					}
					if (desc_rune.gameObject.activeSelf)
					{
						desc_rune.FadeOut();
					}

					desc_skill.Setup(s.skill_data);

					desc_skill.gameObject.SetActive(true);
					desc_skill.FadeIn();
				}
			}			
		}
		
		
		/// <summary>
		/// Deactivates every child of model_pos, cached models included, so at most the chosen
		/// model is shown afterwards.
		/// </summary>
		void HideAllModels()
		{
			foreach (Transform child in model_pos)
			{
				child.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Shows a cached model if there is one, and resets the view's turn. Otherwise it starts an
		/// asynchronous load.
		/// </summary>
		void LoadModel(UI_Challenge_DeckButton d)
		{
			HideAllModels();

			if (d.pc_data != null) {
				if( pc_model != null )
				{
					pc_model.gameObject.SetActive(true);
					
					model_pos.localRotation = or_rotation;
					pc_model.transform.localRotation = Quaternion.identity;
					return;
				}
			}
			else if (d.g_data != null) {
				if( g_models[d.guardian_index] != null )
				{
					g_models[d.guardian_index].gameObject.SetActive(true);
					
					model_pos.localRotation = or_rotation;
					g_models[d.guardian_index].transform.localRotation = Quaternion.identity;
					return;
				}
			}

			// The coroutine runs on MainControl rather than on this panel. Unity stops coroutines
			// when their host object is deactivated, and OnFadeEnd deactivates this panel.
			MainControl.instance.StartCoroutine(_LoadModel(d));
		}


		IEnumerator _LoadModel(UI_Challenge_DeckButton d)
		{
			// Records the revision this load belongs to, so Update can later tell whether the data
			// changed meanwhile.
			load_revision_id = data_revision_id;
			
			model_loading = true;
			ui_loading.gameObject.SetActive(true);

			ModifyRenderQueue script = null;
			
			if( d.pc_data != null )
			{
				PlayerCharacter pc_data = d.pc_data;

				// Adds a delay of 0.8 seconds in the editor only.
				if (Application.isEditor)
				{
					yield return new WaitForSeconds(0.8f);
				}
				
				AssetLoadResult ar = new AssetLoadResult();
				yield return MainControl.instance.StartCoroutine(CharModel.CreateModel(pc_data, ar));
				if (ar.obj_result != null )
				{
					GameObject new_o = (GameObject)ar.obj_result;

					loaded_pc_model = new_o.GetComponent<CharModel>();
					loaded_pc_model.transform.position = model_pos.position;
					// The player model is halved in scale; the guardian below is scaled by 0.45.
					loaded_pc_model.transform.localScale = loaded_pc_model.transform.localScale *0.5f;
					loaded_pc_model.transform.localRotation = Quaternion.identity;
					// Position and rotation are set before parenting. Setting the parent keeps the
					// world transform, so the model sits at model_pos with identity world
					// rotation.
					loaded_pc_model.transform.parent = model_pos;
					loaded_pc_model.gameObject.SetActive(false);
					loaded_pc_model.Start_Stand();
					
					script = loaded_pc_model.gameObject.AddComponent<ModifyRenderQueue>();
					
					// Completion is flagged only on success. If creation fails, nothing is adopted
					// and the loading indicator is just hidden.
					model_loading_completed = true;
				}
			}
			else if (d.g_data != null)
			{
				loaded_g_model_index = d.guardian_index;

				if (Application.isEditor)
				{
					yield return new WaitForSeconds(0.8f);
				}

				AssetLoadResult ar = new AssetLoadResult();
				yield return MainControl.instance.StartCoroutine(GuardianModel.CreateModel(d.g_data, ar));
				if (ar.obj_result != null )
				{

					GameObject new_o = (GameObject)ar.obj_result;
					GuardianModel gm = new_o.GetComponent<GuardianModel>();
					gm.transform.position = model_pos.position;
					gm.transform.localScale = gm.transform.localScale * 0.45f;
					gm.transform.localRotation = Quaternion.identity;
					gm.transform.parent = model_pos;
					gm.gameObject.SetActive(false);
					loaded_g_model = gm;
					script = loaded_g_model.gameObject.AddComponent<ModifyRenderQueue>();
					
					model_loading_completed = true;
				}
			}
			
			// Moves the whole new hierarchy into the transparent render queue, with offset 0.
			if( script != null )
			{
				script.children = true;
				script.queue_base = ModifyRenderQueue.QueueTag.Transparent;
				script.queue_offset = 0;
				script.Reset();
			}

			model_loading = false;
			ui_loading.gameObject.SetActive(false);

			yield return null;
		}


		/// <summary>
		/// A drag starting inside rotate_area turns the model, and lifting the touch ends the drag.
		/// Moves are tracked even when not rotating, so last_touch stays current.
		/// </summary>
		void Process_RotateModel()
		{
			TouchData touch_data = InputModule.SingleTouchDown();
			if( touch_data != null )
			{
				if( InputModule.HitCollider(rotate_area,  touch_data.pos) )
				{
					rotating = true;
					last_touch = touch_data;
				}
			}
			
			touch_data = InputModule.SingleTouchMove();
			if( touch_data != null )
			{
				if( rotating )
				{
					float dif = touch_data.pos.x - last_touch.pos.x;
					// One full screen width of drag turns 720 degrees, and dragging right lowers
					// the angle. Example: on a screen 1080 wide, a 270 pixel drag to the right
					// subtracts 180 degrees.
					target_angle -= dif * 720 / Screen.width;
				}
				
				last_touch = touch_data;
			}
			
			touch_data = InputModule.SingleTouchUp();
			if( touch_data != null )
			{
				rotating = false;
			}
			
			if( target_angle != cur_angle )
			{
				cur_angle = target_angle;
				
				model_pos.localRotation = or_rotation * Quaternion.Euler(0, cur_angle, 0);
			}
		}
		
	}
}
