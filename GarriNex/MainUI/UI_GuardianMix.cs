/*
 * Drives a popup for combining guardians from recipes. It lists the mixable recipes, with
 * limited-event recipes first and the rest grouped by grade, shows the chosen target's 3D model
 * and its material needs, lets the player pick which owned max-level guardians to spend, and then
 * sends the combine request. State moves in a fixed order: Show builds the recipe list,
 * OnSelChanged picks a target and calls ShowGuardianMaterial, OnBtnStartSelect enters material
 * mode, taps toggle guardians into dic_material_guardian, ProcessNextSequence freezes them into
 * list_req_material and sets all_ready_mix, and a second OnBtnStartSelect sends them. The scroll
 * list reuses pooled rows, and every rebuild bumps data_revision_id so Update throws away a model
 * load started for an older list. Model loading runs as a coroutine on MainControl and passes its
 * result to Update through flags instead of touching g_model directly.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GarriNex.SandBox;
using GarriNex.Popup;
using GarriNex.Effect;
using TelteLor;
using TelteLor.UI;
using TelteLor.Scene;
using TelteLor.MiniJSON;

namespace GarriNex.MainUI
{
	[RequireComponent( typeof( PopupPanel ) )]
	public class UI_GuardianMix : ScrollBoardControl
	{
		/// <summary>
		/// Single shared panel; stays null until the instance getter first runs.
		/// </summary>
		private static UI_GuardianMix	_instance;

		/// <summary>
		/// Reports false when the panel was never created, without creating it the way the instance
		/// getter would.
		/// </summary>
		public static bool	IsVisible()
		{
			if ( _instance == null ) {
				return false;
			}
			return _instance.gameObject.activeSelf;
		}

		/// <summary>
		/// Creates the panel on first access from the ui/UI_GuardianMix resource prefab, attaches
		/// it under the current camera and runs InitSingleton, which leaves it inactive until Show.
		/// If the prefab lacks this component, _instance stays null and the next access
		/// instantiates again.
		/// </summary>
		public static UI_GuardianMix instance {
			get {
				if ( _instance == null ) {
					// create ui from resource
					GameObject	go = (GameObject) Instantiate( Resources.Load( "ui/UI_GuardianMix", typeof( GameObject ) ) );
					_instance = go.GetComponent<UI_GuardianMix>();
					if ( _instance != null ) {
						// attach to the hierarchy branch of current camera
						MainUI_AttachData.AttachToCamera( _instance );
						go.SetActive(true);
						// initialize script
						_instance.SendMessage("InitSingleton");
					}
				}

				return _instance;
			}
		}

		/// <summary>
		/// Level and enchant level passed to Guardian.MakeForBook when the book-style lists are
		/// built.
		/// </summary>
		public	int		guardian_level = 20;
		public	int		guardian_enchanted_level = 5;

		public	ButtonControl	btn_close;
		public	ButtonControl	btn_back;

		/// <summary>
		/// Templates only: pooled copies are spawned from these, and Show hides the originals.
		/// </summary>
		public	UI_Guardian_Row	row_source;
		public	UI_Guardian_Row	row_separator;
		public	UI_Guardian_Desc	desc;

		/// <summary>
		/// Marker placed over the material slot of the sequence last toggled in material mode.
		/// </summary>
		public MeshSprite	slot_select;

		public	ButtonControl	btn_start_select;
		public	ButtonControl	btn_next_sequence;
		public	TextLabel	txt_able_mix;
		/// <summary>
		/// Selection highlight that OnSelChanged reparents onto the selected list slot; it must be
		/// moved back to scroll_root before rows are despawned.
		/// </summary>
		public	MeshSprite	ms_select_slot;

		/// <summary>
		/// RefreshDatas uses clipper_normal for the recipe list and the material lists use
		/// clipper_select; only one is active at a time, and it is assigned to the inherited
		/// clipper.
		/// </summary>
		public	Clipper		clipper_normal;
		public	Clipper		clipper_select;
		public	UI_GuardianBook_Tab[]	tabs;

		public	UI_LoadingIndicator	ui_loading;

		public	Transform	model_pos;
		public	Transform	effect_pos;

		public	Transform	guardian_info;
		public	Transform	guardian_recommand;
		public	Transform	material_tooltip;
		public	Transform	mix_over_count;

		public	Transform	mat_root;
		public	Collider	rotate_area;
		/// <summary>
		/// Positions for mat_root indexed by count - 2, where count is the number of material slots
		/// the recipe uses.
		/// </summary>
		public	Vector3[]	mat_root_pos;

		// Left Side
		public	TextLabel	txt_guardian_name;
		public	TextLabel	txt_max_level;
		public	TextLabel	txt_attack;
		public	TextLabel	txt_attack_add;
		public	TextLabel	txt_shield;
		public	TextLabel	txt_shield_add;
		public	TextLabel	txt_mix_cost;
		public	TextLabel	selected_mat_name;
		public	TextLabel	selected_mat_desc;

		// Right Side
		public	MeshSprite	ms_guardian_type;
		public	MeshSpriteArray	msa_guardian_grade;
		public	TextLabel	txt_cost;
		public	TextLabel	txt_guardian_type;
		public	TextLabel	txt_enchant_level;

		public	UI_Guardian_Item[]	mat_guardian_slot;
		public	ButtonControl[]		mat_guardian_slot_btn;
		public	TextLabel[]			mat_guardian_cost;
		public	Texture[]			tex_type_guardian;
		public	Texture[]			tex_btn_frame;
		public	FrameBoard			frame_btn_start;
		public	FrameBoard			frame_btn_mat_select;

		/// <summary>
		/// Outcome of the last ShowGuardianMaterial check, read by OnBtnStartSelect to choose a
		/// warning or enter material mode.
		/// </summary>
		public	MatStep		mat_step = MatStep.None;

		private	PopupPanel		popup_panel;

		private	int				cur_tab;
		private	UI_Guardian_Item	selected_slot_item;
		private	UI_Guardian_Row		selected_row;
		private	UI_Guardian_Item		down_item;

		/// <summary>
		/// Model currently shown under model_pos; Update replaces it when a load finishes for the
		/// current list revision.
		/// </summary>
		private	GuardianModel	g_model;
		private	bool			deferred_load_model;
		private	Guardian		load_model_target;
		private	bool			model_loading;
		private	bool			model_loading_completed;
		/// <summary>
		/// Finished load result, kept hidden until Update either promotes it to g_model or destroys
		/// it.
		/// </summary>
		private	GuardianModel	loaded_g_model;

		/// <summary>
		/// target_angle is changed by drags and reset by a finished load; cur_angle follows it and
		/// the rotation is rewritten only in frames where they differ.
		/// </summary>
		private	float	target_angle;
		private	float	cur_angle;
		private	bool	rotating;

		/// <summary>
		/// Rest rotation of model_pos captured in InitSingleton; every yaw is applied on top of it.
		/// </summary>
		private	Quaternion	or_rotation;

		/// <summary>
		/// Material picks per recipe sequence: the key is the 1-based sequence and the value holds
		/// the uids of the guardians picked for it.
		/// </summary>
		private	Dictionary<int,List<long>>				dic_material_guardian = new Dictionary<int, List<long>>();
		/// <summary>
		/// Incremented on every list rebuild; _LoadModel copies it into load_revision_id so Update
		/// can tell whether a result is still wanted.
		/// </summary>
		private	int										data_revision_id;
		private	int										load_revision_id;
		/// <summary>
		/// Counts finished loads so that unused assets are unloaded on every fifth one.
		/// </summary>
		private	int										load_model_count;

		/// <summary>
		/// True while the list shows the player's candidate materials instead of recipes; taps then
		/// toggle material picks.
		/// </summary>
		private	bool input_matrial_mode;
		/// <summary>
		/// Picked count per sequence, indexed by sequence - 1, which gives room for four material
		/// sequences.
		/// </summary>
		private	int[] selected_count = new int[4];
		/// <summary>
		/// Material records of the selected recipe in sequence order; position i corresponds to the
		/// sequence i + 1 that FindSequence returns.
		/// </summary>
		private List<RefGuardianRecipeMaterial.RefGuardianRecipeMaterial_Record> list_select_rmr = new List<RefGuardianRecipeMaterial.RefGuardianRecipeMaterial_Record>();
		/// <summary>
		/// Uid lists sent with the combine request, one per sequence, filled by
		/// ProcessNextSequence.
		/// </summary>
		private List<List<long>> list_req_material = new List<List<long>>();
		private	int	selected_recipe_id;
		/// <summary>
		/// Set by ProcessNextSequence once every material is picked; it makes the start button send
		/// the request instead of entering material mode.
		/// </summary>
		private	bool all_ready_mix;

		private	UI_Guardian_Item	down_mat_slot;
		/// <summary>
		/// Reused vector for the limited separator's title scale.
		/// </summary>
		private	Vector3	scale_en = default( Vector3 );

		/// <summary>
		/// Runs once from the instance getter: captures the model's rest rotation, wires the
		/// buttons by method name and deactivates the panel so it stays hidden until Show.
		/// </summary>
		void	InitSingleton()
		{
			ui_loading.gameObject.SetActive( false );

			or_rotation = model_pos.localRotation;

			popup_panel = GetComponent<PopupPanel>();

			desc.SetDescType( UI_Guardian_Desc.GuardianDescType.Mix );

			btn_close.SetCallback( gameObject, "OnBtnClose" );
			btn_back.SetCallback( gameObject, "OnBtnBack" );

			foreach ( var btn in mat_guardian_slot_btn ) {
				btn.SetCallback( gameObject, "OnBtnMatGuardianSlot" );
			}

			btn_start_select.SetCallback( gameObject, "OnBtnStartSelect" );
			btn_next_sequence.SetCallback( gameObject, "OnBtnNextSequence" );

			gameObject.SetActive( false );
		}

		/// <summary>
		/// Resets to the recipe-list state, rebuilds the list, raises the input layer so this panel
		/// takes touches, and hides the bottom hud, the condition UI and the character and leader
		/// guardian models behind it.
		/// </summary>
		public	void	Show()
		{
			guardian_info.gameObject.SetActive( false );
			material_tooltip.gameObject.SetActive( false );
			mix_over_count.gameObject.SetActive( false );
			input_matrial_mode = false;
			all_ready_mix = false;

			RefreshDatas();

			// This LayerUp is balanced by the LayerDown in CloseUI; RefreshLimitedTime calls Show
			// again and lowers the layer itself right after.
			InputModule.LayerUp();
			BaseControl.SetInputLayer( transform, InputModule.layer );

			gameObject.SetActive( true );
			popup_panel.FadeIn();

			// Hides the templates so only their pooled copies show in the list.
			HideItem( row_source.transform );
			HideItem( row_separator.transform );
			HideItem( desc.transform );


			BgManager.HideMainHud_Bottom();
			UI_Condition.instance.Hide();
			MainControl.instance.GetCharModel().gameObject.SetActive( false );
			if ( MainControl.instance.GetLeaderGuardianModel() != null ) {
				MainControl.instance.GetLeaderGuardianModel().gameObject.SetActive( false );
			}
			BgManager.instance.FadeIn();
		}

		/// <summary>
		/// Deselects first so the desc leaves its row and the highlight leaves its slot, then
		/// despawns every row. It fades the panel out and brings back the condition UI and
		/// character models that Show hid.
		/// </summary>
		public void CloseUI()
		{
			OnSameGuardianSelClicked();
			HideItem( desc.transform );

			RemoveAllItems();

			InputModule.LayerDown();

			popup_panel.FadeOut();

			UI_Condition.instance.Show();
			MainControl.instance.GetCharModel().gameObject.SetActive( true );
			if ( MainControl.instance.GetLeaderGuardianModel() != null ) {
				MainControl.instance.GetLeaderGuardianModel().gameObject.SetActive( true );
			}

		}

		/// <summary>
		/// Used by the close button; after a successful combine only CloseUI runs, because that
		/// path starts its own background transition.
		/// </summary>
		public	void	Hide()
		{
			CloseUI();

			BgManager.instance.Start_Transition( BgManager.Step.CurrentSwipe );
			BgManager.instance.FadeOut();
		}

		/// <summary>
		/// Deactivates the panel only once a fade-out ends, so the fade itself stays visible.
		/// </summary>
		void	OnFadeEnd( bool is_fade_out )
		{
			if ( is_fade_out ) {
				gameObject.SetActive( false );
			}
		}

		// Buttons
		private	void	OnBtnClose( ButtonControl b )
		{
			Hide();
		}

		/// <summary>
		/// Leaves material mode without combining: swaps the close button back in, drops the ready
		/// flag and rebuilds the recipe list, which also clears the selection.
		/// </summary>
		private	void	OnBtnBack( ButtonControl b )
		{
			btn_close.gameObject.SetActive( true );
			btn_back.gameObject.SetActive( false );

			guardian_info.gameObject.SetActive( false );

			input_matrial_mode = false;
			all_ready_mix = false;

			RefreshDatas();
		}


		/// <summary>
		/// Spawns a pooled copy of the row template under the scroll root and points it back at
		/// this panel; MakeSeparator does the same with the separator template.
		/// </summary>
		private	UI_Guardian_Row	MakeRow()
		{
			Transform	t = Pool.Spawn( row_source.transform );
			t.gameObject.SetActive( true );
			ChildAttachData.AttachToParent( scroll_root, t );
			UI_Guardian_Row	row = t.GetComponent<UI_Guardian_Row>();
			row.owner = this;
			return	row;
		}

		private	UI_Guardian_Row	MakeSeparator()
		{
			Transform	t = Pool.Spawn( row_separator.transform );
			t.gameObject.SetActive( true );
			ChildAttachData.AttachToParent( scroll_root, t );
			UI_Guardian_Row	row = t.GetComponent<UI_Guardian_Row>();
			row.owner = this;
			return	row;
		}

		/// <summary>
		/// Builds book-style guardians whose type matches the current tab, where tab 0 selects type
		/// 1, and sorts them with CompareGuardian.
		/// </summary>
		private	Guardian[]	MakeData()
		{
			List<Guardian> list = new List<Guardian>();

			foreach ( var r in RefGuardian.GetInstance()._table_data ) {
				if ( (int)r.Value.type == ( cur_tab + 1 ) ) {
					Guardian g = new Guardian();
					g.MakeForBook( (int)r.Value.ref_id, guardian_level, guardian_enchanted_level );
					list.Add( g );
				}
			}
			// 등급순, 이름순
			list.Sort( new CompareGuardian() );
			return	list.ToArray();
		}

		/// <summary>
		/// Same filter as MakeData, but grouped into lists keyed by the table's grade, each list
		/// left in table order.
		/// </summary>
		private	Dictionary<int, List<Guardian>> MakeDataByGrade()
		{
			Dictionary<int, List<Guardian>> dic_grade = new Dictionary<int, List<Guardian>>();

			foreach ( var r in RefGuardian.GetInstance()._table_data ) {
				if ( (int)r.Value.type == ( cur_tab + 1 ) ) {
					Guardian g = new Guardian();
					g.MakeForBook( (int)r.Value.ref_id, guardian_level, guardian_enchanted_level );

					if ( dic_grade.ContainsKey( (int)r.Value.grade ) == false ) {
						List<Guardian> list = new List<Guardian>();
						list.Add( g );
						dic_grade.Add( (int)r.Value.grade, list );
					} else {
						dic_grade[(int)r.Value.grade].Add( g );
					}
				}
			}
			return	dic_grade;
		}

		/// <summary>
		/// Every table entry regardless of tab, sorted with CompareGuardian.
		/// </summary>
		private	Guardian[]	MakeDataByGradeAll()
		{
			List<Guardian> list = new List<Guardian>();
			foreach( var r in RefGuardian.GetInstance()._table_data ) {
				Guardian	g = new Guardian();
				g.MakeForBook( (int)r.Value.ref_id, guardian_level, guardian_enchanted_level );
				list.Add( g );
			}
			list.Sort( new CompareGuardian() );
			return	list.ToArray();
		}

		/// <summary>
		/// One guardian per recipe target, skipping recipes that have a schedule record.
		/// </summary>
		private	Guardian[]	MakeGuardianRecipe()
		{
			List<Guardian> list = new List<Guardian>();

			foreach ( var r in RefGuardianRecipe.GetInstance()._table_data ) {
				if ( null != RefGuardianRecipeSchedule.GetInstance().Get( (int)r.Value.ref_id ) ) {
					continue;
				}
				Guardian g = new Guardian();
				g.MakeForTemp( (int)r.Value.target_guardian_ref_id, 1, 20, 0 );
				list.Add( g );
			}
			// 등급순, 이름순
			list.Sort( new CompareGuardian() );
			return	list.ToArray();
		}

		/// <summary>
		/// Same recipe filter as MakeGuardianRecipe, grouped by the built guardian's grade; the
		/// lists are left unsorted here and RefreshDatas sorts them.
		/// </summary>
		private	Dictionary<int, List<Guardian>> MakeRecipeByGradeList()
		{
			Dictionary<int, List<Guardian>> dic_grade = new Dictionary<int, List<Guardian>>();

			foreach ( var r in RefGuardianRecipe.GetInstance()._table_data ) {
				if ( null != RefGuardianRecipeSchedule.GetInstance().Get( (int)r.Value.ref_id ) ) {
					continue;
				}
				Guardian g = new Guardian();
				g.MakeForTemp( (int)r.Value.target_guardian_ref_id, 1, 20, 0 );

				if ( dic_grade.ContainsKey( g.GetGrade() ) == false ) {
					List<Guardian> list = new List<Guardian>();
					list.Add( g );
					dic_grade.Add( g.GetGrade(), list );
				} else {
					dic_grade[g.GetGrade()].Add( g );
				}
			}

			return	dic_grade;
		}

		/// <summary>
		/// Collects the targets of recipes tied to currently available events and keeps the first
		/// such event in limited_recipe_info for the countdown. limited_recipe_info is reset first,
		/// so the countdown stops when no event qualifies.
		/// </summary>
		private Guardian[] MakeLimitedGuardianRecipe()
		{
			List<Guardian> list = new List<Guardian>();

			bool exist_ready = false;
			limited_recipe_info = null;

			EventInfo[]	events = EventManager.GetInstance().GetAvailableEvents( 21 );

			foreach ( EventInfo e in events ) {
				if ( false == e.IsAvailable() ) {
					continue;
				}

				RefGuardianRecipe.RefGuardianRecipe_Record record = RefGuardianRecipe.GetGuardianRecipe( e.event_ref_id );
				if ( null != record ) {
					Guardian g = new Guardian();
					g.MakeForTemp( (int)record.target_guardian_ref_id, 1, 20, 0 );
					list.Add( g );
				}

				if ( false == exist_ready && null != record ) {
					limited_recipe_info = e;
					exist_ready = true;
				}
			}

			list.Sort( new CompareGuardian() );
			return list.ToArray();
		}

		private UI_Guardian_Row limited_separator;
		private EventInfo limited_recipe_info;
		private float next_time;

		/// <summary>
		/// Writes the countdown into the limited separator's title and schedules the next update
		/// one second later. When the remaining-time text comes back empty, the panel rebuilds
		/// through Show so the expired recipes drop out.
		/// </summary>
		private void RefreshLimitedTime()
		{
			if ( null != limited_recipe_info ) {
				string remain_text = limited_recipe_info.GetRemainTimeTextForLimitedGuardianMix();
				
				if ( remain_text == string.Empty ) {
					Show();
					// Show raised the input layer again; lowering it here keeps the layer where it
					// was before the rebuild.
					InputModule.LayerDown();
					BaseControl.SetInputLayer( transform, InputModule.layer );
				} else {
					string group_title = string.Format( "{0} ({1})", MultiLangTable.GetString( "GUARDIAN_MIX_SEASON_RECIPE" ), remain_text );
					limited_separator.sub_title.SetText( group_title );
					// 문장이 길어서 잘리는 문제 수정
					if ( MultiLangTable.GetCurLanguage() == MultiLangType.ENGLISH ) {
						scale_en.Set( 0.07976411f, 0.07976411f, 0.07976411f );
					} else {
						scale_en.Set( 0.09949176f, 0.09949176f, 0.09949176f );
					}
					limited_separator.sub_title.transform.localScale = scale_en;

					// Update calls this method again once Time.time passes next_time.
					next_time = Time.time + 1f;
				}
			}
		}

		/// <summary>
		/// Lays guardians out over as many rows as needed and hides the unused slots of the last
		/// row. For example, 7 guardians in rows of 4 slots give Ceil(7 / 4.0) = 2 rows, the second
		/// showing 3 slots and hiding 1.
		/// </summary>
		private void MakeRow( List<UI_Guardian_Row> item_list, Guardian[] g_array )
		{
			int row_count = (int)Mathf.Ceil( g_array.Length / (float)row_source.slots.Length );
			for ( int i = 0; i < row_count; i++ ) {
				UI_Guardian_Row row = MakeRow();
				for ( int k = 0; k < row_source.slots.Length; k++ ) {
					int index = ( i * row_source.slots.Length ) + k;
					if ( index >= g_array.Length ) {
						row.slots[k].gameObject.SetActive( false );
					} else {
						row.slots[k].gameObject.SetActive( true );
						row.slots[k].icon_new.gameObject.SetActive( false );
						row.slots[k].SetupForBook( g_array[index], true );
						row.slots[k].txt_level_max.gameObject.SetActive( false );
					}
				}
				item_list.Add( row );
			}
		}

		/// <summary>
		/// Rebuilds the recipe list from scratch: despawns the old rows, adds the limited-event
		/// section if there is one, then one separator and its rows per grade. Bumping
		/// data_revision_id first makes Update discard any model load still running for the old
		/// list.
		/// </summary>
		private void	RefreshDatas()
		{
			data_revision_id++;

			HideItem( desc.transform );
			RemoveAllItems();

			List<UI_Guardian_Row> item_list = new List<UI_Guardian_Row>();

			// limited recipe
			Guardian[] lg_array = MakeLimitedGuardianRecipe();
			if ( 0 < lg_array.Length ) {
				limited_separator = MakeSeparator();
				item_list.Add( limited_separator );
				limited_separator.item_count.SetText( string.Format( "{0}", lg_array.Length ) );
				MakeRow( item_list, lg_array );
				RefreshLimitedTime();
			}

			// recipe
			Dictionary<int, List<Guardian>> dic_grade = MakeRecipeByGradeList();
			// Sorting ascending and then reversing puts the highest grade first; each grade's list
			// is sorted with CompareGuardian as it is inserted.
			List<int>	grade_list = dic_grade.Keys.ToList<int>();
			grade_list.Sort();
			Dictionary<int, List<Guardian>> sorted_dic_grade = new Dictionary<int, List<Guardian>>();
			var total_count = 0;
			grade_list.Reverse();
			foreach( var gr in grade_list ) {
				total_count += dic_grade[gr].Count;
				dic_grade[gr].Sort( new CompareGuardian() );
				sorted_dic_grade.Add( gr, dic_grade[gr] );
			}
			// The lists themselves are shared with sorted_dic_grade; clearing removes only
			// dic_grade's own entries.
			dic_grade.Clear();

			foreach ( var gr in sorted_dic_grade ) {
				// make group title
				var separator = MakeSeparator();
				item_list.Add( separator );

				int row_count = (int)Mathf.Ceil( gr.Value.Count / (float)row_source.slots.Length );
				for ( int i = 0; i < row_count; i++ ) {
					UI_Guardian_Row row = MakeRow();
					for ( int k = 0; k < row_source.slots.Length; k++ ) {
						int index = ( i * row_source.slots.Length ) + k;
						if ( index >= gr.Value.Count ) {
							row.slots[k].gameObject.SetActive( false );
						} else {
							row.slots[k].gameObject.SetActive( true );
							row.slots[k].SetupForBook( gr.Value[index], true );
							row.slots[k].txt_level_max.gameObject.SetActive( false );
						}
					}
					item_list.Add( row );
				}

				// The localized title key ends in the grade, so grade 5 looks up
				// GUARDIAN_GRADE_INFO_STAR_5.
				string group_title = String.Format( "GUARDIAN_GRADE_INFO_STAR_{0}", gr.Key );
				separator.sub_title.SetText( MultiLangTable.GetString( group_title ) );
				separator.item_count.SetText( gr.Value.Count.ToString() );
			}

			// Hands the rows to the scroll base and switches to the recipe clipper before
			// PostBuildItemList runs.
			items = item_list.ToArray();

			clipper_select.gameObject.SetActive( false );
			clipper_normal.gameObject.SetActive( true );
			clipper = clipper_normal;

			PostBuildItemList();
		}

		/// <summary>
		/// Owned guardians that can fill one material record. The slot query gets the record's ref
		/// id plus grade = material_type % 10 and type = material_type / 10, and only guardians at
		/// exactly level 20 that are not selected as skills are kept. For example, material_type 53
		/// passes grade 3 and type 5.
		/// </summary>
		private	Guardian[]	GetMaterialGuardian( RefGuardianRecipeMaterial.RefGuardianRecipeMaterial_Record rmr )
		{
			int req_grade = (int)rmr.material_type % 10;
			int req_type = (int)rmr.material_type /10;
			Dictionary<long, Guardian> guardians = GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot().GetListByCondition( (int)rmr.material_ref_id, req_grade, req_type );
			List<Guardian>	list = new List<Guardian>();
			var selected_skill = MainControl.instance.GetCharModel().char_data.GetSkillSelected();
			foreach ( var g in guardians ) {
				if ( g.Value.Level == 20 && false == selected_skill.IsSelectedSkillId( g.Value.GuardianUid ) ) {
					list.Add( g.Value );
				}
			}
			return	list.ToArray();
		}

		/// <summary>
		/// Candidate list for a single material record, shown with the selection clipper and with
		/// level labels visible.
		/// </summary>
		private	void	RefreshDatasByCondition( RefGuardianRecipeMaterial.RefGuardianRecipeMaterial_Record rmr )
		{
			data_revision_id++;

			HideItem( desc.transform );
			RemoveAllItems();

			List<UI_Guardian_Row> item_list = new List<UI_Guardian_Row>();

			Guardian[] g_array = GetMaterialGuardian( rmr );

			int row_count = (int)Mathf.Ceil( g_array.Length / (float)row_source.slots.Length );
			for ( int i = 0; i < row_count; i++ ) {
				UI_Guardian_Row row = MakeRow();
				for ( int k = 0; k < row_source.slots.Length; k++ ) {
					int index = ( i * row_source.slots.Length ) + k;
					if ( index >= g_array.Length ) {
						row.slots[k].gameObject.SetActive( false );
					} else {
						row.slots[k].gameObject.SetActive( true );
						row.slots[k].icon_new.gameObject.SetActive( false );
						row.slots[k].SetupForBook( g_array[index], true );
						row.slots[k].txt_level_max.gameObject.SetActive( true );
					}
				}
				item_list.Add( row );
			}

			items = item_list.ToArray();

			clipper_select.gameObject.SetActive( true );
			clipper_normal.gameObject.SetActive( false );
			clipper = clipper_select;

			PostBuildItemList();
		}

		/// <summary>
		/// Candidate list for every material record of the recipe, appended record by record so
		/// candidates appear in sequence order; a guardian that matches several records appears
		/// once for each.
		/// </summary>
		private	void	RefreshDatasByMaterial( List<RefGuardianRecipeMaterial.RefGuardianRecipeMaterial_Record> list_mat )
		{
			data_revision_id++;

			HideItem( desc.transform );
			RemoveAllItems();

			List<UI_Guardian_Row> item_list = new List<UI_Guardian_Row>();

			List<Guardian>	list = new List<Guardian>();
			foreach ( var rmr in list_mat ) {
				Guardian[] g_array = GetMaterialGuardian( rmr );
				for ( int i = 0; i < g_array.Length; i++ ) {
					list.Add( g_array[i] );
				}
			}
			Guardian[] g_array_mat = list.ToArray();

			int row_count = (int)Mathf.Ceil( g_array_mat.Length / (float)row_source.slots.Length );
			for ( int i = 0; i < row_count; i++ ) {
				UI_Guardian_Row row = MakeRow();
				for ( int k = 0; k < row_source.slots.Length; k++ ) {
					int index = ( i * row_source.slots.Length ) + k;
					if ( index >= g_array_mat.Length ) {
						row.slots[k].gameObject.SetActive( false );
					} else {
						row.slots[k].gameObject.SetActive( true );
						row.slots[k].icon_new.gameObject.SetActive( false );
						row.slots[k].SetupForBook( g_array_mat[index], true );
						row.slots[k].txt_level_max.gameObject.SetActive( true );
					}
				}
				item_list.Add( row );
			}

			items = item_list.ToArray();

			clipper_select.gameObject.SetActive( true );
			clipper_normal.gameObject.SetActive( false );
			clipper = clipper_select;

			PostBuildItemList();
		}

		/// <summary>
		/// Parks the selection highlight back under scroll_root before despawning, because
		/// OnSelChanged parents it inside a slot of a pooled row. It also resets the scroll
		/// position and any pending auto-scroll, and PostBuildItemList runs only when there were
		/// rows to remove.
		/// </summary>
		public override void RemoveAllItems()
		{
			ms_select_slot.transform.parent = scroll_root.transform;
			ms_select_slot.transform.localPosition = Vector3.zero;
			ms_select_slot.gameObject.SetActive( false );
			selected_slot_item = null;

			if ( init_scroll_pos_set ) {
				scroll_root.localPosition = new Vector3( scroll_root.localPosition.x, init_scroll_pos, scroll_root.localPosition.z );
			}

			smooth_scroll = false;
			force_scroll_to_item = null;

			if ( items != null ) {
				foreach ( ScrollBoardItem i in items ) {
					Pool.Despawn( i.transform );
				}
				items = null;
				PostBuildItemList();
			}
		}

		/// <summary>
		/// Presses the slot whose collider is where the touch began, releasing any slot still
		/// pressed; touches outside the clipper are ignored.
		/// </summary>
		protected	override void	OnTouchDown()
		{
			if ( items == null ) {
				return;
			}

			if ( false == clipper.IsTouchInside( first_touch ) ) {
				return;
			}

			if ( col_start == null ) {
				return;
			}

			if ( down_item != null ) {
				down_item.OnUp();
				down_item = null;
			}

			foreach ( UI_Guardian_Row r in items ) {
				foreach ( UI_Guardian_Item item in r.slots ) {
					if ( item.col == col_start ) {
						down_item = item;
						down_item.OnDown();
					}
				}
			}
		}

		/// <summary>
		/// Releases the pressed slot when the touch ends.
		/// </summary>
		protected	override void	OnTouchUp()
		{
			if ( down_item != null ) {
				down_item.OnUp();
				down_item = null;
			}
		}

		/// <summary>
		/// A click counts only when the touch ends on the same collider it began on and inside the
		/// clipper. Clicking the slot that is already selected deselects it instead of selecting it
		/// again.
		/// </summary>
		protected	override void	Process_ItemClick( TouchData touch )
		{
			if ( items == null ) {
				return;
			}

			Collider collider = InputModule.HitCollider( touch.pos );

			if ( col_start == null || collider != col_start ) {
				return;
			}

			if ( false == clipper.IsTouchInside( touch ) ) {
				return;
			}

			// The break only exits the inner loop, so new_item ends up as the last slot whose
			// collider matches.
			UI_Guardian_Item new_item = null;
			foreach ( UI_Guardian_Row r in items ) {
				foreach ( UI_Guardian_Item item in r.slots ) {
					if ( item.col == collider ) {
						new_item = item;
						break;
					}
				}
			}

			if ( new_item == null ) {
				return;
			}

			if ( new_item != selected_slot_item ) {
				OnSelChanged( new_item );
			} else {
				OnSameGuardianSelClicked();
			}
		}

		/// <summary>
		/// Returns the 1-based position in list_select_rmr of the first record the guardian
		/// satisfies, by exact ref id or by type = material_type % 10 and grade = material_type /
		/// 10, or 0 when none matches. Because the first match wins, a guardian that fits two
		/// records is counted toward the earlier one.
		/// </summary>
		public int FindSequence( Guardian g )
		{
			int seq = 1;
			foreach ( RefGuardianRecipeMaterial.RefGuardianRecipeMaterial_Record rmr in list_select_rmr ) {
				int grade = (int)rmr.material_type /10;
				int type = (int)rmr.material_type % 10;
				if ( (int)rmr.material_ref_id == g.RefId || ( type == g.GetGuardianType() && grade == g.GetGrade() ) ) {
					return	seq;
				}
				++seq;
			}
			return	0;
		}

		/// <summary>
		/// Moves the selection to new_item and then acts by mode. In material mode it toggles the
		/// guardian in or out of its sequence's picks; otherwise it shows the desc and, for a new
		/// target, queues a model load and refreshes the material panel.
		/// </summary>
		public	void	OnSelChanged( UI_Guardian_Item new_item )
		{
			if ( selected_row != null ) {
				selected_row.DetachDesc();
			}

			if ( selected_slot_item != null ) {
				selected_slot_item.OnDeselected();
				selected_slot_item = null;
			}

			HideItem( desc.transform );

			// refresh
			selected_slot_item = new_item;
			// The scroll base's selected_item and selected_row both point at the slot's row, which
			// force_scroll_to_item then scrolls to the top.
			selected_item = selected_row = new_item.owner;

			selected_slot_item.select = ms_select_slot;
			ms_select_slot.transform.parent = selected_slot_item.transform;
			ms_select_slot.transform.localPosition = Vector3.zero;

			force_scroll_to_item = selected_row;
			force_scroll_to_top = true;

			new_item.OnSelected();

			if ( input_matrial_mode ) {
				int seq = FindSequence( selected_slot_item.GetGuardian() );
				int seq_index = seq - 1;
				var rmr = RefGuardianRecipeMaterial.GetGuardianRecipeMaterial( selected_recipe_id, seq );

				List<long> tmp_list = null;
				bool insert = false;

				// A guardian that is already picked is removed and its count drops; otherwise it
				// is marked for insertion, and the sequence's list is created on first use.
				if ( dic_material_guardian.TryGetValue( seq, out tmp_list ) ) {
					if ( tmp_list.Remove( selected_slot_item.GetGuardian().GuardianUid ) ) {
						selected_count[seq_index]--;
						mat_guardian_cost[seq_index].SetText( string.Format( "{0}", (int)rmr.material_count - selected_count[seq_index] ) );
						mat_guardian_slot[seq_index].icon_new.gameObject.SetActive( false );
						new_item.icon_new.gameObject.SetActive( false );
					} else {
						insert = true;
					}
				} else {
					tmp_list = new List<long>();
					dic_material_guardian.Add( seq, tmp_list );
					insert = true;
				}

				// Insertion stops at the record's material_count. For example, with material_count
				// 2 and one pick, a second pick raises the count to 2, the label shows the
				// completed text and the slot's mark turns on; a third distinct guardian is
				// ignored.
				if ( insert && (int)rmr.material_count > selected_count[seq_index] ) {
					selected_count[seq_index]++;
					tmp_list.Add( selected_slot_item.GetGuardian().GuardianUid );
					new_item.icon_new.gameObject.SetActive( true );
					int remain_mat = (int)rmr.material_count - selected_count[seq_index];
					if ( remain_mat == 0 ) {
						mat_guardian_cost[seq_index].SetText( MultiLangTable.GetString( "GUARDIAN_MIX_SEQUENCE_COMPLETE" ) );
					} else {
						mat_guardian_cost[seq_index].SetText( string.Format( "{0}", remain_mat ) );	
					}

					if ( (int)rmr.material_count == selected_count[seq_index] ) {
						mat_guardian_cost[seq_index].SetColor( Color.white );
						mat_guardian_slot[seq_index].icon_new.gameObject.SetActive( true );
					}
				}

				// The marker moves to the material slot of the sequence just touched.
				slot_select.gameObject.SetActive( true );
				slot_select.transform.parent = mat_guardian_slot[seq_index].transform;
				slot_select.transform.localPosition = Vector3.zero;


				// The next-sequence button is enabled only when every record's required count
				// equals its picked count.
				bool button_enabled = true;
				int index = 0;
				foreach ( var temp in list_select_rmr ) {
					if ( (int)temp.material_count != selected_count[index] ) {
						button_enabled = false;
					}
					++index;
				}
				if ( button_enabled ) {
					frame_btn_mat_select.SetShader( Shader.Find( "DraleZa/UI/Basic" ) );
					btn_next_sequence.btn_enable = true;
				}

			} else {
				desc.Setup( selected_slot_item );
				selected_row.AttachDesc( desc );
				desc.SetFadeOut();
				desc.FadeIn();

				slot_select.gameObject.SetActive( false );

				// When the mix is ready and the same target is selected again this block is
				// skipped, so the picks survive; otherwise a load is queued for a different target
				// and the recipe's materials are checked again.
				if ( all_ready_mix == false || load_model_target.RefId != new_item.GetGuardian().RefId ) {
					if ( load_model_target == null || load_model_target.RefId != new_item.GetGuardian().RefId ) {
						deferred_load_model = true;
						load_model_target = new_item.GetGuardian();
					}

					selected_recipe_id = RefGuardianRecipe.GetInstance().GetRecipeID( load_model_target.RefId );
					// A scheduled recipe with no remaining count hides the materials and shows the
					// over-count notice instead.
					if ( null != RefGuardianRecipeSchedule.GetInstance().Get( selected_recipe_id ) &&
					  0 == GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianCombinationInfo().GetRemainCount( selected_recipe_id ) ) {
						ShowGuardianMaterial( false );
						mix_over_count.gameObject.SetActive( true );
					} else {
						ShowGuardianMaterial( true );
						mix_over_count.gameObject.SetActive( false );
					}
				}
			}

			Clipper.Setup_R( scroll_root.gameObject, clipper );
		}

		/// <summary>
		/// Clears the current selection. In material mode it also removes that guardian from its
		/// sequence's picks and disables the next-sequence button; outside material mode it hides
		/// the material panel unless the mix is already ready.
		/// </summary>
		public	void	OnSameGuardianSelClicked()
		{
			if ( selected_row == null || selected_slot_item == null )
				return;

			HideItem( desc.transform );

			selected_row.DetachDesc();
			selected_slot_item.OnDeselected();

			if ( input_matrial_mode ) {
				int seq = FindSequence( selected_slot_item.GetGuardian() );
				int seq_index = seq - 1;
				var rmr = RefGuardianRecipeMaterial.GetGuardianRecipeMaterial( selected_recipe_id, seq );
				selected_slot_item.icon_new.gameObject.SetActive( false );

				List<long> tmp_list = null;
				if ( dic_material_guardian.TryGetValue( seq, out tmp_list ) ) {
					if ( tmp_list.Remove( selected_slot_item.GetGuardian().GuardianUid ) ) {
						selected_count[seq_index]--;
						mat_guardian_cost[seq_index].SetText( string.Format( "{0}", (int)rmr.material_count - selected_count[seq_index] ) );
						mat_guardian_slot[seq_index].icon_new.gameObject.SetActive( false );

						frame_btn_mat_select.SetShader( Shader.Find( "DraleZa/UI/Grayscale" ) );
						btn_next_sequence.btn_enable = false;
					}
				}
			} else {
				if ( all_ready_mix == false ) {
					guardian_info.gameObject.SetActive( false );

				}
			}

			selected_slot_item = null;
			selected_item = selected_row = null;

			ms_select_slot.transform.parent = scroll_root.transform;
			ms_select_slot.transform.localPosition = Vector3.zero;

			force_scroll_to_item = null;
			force_scroll_to_top = true;
		}

		public	override void		Update()
		{
			base.Update();

			// Starts a queued load only when none is running and no finished result is waiting, so
			// at most one load runs at a time; a newer selection just replaces load_model_target
			// and waits.
			if ( deferred_load_model && model_loading == false && model_loading_completed == false ) {
				deferred_load_model = false;
				LoadModel( load_model_target );
			}

			if ( model_loading_completed ) {
				model_loading_completed = false;

				// A result whose load began before the list was rebuilt is destroyed. For example,
				// a load started at revision 3 that finishes after RefreshDatas raised it to 4 is
				// dropped; if the revision is still 3, it replaces the shown model.
				if ( load_revision_id != data_revision_id ) {
					if ( loaded_g_model != null ) {
						Destroy( loaded_g_model.gameObject );
						loaded_g_model = null;
					}
				} else {
					if ( g_model != null ) {
						Destroy( g_model.gameObject );
						g_model = null;
					}

					g_model = loaded_g_model;
					g_model.gameObject.SetActive( true );
					loaded_g_model = null;
				}
			}

			Process_RotateModel();
			ProcessInput();
			// Updates the limited countdown about once a second while a limited recipe exists.
			if ( limited_recipe_info != null && next_time < Time.time ) {
				RefreshLimitedTime();
			}
		}

		/// <summary>
		/// Turns the model with horizontal drags that start inside rotate_area. A drag across the
		/// full screen width turns 720 degrees; for example, on a 1080-pixel-wide screen a
		/// 540-pixel drag to the right lowers target_angle by 360.
		/// </summary>
		private void Process_RotateModel()
		{
			TouchData touch = InputModule.SingleTouchDown();
			if ( null != touch ) {
				if ( InputModule.HitCollider( rotate_area, touch.pos ) ) {
					rotating = true;
					last_touch = touch;
				}
			}

			touch = InputModule.SingleTouchMove();
			if ( null != touch ) {
				if ( rotating ) {
					float dx = touch.pos.x - last_touch.pos.x;
					target_angle -= dx * 720f / Screen.width;
				}
				// last_touch is updated on every move, even when not rotating, so each frame's dx
				// is measured from the previous move.
				last_touch = touch;
			}

			touch = InputModule.SingleTouchUp();
			if ( null != touch ) {
				rotating = false;
			}

			// The yaw is applied on top of the rest rotation captured in InitSingleton.
			if ( target_angle != cur_angle ) {
				cur_angle = target_angle;
				model_pos.localRotation = or_rotation * Quaternion.Euler( 0f, cur_angle, 0f );
			}
		}

		/// <summary>
		/// Shows a material tooltip while a material slot is held and hides it on release; it does
		/// nothing while either shared popup is open.
		/// </summary>
		private void ProcessInput()
		{
			if ( UI_Popup.instance.gameObject.activeSelf || UI_Popup_Buy.instance.gameObject.activeSelf ) {
				return;
			}

			TouchData touch = InputModule.SingleTouchDown();
			if ( null != touch ) {
				Collider	col = InputModule.HitCollider( touch.pos );
				if ( null != col ) {
					down_mat_slot = FindSlot( col );
					if ( null != down_mat_slot ) {
						// A slot that holds a guardian is described by that guardian's name and
						// its record's count; an empty slot is described from its record's type
						// and grade.
						if ( null != down_mat_slot.GetGuardian() ) {
							material_tooltip.gameObject.SetActive( true );

							selected_mat_name.SetText( down_mat_slot.GetGuardian().GetName() );

							int seq = FindSequence( down_mat_slot.GetGuardian() );
							var rmr = RefGuardianRecipeMaterial.GetGuardianRecipeMaterial( selected_recipe_id, seq );

							selected_mat_desc.SetText( MultiLangTable.GetString( "GUARDIAN_MIX_NEED_MAX_LEVEL", down_mat_slot.GetGuardian().GetName(), rmr.material_count.ToString() ) );
						} else {
							// The slot's index i gives sequence i + 1 for the record lookup.
							int sequence = -1;
							var found_one = false;
							for ( int i = 0; i < mat_guardian_slot.Length; ++i ) {
								if ( down_mat_slot == mat_guardian_slot[i] ) {
									sequence = i + 1;
									found_one = true;
									break;
								}
							}

							if ( found_one ) {
								material_tooltip.gameObject.SetActive( true );
								var rmr = RefGuardianRecipeMaterial.GetGuardianRecipeMaterial( selected_recipe_id, sequence );
								int grade = (int)rmr.material_type /10;
								int type = (int)rmr.material_type % 10;
								selected_mat_name.SetText( string.Format( "{0} {1}", Guardian.GetGuardianTypeName( type ), Guardian.GetGuardianGradeName( grade ) ) );
								selected_mat_desc.SetText( MultiLangTable.GetString( "GUARDIAN_MIX_NEED_MAX_LEVEL_TYPE", grade.ToString(), Guardian.GetGuardianTypeName( type ), rmr.material_count.ToString() ) );
							}
						}
					}
				}
			}

			touch = InputModule.SingleTouchUp();
			if ( null != touch ) {
				material_tooltip.gameObject.SetActive( false );
			}
		}

		/// <summary>
		/// Matches a collider against the material slots only, returning null for any other
		/// collider.
		/// </summary>
		private UI_Guardian_Item FindSlot( Collider col )
		{
			for ( int i = 0; i < mat_guardian_slot.Length; ++i ) {
				if ( null != mat_guardian_slot[i].col && mat_guardian_slot[i].col == col ) {
					return mat_guardian_slot[i];
				}
			}
			return null;
		}

		private	void	LoadModel( Guardian g )
		{
			// The loader runs on MainControl, so it does not depend on this panel's own GameObject
			// staying active.
			MainControl.instance.StartCoroutine( _LoadModel( g ) );
		}

		IEnumerator _LoadModel( Guardian g )
		{
			// Stamps the load with the current list revision for the check in Update.
			load_revision_id = data_revision_id;

			model_loading = true;

			ui_loading.gameObject.SetActive( true );

			// simulate slow asset loading in editor
			if ( Application.isEditor ) {
				yield return new WaitForSeconds( 0.8f );
			}

			// load model
			{
				AssetLoadResult ar = new AssetLoadResult();
				yield return MainControl.instance.StartCoroutine( GuardianModel.CreateModel( g, ar ) );
				// load
				if ( null != ar.obj_result ) {
					GameObject new_o = (GameObject)ar.obj_result;
					GuardianModel new_gm = new_o.GetComponent<GuardianModel>();

					// prepare new_model
					Vector3 local_scale_back = new_gm.transform.localScale;
					new_gm.transform.parent = model_pos;
					new_gm.transform.localPosition = new Vector3( 0, -0.5f, 0f );
					new_gm.transform.localScale = local_scale_back;
					new_gm.transform.localRotation = Quaternion.Euler( 0, 0, 0 );

					// The new model stays hidden until Update decides whether to show or destroy
					// it.
					new_gm.gameObject.SetActive( false );
					loaded_g_model = new_gm;

					model_loading_completed = true;

					// clear
					load_model_count++;
					// Every fifth completed load unloads unused assets and resets the counter.
					if ( load_model_count >= 5 ) {
						load_model_count = 0;
						Resources.UnloadUnusedAssets();
					}
				}
			}

			// make effect
			{
				// The selection effect spawns under effect_pos whether or not a model was created.
				Effect_BasicParam.AsyncSpawnResult	asr = new Effect_BasicParam.AsyncSpawnResult();
				yield return Effect_BasicParam.Spawn( "guardianbook_select", TelteLor.Scene.AssetType.etc, effect_pos, effect_pos, asr );
				Effect_BasicParam	ebp = asr.effect_result;
				ChildAttachData.AttachToParent( effect_pos, ebp.gameObject );
			}

			// done
			model_loading = false;

			ui_loading.gameObject.SetActive( false );

			// Resetting target_angle returns the model to its rest rotation on the next
			// Process_RotateModel.
			target_angle = 0f;

			yield return null;
		}

		/// <summary>
		/// With true, rebuilds the material panel for selected_recipe_id: one slot per record found
		/// for sequences 1 up to the slot count, the owned and needed counts with their colors, the
		/// gold cost and mat_step. It also clears earlier picks and all_ready_mix. With false, it
		/// clears selected_recipe_id and hides the panel.
		/// </summary>
		public void ShowGuardianMaterial( bool b )
		{
			if ( b ) {
				dic_material_guardian.Clear();
				list_req_material.Clear();
				all_ready_mix = false;
				// refresh material

				bool button_enable = true;
				mat_step = MatStep.None;

				int count = 0;
				// Guardians counted at max level for one slot are added here so later slots do not
				// count them again.
				List<long> exception_list = new List<long>();
				for ( int i = 0; i < mat_guardian_slot.Length; i++ ) {
					int sequence = i + 1;
					var rmr = RefGuardianRecipeMaterial.GetGuardianRecipeMaterial( selected_recipe_id, sequence );
					if ( null != rmr ) {
						mat_guardian_slot[i].gameObject.SetActive( true );
						++count;

						int total_count = 0;
						int true_count = 0;
						bool has_exception = false;

						var skill_select = MainControl.instance.GetCharModel().char_data.GetSkillSelected();
						// A material_type of 100 asks for one specific guardian given by
						// material_ref_id; other values carry grade = material_type / 10 and type
						// = material_type % 10.
						if ( (int)rmr.material_type == 100 ) {
							Guardian temp_g = new Guardian();
							temp_g.MakeForTemp( (int)rmr.material_ref_id, 20, 20, 0 );
							mat_guardian_slot[i].Setup( temp_g );
							mat_guardian_slot[i].txt_level_max.SetText( MultiLangTable.GetString( "GUARDIAN_DESC_ICON_LEVEL", temp_g.Level.ToString() ) );

							var candidate = GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot().GetListByCondition( (int)rmr.material_ref_id, 0, 0 );
							foreach ( var g in candidate ) {
								if ( !exception_list.Contains( g.Value.GuardianUid ) && !skill_select.IsSelectedSkillId( g.Value.GuardianUid ) ) {
									total_count++;
									if ( g.Value.Level >= 20 ) {
										true_count++;
										exception_list.Add( g.Value.GuardianUid );
									} else {
										has_exception = true;
									}
								}
							}
							// When there are too few max-level guardians, the level label turns
							// red only if some under-level candidates exist, and the start check
							// fails either way.
							if ( true_count < (int)rmr.material_count ) {
								if ( has_exception ) {
									mat_guardian_slot[i].txt_level_max.SetColor( Color.red );
								} else {
									mat_guardian_slot[i].txt_level_max.SetColor( Color.white );
								}
								button_enable = false;
							} else {
								mat_guardian_slot[i].txt_level_max.SetColor( Color.white );
							}
						} else {
							// Init icon
							mat_guardian_slot[i].Init();

							int guardian_level = 20;
							mat_guardian_slot[i].txt_level_max.SetText( MultiLangTable.GetString( "GUARDIAN_DESC_ICON_LEVEL", guardian_level.ToString() ) );
							mat_guardian_slot[i].txt_level_max.gameObject.SetActive( true );

							// For example, material_type 42 gives grade 4 and type 2, so the slot
							// shows 4 stars on tex_type_guardian[1].
							int grade = (int)rmr.material_type /10;
							int type = (int)rmr.material_type % 10;

							mat_guardian_slot[i].single_star.gameObject.SetActive( true );
							mat_guardian_slot[i].single_star.SetRepeatCount( grade );

							mat_guardian_slot[i].board.SetTexture( tex_type_guardian[type - 1] );

							mat_guardian_slot[i].type_frame.gameObject.SetActive( false );
							if ( type == 0 ) {
								mat_guardian_slot[i].type_frame.gameObject.SetActive( false );
							} else {
								mat_guardian_slot[i].type_frame.gameObject.SetActive( true );
								mat_guardian_slot[i].type_frame.SetTexture( Guardian.GetGuardianTypeFrame( type ) );
							}
							var candidate = GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot().GetListByCondition( 0, type, grade );
							foreach( var g in candidate ) {
								if ( !exception_list.Contains( g.Value.GuardianUid ) && !skill_select.IsSelectedSkillId( g.Value.GuardianUid ) ) {
									total_count++;
									if ( g.Value.Level >= guardian_level ) {
										true_count++;
										exception_list.Add( g.Value.GuardianUid );
									} else {
										has_exception = true;
									}
								}
							}
							if ( true_count < (int)rmr.material_count ) {
								if ( has_exception ) {
									mat_guardian_slot[i].txt_level_max.SetColor( Color.red );
								} else {
									mat_guardian_slot[i].txt_level_max.SetColor( Color.white );
								}
								button_enable = false;
							} else {
								mat_guardian_slot[i].txt_level_max.SetColor( Color.white );
							}
						}
						// The label counts every eligible candidate, including under-level ones.
						// For example, 3 candidates with only 1 at level 20 against a need of 2
						// read 3/2 in white, yet true_count 1 < 2 still fails the start check.
						mat_guardian_cost[i].SetText( string.Format( "{0}/{1}", total_count, rmr.material_count ) );
						if ( total_count >= rmr.material_count ) {
							mat_guardian_cost[i].SetColor( Color.white );
						} else {
							mat_guardian_cost[i].SetColor( Color.red );
						}
					} else {
						mat_guardian_slot[i].gameObject.SetActive( false );
					}
					mat_guardian_slot[i].icon_new.gameObject.SetActive( false );
				}

				// mat_root moves only when at least three slots are used and mat_root_pos has an
				// entry at count - 2; for example, three slots use mat_root_pos[1].
				if ( mat_root_pos.Length > count - 2 && 0 < count - 2 ) {
					mat_root.localPosition = mat_root_pos[count - 2];
				}

				exception_list.Clear();

				// Missing materials take priority: NeedGold is set only when the materials passed.
				if ( button_enable == false ) {
					mat_step = MatStep.NeedMat;
				}

				var recipe_data = RefGuardianRecipe.GetGuardianRecipe( selected_recipe_id );
				txt_mix_cost.SetText( recipe_data.gold.ToString( "N0" ) );
				if ( GarriNexSandBox.instance.GetGameUserInfo().Gold < recipe_data.gold ) {
					txt_mix_cost.SetColor( Color.red );
					if ( button_enable ) {
						button_enable = false;
						if ( mat_step == MatStep.None ) {
							mat_step = MatStep.NeedGold;
						}
					}
				} else {
					txt_mix_cost.SetColor( Color.white );
				}

				// With no failure recorded, the recipe can start.
				if ( mat_step == MatStep.None ) {
					mat_step = MatStep.AllReady;
				}

				frame_btn_start.SetTexture( tex_btn_frame[0] );
				txt_able_mix.SetText( MultiLangTable.GetString( "GUARDIAN_MIX_SELECT_START" ) );
				frame_btn_start.SetShader( Shader.Find( "DraleZa/UI/Basic" ) );
				btn_start_select.enabled = true;

				// Refills list_select_rmr for sequences 1 up to the recipe's material count, the
				// order FindSequence relies on.
				list_select_rmr.Clear();
				for ( int loop = 1; loop <= RefGuardianRecipeMaterial.GetGuardianRecipeMaterials( selected_recipe_id ).Count; ++loop ) {
					var rmr = RefGuardianRecipeMaterial.GetGuardianRecipeMaterial( selected_recipe_id, loop );
					list_select_rmr.Add( rmr );
				}
				guardian_info.gameObject.SetActive( true );
			} else {
				// material not display. end. default.
				selected_recipe_id = 0;
				guardian_info.gameObject.SetActive( false );
			}
		}

		/// <summary>
		/// Returns the first listed slot whose guardian has the given ref id, or null; items must
		/// already be built.
		/// </summary>
		public UI_Guardian_Item FindGuardianSlot( int ref_id )
		{
			foreach ( UI_Guardian_Row row in items ) {
				foreach ( UI_Guardian_Item item in row.slots ) {
					Guardian g = item.GetGuardian();
					if ( null != g && g.RefId == ref_id ) {
						return item;
					}
				}
			}
			return null;
		}

		private	void	OnBtnMatGuardianSlot( ButtonControl b )
		{
		}

		/// <summary>
		/// Does one of two things. Once all_ready_mix is set it sends the combine request with
		/// list_req_material; otherwise it either warns about missing materials or gold, or enters
		/// material mode and lists the candidates. The input layer is raised for the whole run and
		/// each branch lowers it once.
		/// </summary>
		private IEnumerator OnBtnStartSelect( ButtonControl b )
		{
			InputModule.LayerUp();

			int activate_slot_count = 0;
			for ( int i = 0; i < mat_guardian_slot.Length; ++i ) {
				if ( mat_guardian_slot[i].gameObject.activeSelf ) {
					activate_slot_count++;
				}
			}

			if ( all_ready_mix ) {
				UI_Achievement_Completed.instance.SetUpdateLock( true );

				JsonDic result = new JsonDic();
				// Combination info is reloaded before the combine request, and the same result
				// dictionary is cleared and reused.
				yield return GarriNexSandBox.instance.LoadUserGuardianCombinationInfo( result );
				result.Clear();

				yield return GarriNexSandBox.instance.CombineGuardianReq( selected_recipe_id, list_req_material, result );

				InputModule.LayerDown();

				if ( result.GetString( "result" ) == "ok" ) {
					// The new guardian's uid is read from the first entry of _guardians in the
					// reply.
					List<object> guardians = result.GetArray( "_guardians" );
					JsonDic guardian_data = (JsonDic)guardians[0];
					var new_guardian_uid = guardian_data.GetInt( "guardian_uid" );
					var new_g = GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot().FindByUid( new_guardian_uid );
					// RizeEventGuardian runs only when the enchant event is not yet recorded and
					// the new guardian is a possession-type one whose evolution group now has more
					// than one displayed guardian.
					if ( null != new_g && false == UserGameFunction.instance.IsContain( UserGameFunction.EventID.Guardian_CanEnchant, 0 ) ) {
						var ref_gdata = RefGuardian.GetGuardian( new_g.RefId );
						if ( (int)ref_gdata.usage_type == (int)RefGuardian.Guardian_usage_type.Possession ) {
							var temp_guardian = GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot().GetDisplayListByGroupId( (int)ref_gdata.evolution_group_id );
							if ( temp_guardian.Count > 1 ) {
								UserGameFunction.instance.RizeEventGuardian( 5 );
							}
						}
					}
					if ( null != new_g ) {
						GA_GarriNexEvent.WriteEvent_Synthesized( new_g.GetName_en() );
					}
					CloseUI();
					// The new uid goes to whichever guardian box the renewal_guardian_ui patch
					// flag selects.
					if ( VersionConfig.IsPatchApplied( "renewal_guardian_ui" ) ) {
						UI_GuardianBoxV2.instance.SetMixGuardianUid( new_guardian_uid );
					} else {
						UI_GuardianBox.instance.SetMixGuardianUid( new_guardian_uid );
					}
					BgManager.instance.Start_Transition( BgManager.Step.SummonGuardian );
				} else {
					UI_Popup.Spawn_CommonSendReqError( result.GetString( "result" ) );
				}
			} else {
				InputModule.LayerDown();

				if ( mat_step == MatStep.NeedMat ) {
					UI_Popup.Spawn_CommonAlert( MultiLangTable.GetString( "GUARDIAN_MIX_NOT_ENOUGH_MAT" ) );
					yield break;
				} else if ( mat_step == MatStep.NeedGold ) {
					UI_Popup.Spawn_NotEnoughMoney( MultiLangTable.GetString( "GUARDIAN_MIX_NOT_ENOUGH_GOLD" ), UI_CashShop.Category_Type.Gold );
					yield break;
				}

				// Entering material mode: picks are zeroed, close is swapped for back, each
				// material label starts at its required count, and the list switches to the
				// player's candidates. The start button stays disabled until ProcessNextSequence.
				if ( false == input_matrial_mode ) {
					input_matrial_mode = true;

					for ( int i = 0; i < selected_count.Length; ++i ) {
						selected_count[i] = 0;
					}

					btn_close.gameObject.SetActive( false );
					btn_back.gameObject.SetActive( true );

					list_select_rmr.Clear();
					for ( int loop = 1; loop <= RefGuardianRecipeMaterial.GetGuardianRecipeMaterials( selected_recipe_id ).Count; ++loop ) {
						var rmr = RefGuardianRecipeMaterial.GetGuardianRecipeMaterial( selected_recipe_id, loop );
						list_select_rmr.Add( rmr );
						// Label index loop - 1 matches the 1-based sequence.
						mat_guardian_cost[loop - 1].SetText( string.Format( "{0}", rmr.material_count ) );
						mat_guardian_cost[loop - 1].SetColor( Color.white );
					}
					RefreshDatasByMaterial( list_select_rmr );

					txt_able_mix.SetText( MultiLangTable.GetString( "GUARDIAN_MIX_START" ) );
					btn_start_select.enabled = false;
					frame_btn_start.SetShader( Shader.Find( "DraleZa/UI/Grayscale" ) );
					frame_btn_mat_select.SetShader( Shader.Find( "DraleZa/UI/Grayscale" ) );
					btn_next_sequence.btn_enable = false;
				}
			}
		}

		/// <summary>
		/// Returns true when any list slot currently marked with icon_new holds an enchanted
		/// guardian; in material mode those marks are the picked guardians.
		/// </summary>
		private bool Check_nGetSelectedGuardianUidList()
		{
			bool is_enchanted_guardian = false;
			for ( int rIndex = 0; rIndex < items.Length; ++rIndex ) {
				UI_Guardian_Row row = (UI_Guardian_Row)items[rIndex];
				for ( int cIndex = 0; cIndex < row.slots.Length; ++cIndex ) {
					UI_Guardian_Item slot = row.slots[cIndex];
					if ( slot.icon_new.gameObject.activeSelf && null != (object)slot.GetGuardian() ) { 
						if ( 0 < slot.GetGuardian().EnchantedLevel ) {
							is_enchanted_guardian = true;
						}
					}
				}
			}
			return is_enchanted_guardian;
		}

		/// <summary>
		/// Freezes the picks and returns to the recipe list with the target selected again. The uid
		/// lists are copied into list_req_material in sequence order, reading keys 1, 2 and so on
		/// up to the dictionary's count.
		/// </summary>
		public void ProcessNextSequence()
		{
			// 재료 체크
			list_req_material.Clear();
			for ( int count = 0; count < dic_material_guardian.Count; ++count ) {
				int sequence = count + 1;
				List<long> material_uid = null;
				if ( dic_material_guardian.TryGetValue( sequence, out material_uid ) ) {
					list_req_material.Add(material_uid );
				}
			}

			frame_btn_start.SetTexture( tex_btn_frame[1] );
			frame_btn_start.SetShader( Shader.Find( "DraleZa/UI/Basic" ) );
			btn_start_select.enabled = true;
			all_ready_mix = true;

			// RefreshDatas clears the selection. input_matrial_mode is turned off before
			// OnSelChanged so the selection takes the desc branch, and with all_ready_mix set and
			// the same target the material panel is left as it is.
			RefreshDatas();

			input_matrial_mode = false;

			OnSelChanged( FindGuardianSlot( load_model_target.RefId ) );

			frame_btn_mat_select.SetShader( Shader.Find( "DraleZa/UI/Grayscale" ) );
			btn_next_sequence.btn_enable = false;
		}

		/// <summary>
		/// Acts only in material mode and only when every sequence has exactly its required picks;
		/// picking an enchanted guardian shows a warning popup and stops before the picks are
		/// frozen.
		/// </summary>
		private void OnBtnNextSequence( ButtonControl b )
		{
			if ( input_matrial_mode ) {
				bool button_enabled = true;
				int index = 0;
				foreach ( var temp in list_select_rmr ) {
					if ( (int)temp.material_count != selected_count[index] ) {
						button_enabled = false;
					}
					++index;
				}

				if ( button_enabled ) {
					bool is_enchanted_guardian = Check_nGetSelectedGuardianUidList();
					if ( is_enchanted_guardian ) {
						UI_Popup.Spawn_InEnchantedGuardian();
						return;
					}
					ProcessNextSequence();
				}
			}
		}

		/// <summary>
		/// ShowGuardianMaterial resets this to None and always ends on one of the other three;
		/// NeedMat and NeedGold make the start button warn, and any other value lets it enter
		/// material mode.
		/// </summary>
		public	enum	MatStep
		{
			None,
			NeedMat,
			NeedGold,
			AllReady,
		}

		/// <summary>
		/// Orders higher grades first, then lower guardian types, then names by string.Compare. For
		/// example, a grade-5 guardian sorts before any grade-4 one, and two grade-5 guardians of
		/// types 1 and 3 put type 1 first.
		/// </summary>
		public class CompareGuardian : IComparer<Guardian>
		{
			public	CompareGuardian()	{}

			public int Compare( Guardian a, Guardian b )
			{
				if ( a.GetGrade() > b.GetGrade() ) {
					return -1;
				} else if ( a.GetGrade() < b.GetGrade() ) {
					return 1;
				}
				if ( a.GetGuardianType() < b.GetGuardianType() ) {
					return -1;
				} else if ( a.GetGuardianType() > b.GetGuardianType() ) {
					return 1;
				}
				return	string.Compare( a.GetName(), b.GetName() );
			}
		}
	}
}
