/*
 * Loads character, guardian and monster models under obj_root and hangs a tooltip beside each
 * model for every one of its active skills, so skill text can be checked by eye. Button presses
 * drive it all: the root buttons switch to a guardian-grade or monster-season button set, and
 * those buttons build a filtered, sorted list, then wait on the matching _Prepare coroutine one
 * model at a time. Each _Prepare coroutine loads a model, places it, sets its render queue and
 * clones source_tooltip once per skill. A skill whose setup throws gets a marked error tooltip
 * instead. The loaded flags and model lists block repeat loads until a reload button destroys the
 * models.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using GarriNex.Field;
using TelteLor;
using TelteLor.MiniJSON;
using TelteLor.UI;
using TelteLor.Scene;

namespace GarriNex.MainUI {
	public class UI_SkillTooltipTest : MonoBehaviour {
		public AlphaFader fader_main;
		public Transform tr_btn_root;
		public Transform tr_btnset_guardian;
		public Transform tr_btnset_monster;
		public ButtonControl btn_char;
		public ButtonControl btn_guardian;
		public ButtonControl btn_monster;
		/// <summary>
		/// Positions are matched against the pressed button in OnBtnGuardianGrade. Index 7 goes
		/// back and 8 reloads; any other index is passed straight on as the grade filter, where 0
		/// matches every grade.
		/// </summary>
		public ButtonControl[] btn_guardian_grade; // 0:All/1:S/2:A/3:B/4:C/5:D/6:N/7:BACK/8:RELOAD
		/// <summary>
		/// Matched in OnBtnMonsterSeason: 1 to 3 pick ref_id ranges, 0 takes every monster, 4
		/// returns to the root buttons and 5 destroys the loaded monsters.
		/// </summary>
		public ButtonControl[] btn_monster_season; // 0:All/1:Spring/2:Summer/3:Fall/4:BACK/5:RELOAD
		/// <summary>
		/// Template cloned for every tooltip; its tex_board[1] texture marks a skill whose setup
		/// failed.
		/// </summary>
		public UI_SelectSkill_TestTip source_tooltip;
		public Transform obj_root;

		/// <summary>
		/// Each flag is set only after its whole batch has loaded. loaded_char is never cleared, so
		/// characters are built once, while the other two are cleared by their reload buttons.
		/// </summary>
		bool loaded_char;
		bool loaded_guardian;
		bool loaded_monster;
		/// <summary>
		/// Kept so reload can destroy the models; the tooltips are children of these models and are
		/// destroyed with them.
		/// </summary>
		List<GuardianModel> list_guardian_model = new List<GuardianModel>();
		List<FieldMonster> list_monster_model = new List<FieldMonster>();

		/// <summary>
		/// Each button gets this object and a handler name as a string, so renaming a handler means
		/// changing its string here too.
		/// </summary>
		void Awake() {
			btn_char.SetCallback(gameObject, "OnBtnChar");
			btn_guardian.SetCallback(gameObject, "OnBtnGuardian");
			btn_monster.SetCallback(gameObject, "OnBtnMonster");
			foreach( ButtonControl i in btn_guardian_grade )
				i.SetCallback(gameObject, "OnBtnGuardianGrade");
			foreach( ButtonControl i in btn_monster_season )
				i.SetCallback(gameObject, "OnBtnMonsterSeason");
		}

		void Start() {
		}
		
		void Update() {
		}

		/// <summary>
		/// With is_fade_out true the whole panel is deactivated, so Hide only starts the fade and
		/// the object stays active until this runs.
		/// </summary>
		void OnFadeEnd(bool is_fade_out) {
			if( is_fade_out ) {
				gameObject.SetActive(false);
			}
		}
		
		/// <summary>
		/// The object is activated before FadeIn so the fader runs on an active object.
		/// </summary>
		public void Show() {
			gameObject.SetActive(true);
			fader_main.FadeIn();
		}

		public void Hide() {
			fader_main.FadeOut();
		}

		public static UI_SkillTooltipTest instance;
		/// <summary>
		/// Outside the editor the object is destroyed and instance stays unset; in the editor it
		/// registers itself and starts hidden.
		/// </summary>
		void InitSingleton() {
			if ( ! Application.isEditor ) {
				Destroy(gameObject);
				return;
			}

			instance = this;
			gameObject.SetActive(false);
		}

		/// <summary>
		/// Loads one player character model, places it at pos under obj_root and stacks one tooltip
		/// for each active skill listed for the character's class.
		/// </summary>
		public IEnumerator _PrepareChar(GarriNex.SandBox.PlayerCharacter pc_data, Vector3 pos, int render_queue_offset) {
			// ready equip object
			pc_data.GetEquips().Invalidate();

			// ready character manager
			AssetLoadResult ar = new AssetLoadResult();

			// The model exists only after this wait; the loaded object is then read from ar.
			yield return StartCoroutine( CharModel.CreateModel(pc_data, ar) );	
			GameObject new_o = ar.obj_result as GameObject;
			CharModel cur_char_model = new_o.GetComponent<CharModel>();
			
			// init mainui character model.
			new_o.transform.parent = obj_root;
			new_o.transform.localRotation = Quaternion.identity;
			new_o.transform.localPosition = pos;
			cur_char_model.Start_Stand();
			// Layering inside the Geometry queue: the model uses the offset, the tooltip board
			// offset+1 and both texts offset+2, so text draws over its board. With 995 the board
			// gets 996 and the texts 997.
			ModifyRenderQueue mrq = cur_char_model.gameObject.AddComponent<ModifyRenderQueue>();
			mrq.children = true;
			mrq.queue_base = ModifyRenderQueue.QueueTag.Geometry;
			mrq.queue_offset = render_queue_offset;
			mrq.Reset();

			// prepare tooltip
			GarriNex.SandBox.RefSkillActive.RefSkillActive_Record[] list = 
				GarriNex.SandBox.RefSkillActive.GetInstance().GetList(pc_data.Class);
			for( int i=0; i<list.Length; i++ ) {
				Vector3 pos_tooltip = new Vector3();
				// Tooltips stack upward 0.8 apart in the model's space, so the third skill (i=2)
				// sits at y 1.6. The 180 degree turn about Y makes them face the other way from
				// the model.
				pos_tooltip.Set(-0.50f, i*0.8f, 0.0f);
				GameObject new_tooltip = GameObject.Instantiate(source_tooltip.gameObject) as GameObject;
				new_tooltip.transform.parent = new_o.transform;
				new_tooltip.transform.localPosition = pos_tooltip;
				new_tooltip.transform.localRotation = Quaternion.Euler(0.0f, 180.0f, 0.0f);
				UI_SelectSkill_TestTip script = new_tooltip.GetComponent<UI_SelectSkill_TestTip>();
				script.board.render_queue_offset = render_queue_offset + 1;
				script.txt_name.render_queue_offset = render_queue_offset + 2;
				script.txt_desc.render_queue_offset = render_queue_offset + 2;

				GarriNex.SandBox.SkillActive skill_active = new GarriNex.SandBox.SkillActive(null);
				try {
					// Setup runs for every level from 1 to 10 so that data failing at any level is
					// caught; when all pass, the tooltip is left with the level-10 setup. On a
					// throw the loop stops at that level, and the error text names it, for example
					// "Lv.4".
					for( short lv=1; lv<=10; lv++ ) {
						skill_active.Init(list[i].ref_id, lv);
						script.Setup(skill_active);
					}
				}
				catch( Exception ix ) {
					// Error tooltip: second board texture, blue name, green text naming the skill
					// id, explicitly activated, with the exception logged. The format puts the
					// level before the id.
					script.board.SetTexture(script.tex_board[1]);
					script.txt_name.SetText(
						string.Format("Skill Name: {0} Lv.{2} - ( {1} )",
						              GarriNex.SandBox.RefGameText.GetName(skill_active.GetSkillID()),
					              skill_active.GetSkillID(),
					              (int)skill_active.GetLevel()));
					script.txt_name.SetColor(Color.blue);
					script.txt_desc.SetText(string.Format("Error Skill ID : {0}", skill_active.GetSkillID()));
					script.txt_desc.SetColor(Color.green);
					script.gameObject.SetActive(true);
					Debug.LogError(ix.ToString());
				}
			}
		}

		IEnumerator OnBtnChar(ButtonControl b) {
			if( loaded_char == false ) {
				// Builds one level-99 character for each class_type 1 to 3 from a hand-made
				// dictionary. Positions are x = i*4-8, giving -4, 0 and 4 at z 8, and all three
				// share render queue offset 995.
				for( int i=1; i<4; i++ ) {
					// make data
					JsonDic pc_dic = new JsonDic();
					pc_dic.Add("account_id", string.Empty);
					pc_dic.Add("account_type", string.Empty);
					pc_dic.Add("user_uid", 1.0);
					pc_dic.Add("pc_uid", 1.0);
					pc_dic.Add("class_type", (double)(i));
					pc_dic.Add("name", string.Empty);
					pc_dic.Add("level", 99.0);
					pc_dic.Add("exp", 0.0);
					pc_dic.Add("passive_skill_point", 0.0);
					pc_dic.Add("energy", 0.0);
					pc_dic.Add("last_energy_charged_time", "2014-02-19 00:13:58");
					pc_dic.Add(EncryptUtil.FromXor("TFU="), 10000.0);
					pc_dic.Add("rp", 1.0);
					pc_dic.Add("last_rp_charged_time", "2014-02-19 00:13:58");
					pc_dic.Add("inventory_size", 1.0);
					// create pc
					GarriNex.SandBox.PlayerCharacter pc = new GarriNex.SandBox.PlayerCharacter();
					pc.Parse(pc_dic);
					// set position
					Vector3 char_pos = new Vector3((i*4)-8, 0.00f, 8.00f);
					int render_queue_offset = 995;
					yield return StartCoroutine(_PrepareChar(pc, char_pos, render_queue_offset));
				}
				loaded_char = true;
			}
		}

		/// <summary>
		/// Only swaps the visible button set; loading starts from the grade buttons.
		/// </summary>
		void OnBtnGuardian(ButtonControl b) {
			tr_btn_root.gameObject.SetActive(false);
			tr_btnset_guardian.gameObject.SetActive(true);
		}

		void OnBtnMonster(ButtonControl b) {
			tr_btn_root.gameObject.SetActive(false);
			tr_btnset_monster.gameObject.SetActive(true);
		}

		// GUARDIAN
		public IEnumerator _PrepareGuardian(GarriNex.SandBox.Guardian guardian, Vector3 pos, int render_queue_offset) {
			AssetLoadResult ar = new AssetLoadResult();
			yield return StartCoroutine( GuardianModel.CreateModel(guardian, ar) );
			if( ar.obj_result == null ) {
				Debug.LogError("Load MonsterModel Error - (mainui_" + guardian.GetObjectPath() + ")");
				yield break;
			}
			GameObject new_o = ar.obj_result as GameObject;
			GuardianModel cur_guardian_model = new_o.GetComponent<GuardianModel>();
			
			// init mainui character model.
			new_o.transform.parent = obj_root;
			new_o.transform.localRotation = Quaternion.identity;
			new_o.transform.localPosition = pos;
			cur_guardian_model.Start_Stand();
			ModifyRenderQueue mrq = cur_guardian_model.gameObject.AddComponent<ModifyRenderQueue>();
			mrq.children = true;
			mrq.queue_base = ModifyRenderQueue.QueueTag.Geometry;
			mrq.queue_offset = render_queue_offset;
			mrq.Reset();

			list_guardian_model.Add(cur_guardian_model);

			// prepare tooltip
			List<GarriNex.SandBox.SkillActive> list_skill_active = new List<GarriNex.SandBox.SkillActive>();
			// Skill slots 1 to 4 are read and null slots skipped, so tooltips stay packed with no
			// gaps.
			for( int i=1; i<=4; i++ ) {
				GarriNex.SandBox.SkillActive sa = guardian.GetSkill(i);
				if( sa != null ) {
					list_skill_active.Add(sa);
				}
			}
			
			for( int i=0; i<list_skill_active.Count; i++ ) {
				Vector3 pos_tooltip = new Vector3();
				pos_tooltip.Set(-0.50f, i*0.8f, 0.0f);
				GameObject new_tooltip = GameObject.Instantiate(source_tooltip.gameObject) as GameObject;
				new_tooltip.transform.parent = new_o.transform;
				new_tooltip.transform.localPosition = pos_tooltip;
				new_tooltip.transform.localRotation = Quaternion.Euler(0.0f, 180.0f, 0.0f);
				UI_SelectSkill_TestTip script = new_tooltip.GetComponent<UI_SelectSkill_TestTip>();
				script.board.render_queue_offset = render_queue_offset + 1;
				script.txt_name.render_queue_offset = render_queue_offset + 2;
				script.txt_desc.render_queue_offset = render_queue_offset + 2;
				
				try {
					script.Setup(list_skill_active[i]);
				}
				catch( Exception ix ) {
					script.board.SetTexture(script.tex_board[1]);
					script.txt_name.SetText(
						string.Format("Guardian: {0} - ( {1} )",
						              guardian.GetName(),
					              guardian.RefId));
					script.txt_name.SetColor(Color.blue);
					script.txt_desc.SetText(string.Format("Error Skill ID : {0}", list_skill_active[i].GetSkillID()));
					script.txt_desc.SetColor(Color.green);
					script.gameObject.SetActive(true);
					Debug.LogError(ix.ToString());
				}
			}
		}

		IEnumerator OnBtnGuardianGrade(ButtonControl b) {
			int index = -1;
			// Finds the pressed button's position; a button not in the array leaves -1 and nothing
			// happens.
			for( int i=0; i<btn_guardian_grade.Length; i++ ) {
				if( b == btn_guardian_grade[i] ) {
					index = i; break;
				}
			}

			if( index == 7 ) {
				tr_btn_root.gameObject.SetActive(true);
				tr_btnset_guardian.gameObject.SetActive(false);
			}
			else if( index == 8 ) { // reload
				// Destroying the models also removes their child tooltips. Clearing the flag lets
				// the next grade press load again; without a reload, further grade presses are
				// ignored.
				foreach( GuardianModel gm in list_guardian_model ) {
					GameObject.Destroy(gm.gameObject);
				}
				list_guardian_model.Clear();
				loaded_guardian = false;
			}
			else if( index != -1 && loaded_guardian == false ) {
				List<GarriNex.SandBox.Guardian> list_guardian = GetGuardianList(index);
				for( int i=0; i<list_guardian.Count; i++ ) {
					// Ten per row, spaced 6 apart toward negative x and z. For example i=12 gives
					// x=3, y=1, position (-18,0,-6) and offset 990, each row lowering the queue
					// offset by 5.
					int x = (i % 10) + 1;
					int y = (i / 10);
					Vector3 guardian_pos = new Vector3( -(x*6), 0.0f, -(y*6) );
					int render_queue_offset = 995 - (y*5);
					yield return StartCoroutine(_PrepareGuardian(list_guardian[i], guardian_pos, render_queue_offset));
				}
				loaded_guardian = true;
			}
		}

		// MONSTER
		public IEnumerator _PrepareMonster(GarriNex.SandBox.RefMonster.RefMonster_Record rmr, Vector3 pos, int render_queue_offset) {
			AssetLoadResult ar = new AssetLoadResult();
			yield return StartCoroutine( FieldMonster.CreateMonster(rmr, ar) );
			if( ar.obj_result == null ) {
				Debug.LogError("Load MonsterModel Error - " + rmr.resource);
				yield break;
			}
			GameObject new_o = ar.obj_result as GameObject;
			FieldMonster cur_monster_model = new_o.GetComponent<FieldMonster>();
			
			// init mainui character model.
			new_o.transform.parent = obj_root;
			new_o.transform.localRotation = Quaternion.identity;
			new_o.transform.localPosition = pos;
			cur_monster_model.Start_Stand();
			ModifyRenderQueue mrq = cur_monster_model.gameObject.AddComponent<ModifyRenderQueue>();
			mrq.children = true;
			mrq.queue_base = ModifyRenderQueue.QueueTag.Geometry;
			mrq.queue_offset = render_queue_offset;
			mrq.Reset();
			
			list_monster_model.Add(cur_monster_model);
			
			// prepare tooltip
			List<GarriNex.SandBox.SkillActive> list_skill_active = new List<GarriNex.SandBox.SkillActive>();
			// Five skill slots are checked; an id of 0 means an empty slot and is skipped.
			if( rmr.skill_id1 != 0 ) {
				GarriNex.SandBox.SkillActive sa = new GarriNex.SandBox.SkillActive(null);
				sa.Init((int)rmr.skill_id1, 1);
				if( sa != null ) {
					list_skill_active.Add(sa);
				}
			}
			if( rmr.skill_id2 != 0 ) {
				GarriNex.SandBox.SkillActive sa = new GarriNex.SandBox.SkillActive(null);
				sa.Init((int)rmr.skill_id2, 1);
				if( sa != null ) {
					list_skill_active.Add(sa);
				}
			}
			if( rmr.skill_id3 != 0 ) {
				GarriNex.SandBox.SkillActive sa = new GarriNex.SandBox.SkillActive(null);
				sa.Init((int)rmr.skill_id3, 1);
				if( sa != null ) {
					list_skill_active.Add(sa);
				}
			}
			if( rmr.skill_id4 != 0 ) {
				GarriNex.SandBox.SkillActive sa = new GarriNex.SandBox.SkillActive(null);
				sa.Init((int)rmr.skill_id4, 1);
				if( sa != null ) {
					list_skill_active.Add(sa);
				}
			}
			if( rmr.skill_id5 != 0 ) {
				GarriNex.SandBox.SkillActive sa = new GarriNex.SandBox.SkillActive(null);
				sa.Init((int)rmr.skill_id5, 1);
				if( sa != null ) {
					list_skill_active.Add(sa);
				}
			}

			for( int i=0; i<list_skill_active.Count; i++ ) {
				Vector3 pos_tooltip = new Vector3();
				pos_tooltip.Set(-0.50f, i*0.8f, 0.0f);
				GameObject new_tooltip = GameObject.Instantiate(source_tooltip.gameObject) as GameObject;
				new_tooltip.transform.parent = new_o.transform;
				new_tooltip.transform.localPosition = pos_tooltip;
				new_tooltip.transform.localRotation = Quaternion.Euler(0.0f, 180.0f, 0.0f);
				UI_SelectSkill_TestTip script = new_tooltip.GetComponent<UI_SelectSkill_TestTip>();
				script.board.render_queue_offset = render_queue_offset + 1;
				script.txt_name.render_queue_offset = render_queue_offset + 2;
				script.txt_desc.render_queue_offset = render_queue_offset + 2;
				
				try {
					script.Setup(list_skill_active[i]);
				}
				catch( Exception ix ) {
					script.board.SetTexture(script.tex_board[1]);
					script.txt_name.SetText(
						string.Format("Monster: {0} - ( {1} )",
					              GarriNex.SandBox.RefGameText.GetName((int)rmr.ref_id),
					              (int)rmr.ref_id));
					script.txt_name.SetColor(Color.blue);
					script.txt_desc.SetText(string.Format("Error Skill ID : {0}", list_skill_active[i].GetSkillID()));
					script.txt_desc.SetColor(Color.green);
					script.gameObject.SetActive(true);
					Debug.LogError(ix.ToString());
				}
			}
		}

		IEnumerator OnBtnMonsterSeason(ButtonControl b) {
			int index = -1;
			for( int i=0; i<btn_monster_season.Length; i++ ) {
				if( b == btn_monster_season[i] ) {
					index = i; break;
				}
			}

			// Ranges are half-open, so index 1 takes 200000 <= ref_id < 201000. Other indices
			// leave both at 0; index 0 skips the range test below.
			int min_ref_id = 0, max_ref_id = 0;
			switch( index ) {
			case 1: min_ref_id = 200000; max_ref_id = 201000; break;
			case 2: min_ref_id = 201000; max_ref_id = 202000; break;
			case 3: min_ref_id = 202000; max_ref_id = 300000; break;
			}

			if( index == 4 ) {
				tr_btn_root.gameObject.SetActive(true);
				tr_btnset_monster.gameObject.SetActive(false);
			}
			else if( index == 5 ) { // reload
				foreach( FieldMonster fm in list_monster_model ) {
					GameObject.Destroy(fm.gameObject);
				}
				list_monster_model.Clear();
				loaded_monster = false;
			}
			else if( index != -1 && loaded_monster == false ) {
				List<GarriNex.SandBox.RefMonster.RefMonster_Record> list_monster = GetMonsterList();
				List<GarriNex.SandBox.RefMonster.RefMonster_Record> list_selected_monster = new List<GarriNex.SandBox.RefMonster.RefMonster_Record>();
				for( int i=0; i<list_monster.Count; i++ ) {
					if( index == 0 ||
					   (list_monster[i].ref_id >= min_ref_id && list_monster[i].ref_id < max_ref_id)
					  ) {
						list_selected_monster.Add(list_monster[i]);
					}
				}
				// Sorted by ascending ref_id so grid order follows id order.
				list_selected_monster.Sort(new CompareMonster());
				for( int i=0; i<list_selected_monster.Count; i++ ) {
					// Ten per row toward positive x, 6 apart, with rows 8 apart. For example i=12
					// gives position (18,0,-8) and offset 990.
					int x = (i % 10) + 1;
					int z = (i / 10);
					Vector3 monster_pos = new Vector3( (x*6), 0.0f, -(z*8) );
					int render_queue_offset = 995 - (z*5);
					yield return StartCoroutine(_PrepareMonster(list_selected_monster[i], monster_pos, render_queue_offset));
				}
				loaded_monster = true;
			}
			
		}

		/// <summary>
		/// Makes a temporary guardian for each table record whose grade matches, with 0 matching
		/// all, via MakeForTemp(ref_id, 1, 20, 0). SetSkillActive runs so that GetSkill in
		/// _PrepareGuardian has skills to return. The result is sorted by CompareGuardian.
		/// </summary>
		List<GarriNex.SandBox.Guardian> GetGuardianList(int grade) {
			List<GarriNex.SandBox.Guardian> r = new List<GarriNex.SandBox.Guardian>();
			foreach( KeyValuePair<int, GarriNex.SandBox.RefGuardian.RefGuardian_Record> kv in GarriNex.SandBox.RefGuardian.GetInstance()._table_data ) {
				if( grade == 0 || grade == kv.Value.grade ) {
					GarriNex.SandBox.Guardian g = new GarriNex.SandBox.Guardian();
					g.MakeForTemp(kv.Value.ref_id, 1, 20, 0);
					g.SetSkillActive();
					r.Add(g);
				}
			}
			r.Sort(new CompareGuardian());
			return r;
		}

		/// <summary>
		/// Copies every monster table record in dictionary order; the caller filters and sorts, so
		/// that order doesn't matter.
		/// </summary>
		List<GarriNex.SandBox.RefMonster.RefMonster_Record> GetMonsterList() {
			List<GarriNex.SandBox.RefMonster.RefMonster_Record> r = new List<GarriNex.SandBox.RefMonster.RefMonster_Record>();
			foreach( KeyValuePair<int, GarriNex.SandBox.RefMonster.RefMonster_Record> kv in GarriNex.SandBox.RefMonster.GetInstance()._table_data ) {
				r.Add(kv.Value);
			}
			return r;
		}

		/// <summary>
		/// Higher grade value first, then ascending RefId within a grade. Grades 5 and 3 put the
		/// grade-5 guardian first; two grade-3 guardians with ids 40 and 12 put 12 first.
		/// </summary>
		public class CompareGuardian : IComparer<GarriNex.SandBox.Guardian> {
			public int Compare(GarriNex.SandBox.Guardian a, GarriNex.SandBox.Guardian b) {
				if( a.GetGrade() < b.GetGrade() )
					return 1;
				else if( a.GetGrade() > b.GetGrade() )
					return -1;
				else if( a.RefId < b.RefId ) return -1;
				else if( a.RefId > b.RefId ) return 1;
				return 0;
			}
		}

		/// <summary>
		/// Ascending ref_id; equal ids compare as 0.
		/// </summary>
		public class CompareMonster : IComparer<GarriNex.SandBox.RefMonster.RefMonster_Record> {
			public int Compare(GarriNex.SandBox.RefMonster.RefMonster_Record a, GarriNex.SandBox.RefMonster.RefMonster_Record b) {
				if( a.ref_id < b.ref_id ) return -1;
				else if( a.ref_id > b.ref_id ) return 1;
				return 0;
			}
		}
	}
}
