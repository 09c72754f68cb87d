/*
 * Shows a stage-selection popup as a horizontal carousel of three stage boards (previous, current
 * and next floor) and turns touches into dragging, page turns, item selection and map entry. The
 * instance property loads the prefab, and InitSingleton builds the board template pools and scroll
 * limits; Show then takes either the normal path through Setup and RefreshMaps or the event path,
 * where SetEventMaps, SetInfiniteDungeonMaps or SetDayOfWeekDungeonMaps pick the floor. Update
 * drives ProcessSwipe every frame, which moves scroll_root, shifts cur_boards on a page turn and
 * hands taps to Process_ItemClick. cur_season, cur_floor, is_event_mode and event_info are shared
 * by these methods and decide which floor links and titles are used. A condition board counts down
 * entry cooldowns and reset times once a second and reloads constraint data from the server when
 * they run out.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using TelteLor;
using TelteLor.UI;
using TelteLor.Scene;
using TelteLor.MiniJSON;
using GarriNex.MainUI;
using GarriNex.Popup;
using GarriNex.SNS;
using GarriNex.SandBox;

namespace GarriNex.MainUI
{

public class UI_Stage_Normal : PopupPanel
{
	/// <summary>
	/// Cached panel, created lazily by the instance property; IsVisible reads it without creating
	/// it.
	/// </summary>
	static UI_Stage_Normal _instance = null;

	/// <summary>
	/// Returns false when the panel was never created, so callers can poll visibility without
	/// triggering the prefab load that the instance property would do.
	/// </summary>
	public static bool IsVisible()
	{
		if( _instance==null )
			return false;

		return _instance.gameObject.activeSelf;
	}

	/// <summary>
	/// Lazily instantiates the prefab from Resources. If the prefab has no UI_Stage_Normal
	/// component, _instance stays null and the next access instantiates again. The object is
	/// activated before SendMessage so InitSingleton is delivered; InitSingleton then deactivates
	/// it again until Show.
	/// </summary>
	public static UI_Stage_Normal instance
    {
        get
        {
			if( _instance==null )
			{
				GameObject go = GameObject.Instantiate(Resources.Load("ui/UI_Stage_Normal",typeof(GameObject))) as GameObject;
				_instance = go.GetComponent<UI_Stage_Normal>();
				if( _instance )
				{
					MainUI_AttachData.AttachToCamera(_instance);
					go.SetActive(true);
					_instance.SendMessage("InitSingleton");
				}
			}
			return _instance;
		}
	}

	public ButtonControl btn_close;
	public ButtonControl btn_help;

	public Transform frame_board;
	public UI_Stage_Normal_BackImage[] back_images;
	public TextLabel map_title;

	public MeshSprite icon_energy;
	public TextLabel stage_energy;
	public UI_Stage_Normal_Desc stage_desc;
	public TextLabel floor_name;

	/// <summary>
	/// Input layer this panel answers to; Show sets it to 1, and ProcessSwipe ignores touches
	/// whenever InputModule.layer differs, so touches are dropped while another popup has raised
	/// the layer.
	/// </summary>
	public int input_layer;

	public Transform clip_target;
	public Clipper clipper;

	public Collider scroll_col;
	
	/// <summary>
	/// Carousel slots: index 0 holds the previous floor's board, 1 the current floor, 2 the next
	/// floor. Slots 0 and 2 are null when no neighbour floor exists.
	/// </summary>
	UI_Stage_Board[] cur_boards = new UI_Stage_Board[3];

	/// <summary>
	/// Set through EnableDeselect; while false, a tap outside the description does not clear the
	/// selection.
	/// </summary>
	bool deselect_enable = true;

	public Transform scroll_root;

	public Transform sub_enter;
	public Transform sub_locked;
	public UI_Stage_Normal_TopItem sub_top_item;
	public UI_Stage_Normal_TopItem sub_top_item_boss;
	
	private TouchData last_touch;
	private TouchData first_touch;

	/// <summary>
	/// True while the current touch began on the scroll area; only then do move and release events
	/// drag or snap the boards.
	/// </summary>
	bool scroll_down = false;
	
	/// <summary>
	/// Screen-space z of scroll_root, computed once in InitSingleton and used to project touch
	/// points back to world space at the boards' depth.
	/// </summary>
	float scroll_depth;
	
	/// <summary>
	/// Resting range for scroll_root.localPosition.x; easing and fling targets are clamped into it.
	/// </summary>
	float scroll_start;
	float scroll_end;

	/// <summary>
	/// Dragging range, one page wider than the resting range on each side, so the boards can be
	/// pulled past their limits before easing back.
	/// </summary>
	float scroll_start_bounce;
	float scroll_end_bounce;

	/// <summary>
	/// Width of one visible page in scroll_root units, from the clipper's world scale times the
	/// aspect ratio.
	/// </summary>
	float scroll_page_size;

	/// <summary>
	/// While true, the easing block at the end of ProcessSwipe moves scroll_root toward
	/// smooth_scroll_target each frame.
	/// </summary>
	bool smooth_scroll = false;
	float smooth_scroll_target;

	/// <summary>
	/// Local x delta of the last drag move; on release it is multiplied by 10 to give the fling
	/// distance.
	/// </summary>
	float last_diff = 0.0f;
	float last_pos;

	/// <summary>
	/// Collider hit when the touch went down; Process_ItemClick only accepts a tap whose release
	/// hits this same collider.
	/// </summary>
	Collider col_start;
	public Collider reward_item_col;

	/// <summary>
	/// Items of the centre board (cur_boards[1]); press and tap lookups search only this array.
	/// </summary>
	UI_Stage_Normal_ItemBase[] items = null;
	UI_Stage_Normal_ItemBase selected_item = null;
	/// <summary>
	/// Item currently shown as pressed; it gets OnUp on release or on the next press.
	/// </summary>
	UI_Stage_Normal_ItemBase down_item = null;
	
	/// <summary>
	/// Time.time of the next check for intended items, repeated every 600 seconds.
	/// </summary>
	float next_update_time = 0.0f;

	UI_Stage_Event_Item.EventStageType cur_dungeon_type;
	RefMap.RefMap_Season cur_season;
	RefMap.RefMap_Floor cur_floor;
	bool is_event_mode;
	UI_Stage_Event_Item.EventInfoLnk[] lnked_event_infos;
	EventInfo event_info;

	/// <summary>
	/// Page-turn thresholds set in ResetScroll: swipe_width is the centre board's width plus 0.1,
	/// swipe_page_margin is a tenth of the page width.
	/// </summary>
	float swipe_width;
	float swipe_page_margin;
	bool swipe_enable;
	
	public Transform board_template_root;
	public Transform board_template_special_root;
	
	public UI_Stage_Normal_Item item_source_normal;
	public UI_Stage_Normal_Item_Boss item_source_boss;
	public UI_Stage_Normal_Item_Dungeon_Boss item_source_dungeon_boss;

	public Spline spline_source;
	public UI_Stage_Event ui_event;

	[System.Serializable]
	public class SpecialMapBoardList
	{
		public string name;
		public UI_Stage_Board board;
	}

	/// <summary>
	/// Board templates keyed by their number of points; after BuildDicTemplate each list has at
	/// least three boards.
	/// </summary>
	private Dictionary<int, List<UI_Stage_Board>> dic_template;
	private Dictionary<string, UI_Stage_Board> dic_special_template;
	/// <summary>
	/// Largest point count among the templates; PickBoard falls back to this key when no template
	/// matches the requested count.
	/// </summary>
	int max_board_point_count;
	
	public Transform title_root;
	public Texture[] tex_energy;
	public Texture[] tex_monster_type;
	public Texture[] tex_trophy;

	public Transform advanced_friend_info;
	public PictureControl advanced_friend_picture;
	public TextLabel advanced_friend_text;

	public SpecialMapBoardList[] special_boards;

	public UI_Stage_Reward_Event stage_reward_event;

	/////// condition_board

	public Transform stage_condition_board;
	public ButtonControl btn_charge_try_count;
	public TextLabel txt_condition_try_count;
	public TextLabel txt_condition_remain_time;
	public TextLabel txt_condition_count_refresh_time;
	public TextLabel txt_remain_time_to_expand_expire;

	/// <summary>
	/// Time.time at which RefreshConditionBoardTime next runs; 0 means the reset countdown is not
	/// active.
	/// </summary>
	private float _next_condition_update = 0.0f;
	
	#region achievement_reward
	
	public Transform root_achievement_reward;
	public TextLabel txt_reamain_trophy_count;
	public MeshSprite ms_icon;
	public MeshSprite ms_rewarded;
	public MeshSprite ms_rewarded_star;
	public ButtonControl btn_move_to_achive;
	
	#endregion

	/// <summary>
	/// Groups every template under board_template_root by points.Length and hides it, then pads
	/// each group to three boards by cloning its first template, so that the three carousel slots
	/// can hold different instances. For example, a group with one template receives two clones.
	/// Special boards are keyed by name; Dictionary.Add throws if two entries share a name.
	/// </summary>
	public void BuildDicTemplate()
	{
		dic_template = new Dictionary<int, List<UI_Stage_Board>>();
		max_board_point_count = 0;
		
		// The true argument includes inactive children, so templates already hidden in the scene
		// are still collected.
		UI_Stage_Board[] templates = board_template_root.GetComponentsInChildren<UI_Stage_Board>(true);
		
		for( int i=0; i<templates.Length; i++ )
		{
			UI_Stage_Board tpl = templates[i];
			if( max_board_point_count < tpl.points.Length )
			{
				max_board_point_count = tpl.points.Length;
			}
			List<UI_Stage_Board> li_tpl;
			if( dic_template.TryGetValue(tpl.points.Length, out li_tpl)==false )
			{
				li_tpl = new List<UI_Stage_Board>();
				li_tpl.Add(tpl);
				dic_template.Add(tpl.points.Length, li_tpl);
			}
			else
			{
				li_tpl.Add(tpl);
			}
			tpl.gameObject.SetActive(false);
		}


		// Only the lists are modified here, not the dictionary, so enumerating dic_template while
		// adding to its lists is allowed.
		foreach( KeyValuePair<int, List<UI_Stage_Board>> kv in dic_template )
		{
			if( kv.Value.Count >=3 )
				continue;

			int remain_count = 3 - kv.Value.Count;
			List<UI_Stage_Board> list = kv.Value;
			UI_Stage_Board[] array = list.ToArray();
			UI_Stage_Board board = array[0];
			for( int i=0; i<remain_count; i++ )
			{
				GameObject new_obj = GameObject.Instantiate(board.gameObject) as GameObject;
				UI_Stage_Board new_board = new_obj.GetComponent<UI_Stage_Board>();
				// Each clone copies the template's parent and local transform so it sits exactly
				// where the template does.
				new_board.transform.parent = board.transform.parent;
				new_board.transform.localPosition = board.transform.localPosition;
				new_board.transform.localScale = board.transform.localScale;
				new_board.transform.localRotation = board.transform.localRotation;
				list.Add(new_board);
			}
		}
		
		dic_special_template = new Dictionary<string, UI_Stage_Board>();
		foreach( SpecialMapBoardList boardlist in special_boards )
		{
			dic_special_template.Add(boardlist.name, boardlist.board);
				
			boardlist.board.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Returns null when no special board has this name.
	/// </summary>
	public UI_Stage_Board PickSpecialBoard(string boardname)
	{
		UI_Stage_Board board;
		if( dic_special_template.TryGetValue(boardname, out board)==true )
			return board;

		return null;
	}

	/// <summary>
	/// Chooses a template for a floor with stage_count maps, falling back to the largest group when
	/// no exact match exists, and returns null only when the dictionary is empty. The index is
	/// taken modulo the list size: with three boards, floor_index 4 gives entry 1. Since
	/// neighbouring floor indices n-1, n and n+1 give three different remainders, adjacent floors
	/// with the same map count get different board instances.
	/// </summary>
	public UI_Stage_Board PickBoard(int stage_count, int index)
	{
		List<UI_Stage_Board> li_board;
		if( dic_template.TryGetValue(stage_count, out li_board)==false )
		{
			if( dic_template.TryGetValue(max_board_point_count, out li_board)==false )
			{
				// 이럴리가 없음.
				return null;
			}
		}

		return li_board[index % li_board.Count];
	}

	/// <summary>
	/// Runs once after the prefab is created: hides the panel, binds button callbacks by method
	/// name, builds the template dictionaries and derives scroll limits from the camera aspect.
	/// Item and spline sources are hidden because they serve only as templates.
	/// </summary>
	public void InitSingleton()
	{
		gameObject.SetActive(false);

		btn_close.SetCallback(gameObject, "OnBtnClose");
		btn_help.SetCallback(gameObject, "OnBtnHelp");
		btn_charge_try_count.SetCallback(gameObject, "OnBtnChargeTryCount");
		btn_move_to_achive.SetCallback(gameObject, "OnBtnStageAchievement");

		BuildDicTemplate();

		// Scales layout by the camera aspect relative to 1.775: an aspect of 1.775 gives ratio
		// 1.0, an aspect of 1.3315 gives 0.75.
		float ratio = (Camera.main.aspect / 1.775f);

		Vector3 vec = scroll_root.localPosition;
		vec.x *= ratio;
		scroll_root.localPosition = vec;

		scroll_depth = Camera.main.WorldToScreenPoint(scroll_root.position).z;

		scroll_page_size = clipper.transform.lossyScale.x * ratio;
		
		scroll_start = 0.0f;
		// The initial resting end is the scaled starting x of scroll_root; ResetScroll replaces
		// both limits once a board is shown.
		scroll_end = scroll_root.localPosition.x;

		scroll_start_bounce = scroll_start - scroll_page_size;
		scroll_end_bounce = scroll_end + scroll_page_size;

		smooth_scroll = false;

		sub_enter.gameObject.SetActive(false);
		sub_locked.gameObject.SetActive(false);
		sub_top_item.gameObject.SetActive(false);
		sub_top_item_boss.gameObject.SetActive(false);
		
		// The first intended-item check happens 10 minutes after initialisation.
		next_update_time = Time.time + (10.0f * 60.0f);
	
		item_source_normal.gameObject.SetActive(false);
		item_source_boss.gameObject.SetActive(false);
		item_source_dungeon_boss.gameObject.SetActive(false);
		
		spline_source.gameObject.SetActive(false);
		
		stage_desc.gameObject.SetActive(false);
		stage_desc.SetFadeOut();
		
		ui_event.gameObject.SetActive(false);
	}

	/// <summary>
	/// Recomputes the page size, since the aspect may have changed, and derives the scroll limits
	/// from the board width. A board wider than half a page gets a symmetric range: page 4, half 2,
	/// width 3 gives start -1 and end 1. A narrower board gets 0..0. With move_to_init_pos the
	/// boards ease to scroll_end. Afterwards the current position is clamped, and easing starts if
	/// it lay outside the new range.
	/// </summary>
	public void ResetScroll(UI_Stage_Board board, bool move_to_init_pos)
	{
		float ratio = (Camera.main.aspect / 1.775f);
		scroll_page_size = clipper.transform.lossyScale.x * ratio;

		float half_scroll_page_size = scroll_page_size / 2.0f;

		smooth_scroll = false;

		if( board.width > half_scroll_page_size )
		{
			scroll_start = half_scroll_page_size  - board.width;
			scroll_end = -(half_scroll_page_size - board.width);

			scroll_start_bounce = scroll_start - scroll_page_size;
			scroll_end_bounce = scroll_end + scroll_page_size;

			if(move_to_init_pos)
			{
				smooth_scroll_target = scroll_end;
				smooth_scroll = true;
			}
		}
		else
		{
			scroll_start = 0.0f;
			scroll_end = 0.0f;

			scroll_start_bounce = scroll_start - scroll_page_size;
			scroll_end_bounce = scroll_end + scroll_page_size;
		}

		swipe_width = board.width + 0.1f;
		// Example: page size 4 gives swipe_page_margin 0.4, so a page turn needs an overlap
		// distance of 0.8 (two margins) in ProcessSwipe.
		swipe_page_margin = scroll_page_size / 2.0f / 5.0f;

		float clapmed_scroll_loc_x = Mathf.Clamp(scroll_root.localPosition.x, scroll_start, scroll_end);
		if( clapmed_scroll_loc_x != scroll_root.localPosition.x )
		{
			smooth_scroll_target = clapmed_scroll_loc_x;
			smooth_scroll = true;
		}

	}

	/// <summary>
	/// Eases the boards to the start side of the resting range rather than jumping there.
	/// </summary>
	public void ForceScrollSwipeEndSide()
	{
		smooth_scroll_target = scroll_start;
		smooth_scroll = true;
	}
	
	/// <summary>
	/// Jumps to the pending easing target and stops easing; does nothing when no easing is running.
	/// </summary>
	public void ForceEndSmoothScroll()
	{
		if(!smooth_scroll)
			return;

		scroll_root.localPosition = 
			new Vector3(smooth_scroll_target, scroll_root.localPosition.y, scroll_root.localPosition.z);
		smooth_scroll = false;
	}

	/// <summary>
	/// The title is hidden while the event list is open and shown again in OnCloseEvent; any
	/// selection is cleared first in both.
	/// </summary>
	public void OnOpenEvent()
	{
		DeselectItem();

		title_root.gameObject.SetActive(false);
	}

	public void OnCloseEvent()
	{
		DeselectItem();

		title_root.gameObject.SetActive(true);
	}

	/// <summary>
	/// Only deactivates the boards; cur_boards keeps its references, which RefreshMaps overwrites
	/// later.
	/// </summary>
	public void HideAllBoards()
	{
		for( int iB=0; iB<3; iB++ )
		{
			if( cur_boards[iB] != null )
			{
				cur_boards[iB].gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Picks the first linked event with event_type 52 as event_info; when none matches, event_info
	/// keeps its previous value. The floor comes from that event's first floor, or, if it has no
	/// floor list, from the week-dungeon map's season and floor. The season always follows the
	/// floor's owner.
	/// </summary>
	private void RefreshLnkedEventInfo()
	{
		foreach( UI_Stage_Event_Item.EventInfoLnk lnked in lnked_event_infos )
		{
			if( lnked.cur.event_type == 52 )
			{
				event_info = lnked.cur;
				break;
			}
		}
		
		// 없을리가 없음.
		if( event_info.stage_floor_list != null )
		{
			cur_floor = event_info.stage_floor_list[0];
		}
		else
		{
			RefMap.RefMap_Record stage = RefMap.GetInstance().GetMap(event_info.event_week_dungeon.map_ref_id);
		    cur_floor = RefMap.GetInstance().GetFloorEvent(stage.season_id, stage.floor);
		}
		
	    cur_season = cur_floor.owner;
		
	}

	/// <summary>
	/// The floor is first taken from the first linked event; RefreshMaps then resolves it again
	/// through RefreshLnkedEventInfo in the DAYOFWEEK_DUNGEON case. The condition board is only
	/// refreshed when the "stage_constraints" patch is applied.
	/// </summary>
	public void SetDayOfWeekDungeonMaps(UI_Stage_Event_Item.EventInfoLnk[] infos)
	{
		cur_dungeon_type = UI_Stage_Event_Item.EventStageType.DAYOFWEEK_DUNGEON;
		
		lnked_event_infos = infos;
		cur_floor = lnked_event_infos[0].cur.stage_floor_list[0];
        cur_season = cur_floor.owner;

		if( VersionConfig.IsPatchApplied("stage_constraints") )
		{
			RefrshConditionBoard();
		}
		
		HideAllBoards();
		RefreshMaps(true);
	}

	/// <summary>
	/// Clears event_info and opens the infinite season at the floor saved under
	/// "last_played_event_train_floor" (default 1). The condition board is hidden after the
	/// refresh, overriding anything RefrshConditionBoard just showed.
	/// </summary>
	public void SetInfiniteDungeonMaps()
	{
		cur_dungeon_type = UI_Stage_Event_Item.EventStageType.INFINITE_DUNGEON;
		
		event_info = null;
		
		cur_season = RefMap.GetInstance()._infinite_season;
		cur_floor = cur_season.GetFloor( PlayerPrefs.GetInt("last_played_event_train_floor", 1) );
		
		if( VersionConfig.IsPatchApplied("stage_constraints") )
		{
			RefrshConditionBoard();
		}
		// train는 강제 close
		stage_condition_board.gameObject.SetActive(false);
		
		HideAllBoards();
		RefreshMaps(true);
		
		SetupAdvancedFriendInfo();
	}

	/// <summary>
	/// With an empty floor list the boards are hidden and cur_floor keeps its old value. Otherwise
	/// the condition board is hidden first, so it reappears only when RefrshConditionBoard finds a
	/// constrained map type.
	/// </summary>
	public void SetEventMaps(EventInfo ei)
	{
		cur_dungeon_type = UI_Stage_Event_Item.EventStageType.SCHEDULE_DUNGEON;
		
		event_info = ei;
		
		
		if( event_info.stage_floor_list.Length <= 0 )
		{
			Debug.LogError("there is no floor");
			HideAllBoards();
			return;
		}
		
		stage_condition_board.gameObject.SetActive(false);
		cur_floor = event_info.stage_floor_list[0];
        cur_season = cur_floor.owner;
		
		if( VersionConfig.IsPatchApplied("stage_constraints") )
		{
			RefrshConditionBoard();
		}
		
		HideAllBoards();
		RefreshMaps(true);
		
		advanced_friend_info.gameObject.SetActive(false);
	}

	/// <summary>
	/// Does nothing when already visible. In event mode, season and floor are cleared and the event
	/// list is opened; in normal mode, Setup restores the floor. Afterwards the input layer is
	/// raised and this panel's controls are bound to layer 1, matching the input_layer check in
	/// ProcessSwipe, before the panel fades in.
	/// </summary>
	public void Show(bool is_event)
	{
		if( gameObject.activeSelf==true )
			return;

		stage_condition_board.gameObject.SetActive(false);
		root_achievement_reward.gameObject.SetActive(false);

		Friends.instance.RefreshMapClearData();
		
		is_event_mode = is_event;
		ui_event.gameObject.SetActive(is_event);
		if( is_event )
		{
			cur_season = null;
			cur_floor = null;
			ui_event.Refresh();
			ui_event.Open();
			title_root.gameObject.SetActive(false);

			back_images[0].gameObject.SetActive(true);
			ChildAttachData.AttachToParent(scroll_root, back_images[0].gameObject);

			// The saved value has the form "year:month" as two integers; the literal "null" is the
			// default that marks no saved dungeon. Convert.ToInt32 throws on fields that are not
			// numbers.
			string str = PlayerPrefs.GetString("last_played_event_dungeon", "null");
			if(str != "null")
			{
				string[] param = str.Split(':');
				int year = System.Convert.ToInt32(param[0]);
				int month = System.Convert.ToInt32(param[1]);

				ScrollBoardItem item = ui_event.FindItem(year, month);

				if(item!=null && ((UI_Stage_Event_Item)item).IsAvailable())
				{
					ui_event.SelectEventItem(item);
				}
			}
			else
			{
				// The reward panel is refreshed with the non-event dungeon type here only when no
				// last-played event dungeon is stored.
				stage_reward_event.RefreshEventInfos(UI_Stage_Reward_Event.MapType.dungeon_non_event);
			}

			advanced_friend_info.gameObject.SetActive(false);

			btn_help.gameObject.SetActive(true);
			
		}
		else
		{
			ui_event.Close();
			title_root.gameObject.SetActive(true);

			Setup();
			SetupAdvancedFriendInfo();

			stage_reward_event.RefreshEventInfos(UI_Stage_Reward_Event.MapType.dungeon_normal);

			btn_help.gameObject.SetActive(false);
		}

		InputModule.LayerUp();
		
		BaseControl.SetInputLayer(this.transform, 1);
		input_layer = 1;
		
		UI_MoneyInfo.instance.SetBtnInputLayer(input_layer);
		
		gameObject.SetActive(true);
		FadeIn();
		
		BgManager.HideMainHud_Bottom();
	}
	
	/// <summary>
	/// In normal mode cur_season is kept, so the next Show takes the returning path in Setup; in
	/// event mode it is cleared. The input layer is lowered before the money-info buttons are set
	/// to the new global layer, and the panel itself is only deactivated in OnFadeEnd once the
	/// fade-out finishes.
	/// </summary>
	public void Hide()
	{
		if(is_event_mode)
		{
			cur_season = null;
		}

		event_info = null;
		
		HideAllBoards();

		if(BgManager.instance != null)
		{
			BgManager.instance.ShowBackground(true);
		}

		InputModule.LayerDown();
		UI_MoneyInfo.instance.SetBtnInputLayer( InputModule.layer );

		FadeOut();
		
		if(BgManager.instance != null)
		{
			BgManager.ShowMainHud_Bottom();
			BgManager.instance.ResetAni();
		}
	}
	

	/// <summary>
	/// At the end of a fade-out the panel is deactivated; at the end of a fade-in the main
	/// background is hidden, since the boards now cover the screen.
	/// </summary>
	void OnFadeEnd(bool is_fade_out)
	{
		if( is_fade_out==true )
		{
			gameObject.SetActive(false);
		}
		else
		{
			BgManager.instance.ShowBackground(false);
		}
	}

	public override void Awake()
	{
		base.Awake();
	}

	// Use this for initialization
	public override void Start ()
	{
		base.Start();
	}

	/// <summary>
	/// Every 10 minutes it checks whether intended items need refreshing, updates the condition
	/// board countdown at most once per second while the board is active, and processes touches
	/// every frame.
	/// </summary>
	public override void Update ()
	{
		base.Update();

		// 10분마다 한번씩 확인.
		if(Time.time >= next_update_time)
		{
			GameUser gu = GarriNexSandBox.instance.GetGameUserInfo();
			if( gu.CheckNeedRefreshIntendedItems() )
			{
				StartCoroutine(_RefreshIntendedItems());
			}
			next_update_time = Time.time + 10.0f * 60.0f;
		}
		// stage_condition_board
		if( stage_condition_board.gameObject.activeSelf==true )
		{
			if( _next_condition_update <= Time.time )
			{
				RefreshConditionBoardTime();
			}
		}
		
		
		ProcessSwipe();
	}

	/// <summary>
	/// Sends two requests one after the other and reuses a single result dictionary, clearing it
	/// between them; this method does not read the results.
	/// </summary>
	private IEnumerator _RefreshIntendedItems()
	{
		JsonDic dic_result = new JsonDic();
		yield return GarriNexSandBox.instance.LoadUserReq(dic_result);

		dic_result.Clear();
		yield return GarriNexSandBox.instance.LoadFieldBattleClearedReq(dic_result);
	}

	/// <summary>
	/// Handles touches in four phases: press, drag, release (tap or page turn), then easing. Touch
	/// handling runs only while this panel owns the input layer and the event list is closed, but
	/// the final easing block runs whenever the layer matches.
	/// </summary>
	private void ProcessSwipe()
	{
		if( input_layer != TelteLor.InputModule.layer )
			return;
				
		swipe_enable = (ui_event.IsOpen()==false);
				
		if( swipe_enable == true )
		{
			// Press: records the touch, stops easing and releases any pressed item. Touches on the
			// event switch button start neither a scroll nor a press. A touch directly on
			// scroll_col starts scrolling; otherwise, unless the reward item collider is hit,
			// scrolling starts if the ray also reaches scroll_col, and an item whose collider
			// matches col_start becomes the pressed item.
			TouchData data = InputModule.SingleTouchDown();
			if( data!=null )
			{
				first_touch = last_touch = data;
				smooth_scroll = false;
				
				scroll_down = false;
				
				col_start = InputModule.HitCollider(data.pos);

				if( down_item != null )
				{
					down_item.OnUp();
				}

				if( InputModule.HitCollider(ui_event.btn_switch.col, data.pos)==false )
				{
					if( col_start == scroll_col )
					{
						 scroll_down = true;
					}
					else
					{
						RaycastHit rh = new RaycastHit();
						if( InputModule.HitCollider(reward_item_col, data.pos, ref rh) == false )
						{
							if( InputModule.HitCollider(scroll_col, data.pos, ref rh) == true )
							{
								scroll_down = true;
							}
													
							if(items!=null)
							{
								foreach( UI_Stage_Normal_ItemBase item in items )
								{
									if( item != null && item.col == col_start )
									{
										down_item = item;
										down_item.OnDown();
									}
								}
							}
						}
					}
				}
			}


			
			data = InputModule.SingleTouchMove();
			if( data!=null && scroll_down==true )
			{
				// Both touch points are projected at scroll_depth into scroll_root's local space,
				// so the delta is in the same units as scroll_root.localPosition.
				Vector3 old_pos = scroll_root.InverseTransformPoint(last_touch.ToWorldPoint(scroll_depth));
				Vector3 new_pos = scroll_root.InverseTransformPoint(data.ToWorldPoint(scroll_depth));
				Vector3 diff = (new_pos - old_pos);
				
				// Forces the local delta to have the same sign as the screen-space movement, so
				// the boards follow the finger even when the local x axis points the other way.
				if( (data.pos.x - last_touch.pos.x >0.0f) != (diff.x>0.0f))
				{
					diff.x = -diff.x;
				}
				
				float new_x = Mathf.Clamp(scroll_root.localPosition.x + diff.x, scroll_start_bounce, scroll_end_bounce);
				scroll_root.localPosition = 
					new Vector3(new_x, scroll_root.localPosition.y, scroll_root.localPosition.z);
				
				last_diff = diff.x;
				last_touch = data;
			}

			// Release: a touch that ends within Screen.width / 10 / aspect pixels of where it
			// began counts as a tap. With a 1920x1080 screen and a matching camera aspect of about
			// 1.778, the limit is about 108 pixels.
			data = InputModule.SingleTouchUp();
			if( data!=null )
			{
				bool is_down_item = (down_item != null);
				if( down_item != null )
				{
					down_item.OnUp();
					down_item = null;
				}
				
				bool is_swipe = false;
				
				if( first_touch!=null )
				{
					Vector3 diff = data.pos - first_touch.pos;

					if(diff.magnitude < (Screen.width / 10.0f/Camera.main.aspect))
					{
						// A tap on a pressed item goes to Process_ItemClick; is_selected becomes
						// true only when that tap switched the selection to a different item.
						UI_Stage_Normal_ItemBase old_sel_item = selected_item;
						
						bool is_selected = false;
						
						if( is_down_item==true )
						{
							Process_ItemClick(data);
							
							if( selected_item != null && old_sel_item != selected_item )
							{
								is_selected = true;
							}
						}
						
						bool click_desc_base = false;
						if( InputModule.HitCollider(stage_desc.col_desc_base, data.pos)==true )
						{
							click_desc_base = true;
						}
						
						// A tap deselects only when the description is shown, no new item was
						// selected, the tap missed the description base, deselection is enabled,
						// and no Current_Desc panel is open.
						if( stage_desc.gameObject.activeSelf==true && is_selected==false && click_desc_base==false && is_swipe==false && deselect_enable==true )
						{
							if( !(stage_desc.Current_Desc!=null && stage_desc.Current_Desc.gameObject.activeSelf == true) )
							{
								DeselectItem();
							}
						}
						// Despite its name, is_swipe set here marks the touch as a tap; it makes
						// the snap block below skip all drag and page-turn handling.
						is_swipe = true;
					}
				}
				
				// 스크롤 스냅
				if( scroll_down==true )
				{
					if( is_swipe==false )
					{
						Vector3 old_pos = scroll_root.InverseTransformPoint(last_touch.ToWorldPoint(scroll_depth));
						Vector3 new_pos = scroll_root.InverseTransformPoint(data.ToWorldPoint(scroll_depth));
						Vector3 diff = (new_pos - old_pos);

						float new_x = Mathf.Clamp(scroll_root.localPosition.x + diff.x, scroll_start_bounce, scroll_end_bounce);
						scroll_root.localPosition = 
							new Vector3(new_x, scroll_root.localPosition.y, scroll_root.localPosition.z);
						
						smooth_scroll_target = Mathf.Clamp(new_x + last_diff*10.0f, scroll_start, scroll_end);
						smooth_scroll = (smooth_scroll_target != new_x);
						
						
						
						
						// Page-turn test: origin_dist_min works out to half page + new_x -
						// swipe_width, and origin_dist_max to half page - new_x - swipe_width.
						// Each reaches 1 after the formula only at two margins or more. With page
						// 4 (margin 0.4) and board width 1.9, the previous floor opens once new_x
						// >= 0.8 and the next once new_x <= -0.8.
						float swipe_range = swipe_width;
						float scroll_half_page_size = scroll_page_size / 2.0f;					
						float origin_swipe_min = -swipe_range + new_x;
						float origin_swipe_max = swipe_range + new_x;
						
						float origin_dist_min = scroll_half_page_size - -origin_swipe_min;
						float origin_dist_max = scroll_half_page_size - origin_swipe_max;
						
						float swipe_dist_min = origin_dist_min / swipe_page_margin - 1.0f;
						float swipe_dist_max = origin_dist_max / swipe_page_margin - 1.0f;
						
						swipe_dist_min = Mathf.Clamp(swipe_dist_min, 0.0f, 1.0f);
						swipe_dist_max = Mathf.Clamp(swipe_dist_max, 0.0f, 1.0f);
						

						// Moving back: the old next board is hidden and the slots shift right.
						// GetPrevFloor is called twice: the first call makes the previous floor
						// current, and the second, now relative to that floor, finds the board for
						// slot 0. The background animation time is read from slot 1 before the
						// backgrounds are rebound, so all three keep the same phase.
						if( swipe_dist_min >= 1.0f && CanMovePrev()==true )
						{
							DeselectItem();
							if(cur_boards[2] != null)
							{
								cur_boards[2].gameObject.SetActive(false);
							}
							
							cur_boards[2] = cur_boards[1];
							cur_boards[1] = cur_boards[0];
							RefMap.RefMap_Floor temp_floor;
							
							temp_floor = GetPrevFloor();
							cur_floor = temp_floor;
							cur_season = cur_floor.owner;
							
							items = cur_boards[1].GetItems();
							
							float back_timer = 0.0f;
							Animation ani_backimage = back_images[1].image.gameObject.GetComponent<Animation>();
							if(ani_backimage != null)
							{
								back_timer = ani_backimage.animation["ui_stage_normal_back 2"].time;
							}
							
							temp_floor = GetPrevFloor();
							
							
							
							//---------------------------------

							cur_boards[2].SnapToNext();
							cur_boards[1].SnapToInit();
							
							if( temp_floor != null )
							{
								// Prev 카드의 보더 설정
								cur_boards[0] = PickBoard(temp_floor.maps.Length, temp_floor.floor_index);
								cur_boards[0].Setup(temp_floor.owner, temp_floor);
								cur_boards[0].SnapToPrev();
								cur_boards[0].gameObject.SetActive(true);
							}
							else
							{
								cur_boards[0] = null;
							}

							
							for(int iB=0; iB<3; iB++)
							{
								if(cur_boards[iB]!=null)
								{
									// Each background is moved under its board, set up from the
									// floor's first map and started at the shared animation time;
									// backgrounds of empty slots are hidden.
									ChildAttachData.AttachToParent(cur_boards[iB].transform, back_images[iB].gameObject);
									back_images[iB].Setup( cur_boards[iB].GetFloor().maps[0] );
									back_images[iB].gameObject.SetActive(true);

									Animation ani = back_images[iB].image.gameObject.GetComponent<Animation>();
									if(ani != null)
									{
										ani.animation["ui_stage_normal_back 2"].time = back_timer;
										ani.Play();
									}
								}
								else
								{
									back_images[iB].gameObject.SetActive(false);
								}
							}
							//---------------------------------
														
							
							
							selected_item = null;
							stage_desc.Hide();
							
							// The position jumps by a fixed 1.118 and then eases to scroll_start,
							// so the new centre board slides into place. y and z are set to 0
							// here, while the drag code keeps them.
							Vector3 vec = new Vector3(scroll_root.localPosition.x - 1.118f, 0, 0);
							scroll_root.localPosition = vec;
							
							smooth_scroll_target = scroll_start;
							smooth_scroll = true;

							// Events other than the infinite dungeon show the event name and no
							// season title; the infinite dungeon shows the floor's first map name
							// without a title; normal mode also shows the season name.
							if( is_event_mode && (cur_season != RefMap.GetInstance()._infinite_season) )	// event, 요일 던전
							{
								floor_name.SetText( RefGameText.GetName( event_info.event_ref_id ) );
								map_title.gameObject.SetActive(false);
							}
							else
							{
								floor_name.SetText( RefGameText.GetName( cur_floor.maps[0].ref_id ) );
								
								if(is_event_mode && (cur_season == RefMap.GetInstance()._infinite_season))	// 무한던전(트레인)
								{
									map_title.gameObject.SetActive(false);
								}
								else	// 일반
								{
									map_title.gameObject.SetActive(true);
									map_title.SetText( RefGameText.GetName( cur_floor.maps[0].season_id ) );
								}
							}
						}
						else if( swipe_dist_max >= 1.0f && CanMoveNext()==true )
						{
							DeselectItem();
							if(cur_boards[0] != null)
							{
								cur_boards[0].gameObject.SetActive(false);
							}
							
							cur_boards[0] = cur_boards[1];
							cur_boards[1] = cur_boards[2];
							
							RefMap.RefMap_Floor temp_floor;
							
							temp_floor = GetNextFloor();
							cur_floor = temp_floor;
							cur_season = cur_floor.owner;
							
							items = cur_boards[1].GetItems();
							
							float back_timer = 0.0f;
							Animation ani_backimage = back_images[1].image.gameObject.GetComponent<Animation>();
							if(ani_backimage != null)
							{
								back_timer = ani_backimage.animation["ui_stage_normal_back 2"].time;
							}
							
							temp_floor = GetNextFloor();
							
							
							//---------------------------------
							
							cur_boards[0].SnapToPrev();
							
							cur_boards[1].SnapToInit();
							
							if( temp_floor != null )
							{
								// Next 카드의 보더 설정
								cur_boards[2] = PickBoard(temp_floor.maps.Length, temp_floor.floor_index);
								cur_boards[2].Setup(temp_floor.owner, temp_floor);
								cur_boards[2].SnapToNext();
								cur_boards[2].gameObject.SetActive(true);
							}
							else
							{
								cur_boards[2] = null;
							}

							for(int iB=0; iB<3; iB++)
							{
								if(cur_boards[iB]!=null)
								{
									ChildAttachData.AttachToParent(cur_boards[iB].transform, back_images[iB].gameObject);
									back_images[iB].Setup( cur_boards[iB].GetFloor().maps[0] );
									back_images[iB].gameObject.SetActive(true);

									Animation ani = back_images[iB].image.gameObject.GetComponent<Animation>();
									if(ani != null)
									{
										ani.animation["ui_stage_normal_back 2"].time = back_timer;
										ani.Play();
									}
								}
								else
								{
									back_images[iB].gameObject.SetActive(false);
								}
							}
							//---------------------------------
							
							selected_item = null;
							stage_desc.Hide();
							
							Vector3 vec = new Vector3(scroll_root.localPosition.x + 1.118f, 0, 0);
							scroll_root.localPosition = vec;
							
							smooth_scroll_target = scroll_end;
							smooth_scroll = true;
							
							if( is_event_mode && (cur_season != RefMap.GetInstance()._infinite_season) )	// event, 요일 던전
							{
								floor_name.SetText( RefGameText.GetName( event_info.event_ref_id ) );
								map_title.gameObject.SetActive(false);
							}
							else
							{
								floor_name.SetText( RefGameText.GetName( cur_floor.maps[0].ref_id ) );
								
								if(is_event_mode && (cur_season == RefMap.GetInstance()._infinite_season))	// 무한던전(트레인)
								{
									map_title.gameObject.SetActive(false);
								}
								else	// 일반
								{
									map_title.gameObject.SetActive(true);
									map_title.SetText( RefGameText.GetName( cur_floor.maps[0].season_id ) );
								}
							}
						}

						// Runs after every drag release, whether or not a page turn happened.
						RefreshAchievementRewardInfo();

					}
					scroll_down = false;
				}//scroll_down
			}//data
						
			// When no drag is active, only the end side is corrected: a position or easing target
			// beyond scroll_end is pulled back to it. The start side is covered by the clamped
			// fling target set on release.
			if( scroll_down==false )
			{
				if( smooth_scroll==false )
				{
					if( scroll_root.localPosition.x > scroll_end )
					{
						smooth_scroll_target = scroll_end;
						smooth_scroll = true;
					}
				}
				else
				{
					if( smooth_scroll_target > scroll_end )
					{
						smooth_scroll_target = scroll_end;
					}
				}
			}
		}
		
		// Easing step is ten times the remaining distance times deltaTime, with a minimum of 0.01
		// so it finishes in a limited number of frames. Example: distance 1 at deltaTime 0.016
		// gives 0.16. MoveTowards never overshoots, so easing stops exactly on the target.
		if( smooth_scroll == true )
		{
			float sub = Mathf.Abs(smooth_scroll_target - scroll_root.localPosition.x) * 10.0f * Time.deltaTime;
			
			if( sub < 0.01f )
			{
				sub = 0.01f;
			}
			
			float new_x = Mathf.MoveTowards(scroll_root.localPosition.x, smooth_scroll_target, sub);
			scroll_root.localPosition = 
				new Vector3(new_x, scroll_root.localPosition.y, scroll_root.localPosition.z);
			
			smooth_scroll = (smooth_scroll_target != new_x);
		}
	}

	/// <summary>
	/// Hides the description and the enter marker, moving sub_enter back under scroll_root; only
	/// the selected_item reference is cleared, and the item's SetSelect state is not changed here.
	/// </summary>
	void DeselectItem()
	{
		stage_desc.Hide();

		sub_enter.transform.parent = scroll_root;
		sub_enter.gameObject.SetActive(false);

		if(selected_item!=null)
		{
			selected_item = null;
		}
	}

	/// <summary>
	/// A tap counts only if the release hits the same collider as the press and that collider
	/// belongs to an item of the centre board. Dungeon boss items on event maps open the boss gate
	/// directly; other items are selected on the first tap and played on a second tap of the same
	/// item.
	/// </summary>
	void Process_ItemClick(TouchData touch)
	{
		UI_Stage_Normal_ItemBase click_item = null;
		
		Collider col = InputModule.HitCollider(touch.pos);
        
		if(col != col_start )
		{
			return;
		}

		if(items == null)
		{
			return;
		}
		
		foreach( UI_Stage_Normal_ItemBase item in items )
		{
			if( item != null && item.col == col )
			{
				click_item = item;
				break;
			}
		}
		
		if( click_item==null )
			return;
		
		TelteLor.Audio.SoundEffectModule.PlayDefaultButtonTouch();
		
		// GetType() is compared for equality, so only the exact dungeon boss type, not a subclass,
		// opens the boss gate.
		if(click_item.ref_map.map_type == (int)RefMap.Type.Event && click_item.GetType() == typeof(UI_Stage_Normal_Item_Dungeon_Boss))
		{
			selected_item = click_item;
		
			UI_Stage_Normal_Item_Dungeon_Boss udb = click_item as UI_Stage_Normal_Item_Dungeon_Boss;
			UI_Stage_Boss_Gate.instance.show(udb.event_info);
		}
		else
		{
			if( selected_item!=click_item )
			{
				if(selected_item!=null)
				{
					selected_item.SetSelect(false);
					selected_item = null;
				}
				
				// With the "renewal_guardian_ui" patch, tapping an unlocked item opens deck
				// selection at once. If that window is active afterwards, the method returns
				// without marking the item selected; otherwise it falls through to normal
				// selection, as happens for an event map of type 21 that is already cleared.
				if(VersionConfig.IsPatchApplied("renewal_guardian_ui") && click_item.locked == false)
				{
					FieldBattleMode fbmode = (is_event_mode) ? FieldBattleMode.Event : FieldBattleMode.Normal;
					if(is_event_mode)
					{
						if(click_item.ref_map.map_type == 21)
						{
							if(!UserFieldBattleCleared.instance.IsCleared(click_item.ref_map.ref_id))
							{
								UI_Stage_Deck_Select.instance.Show(click_item.ref_map, event_info, fbmode);
							}
						}
						else
						{
							// For these constrained map types, deck selection opens only when a
							// constraint record exists, its waiting_time plus 3 seconds has passed
							// in UTC, and the remaining count is above 0. Otherwise the item is
							// only recorded and described, and the method returns before SetSelect
							// and the energy display.
							switch(click_item.ref_map.map_type)
							{
								case 111:
								case 112:
								case 113:
								case 101:
		
									GameUser gu = GarriNexSandBox.instance.GetGameUserInfo();
									
									UserStageConstraints ust = gu.GetUserStageConstraints();
									
									UserStageConstraints.StageConstraints uscons = ust.Get(click_item.ref_map.map_type);
									
									// Without a record the wait time is DateTime.MinValue, so
									// AddSeconds stays valid; the entry check still fails because
									// uscons is null.
									DateTime dtwaiting = (uscons != null) ? System.DateTime.Parse(uscons.waiting_time) : System.DateTime.MinValue;
							
									dtwaiting = dtwaiting.AddSeconds(3.0);
									
			
									if(uscons != null && dtwaiting <= System.DateTime.UtcNow && uscons.count > 0)
									{

				
										UI_Stage_Deck_Select.instance.Show(click_item.ref_map, event_info, fbmode);
									}
									else
									{
										selected_item = click_item;
										
										stage_desc.Setup(selected_item);
										return;
									}
									break;
								default:
									UI_Stage_Deck_Select.instance.Show(click_item.ref_map, event_info, fbmode);
									break;
								
							}
						}
					}
					else
					{
						UI_Stage_Deck_Select.instance.Show(click_item.ref_map, fbmode);
					}
					
					if(UI_Stage_Deck_Select.instance.gameObject.activeSelf)
					{
						return;
					}
				}
				
				// Shows the entry cost: maps of type 21 use play_rp with tex_energy[1], all others
				// use play_energy with tex_energy[0]. The value turns red when the current
				// character has less than the cost.
				click_item.SetSelect(true);

				selected_item = click_item;
				
				stage_desc.Setup(selected_item);

				if( selected_item.ref_map.map_type == 21 )
				{
					icon_energy.SetTexture(tex_energy[1]);
					stage_energy.SetText(selected_item.ref_map.play_rp.ToString());

					if( (GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter().Rp)
					   < selected_item.ref_map.play_rp )
					{
						stage_energy.SetColor(Color.red);
					}
					else
					{
						stage_energy.SetColor(Color.white);
					}
				}
				else
				{
					icon_energy.SetTexture(tex_energy[0]);
					stage_energy.SetText(selected_item.ref_map.play_energy.ToString());

					if( (GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter().Energy)
					   < selected_item.ref_map.play_energy )
					{
						stage_energy.SetColor(Color.red);
					}
					else
					{
						stage_energy.SetColor(Color.white);
					}
				}
			}
			else
			{
				if(selected_item.locked == false)
				{
					FieldBattleMode fbmode = (is_event_mode) ? FieldBattleMode.Event : FieldBattleMode.Normal;

					// An event map of type 21 is entered when it has no clear record, its clear
					// count is below clear_count_limit, or the limit is 0, which lets it through
					// at any clear count; entry still needs enough RP.
					if( is_event_mode && selected_item.ref_map.map_type == 21 )
					{
						UserFieldBattleCleared ufbclear = GarriNexSandBox.instance.GetGameUserInfo().GetFieldBattleClearedInfo();
						UserFieldBattleCleared.ClearedInfo clear = ufbclear.GetClearedInfo(selected_item.ref_map.ref_id);
						
						if(clear == null || clear.clear_count < selected_item.ref_map.clear_count_limit || selected_item.ref_map.clear_count_limit == 0)
						{
							if( (GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter().Rp) < selected_item.ref_map.play_rp )
							{
								UI_Popup.Spawn_CommonAlert(MultiLangTable.GetString("SERR_START_BATTLE_NOT_ENOUGH_RP"));
							}
							else
							{
								GarriNexSandBox.instance.TryToEnterMap(fbmode, selected_item.ref_map, null);			
							}
						}

					}
					else if( is_event_mode && selected_item.ref_map.map_type == 31 )
					{
						
						if( GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter().Energy < selected_item.ref_map.play_energy )
						{
							UI_Popup.Spawn_NotEnoughEnergy();
						}
						else
						{
							List<long> guardians = MainControl.instance.GetCharModel().char_data.GetSkillSelected().GetGuardians();
							
							List<RefEventScheduledCondition.RefEventScheduledCondition_Record> list = RefEventScheduledCondition.GetInstance().GetCondition(event_info.event_ref_id);
							bool match = false;
							if(list != null)
							{
								foreach(var cond in list)
								{
									switch(cond.condition_info)
									{
									// Each found guardian must have exactly the type given by
									// condition_param.
									case EventScheduled.ConditionType.Guardian_Attribute:
										
										UserGuardianSlot ugslot = GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot();
										
										foreach(var uid in guardians)
										{
										
											Guardian guardian = ugslot.FindByUid(uid);
											if(guardian != null)
											{
												
												if(guardian.GetGuardianType() == cond.condition_param)
												{
													match = true;
												}
												
												if(guardian.GetGuardianType() != cond.condition_param)
												{
													UI_Popup.Spawn_CommonAlert(MultiLangTable.GetString("SERR_START_BATTLE_CONDITION_GUARDIAN_TYPE_INVALID"));
													return;
												}
											}
										}
										
										break;
									// The summed cost must not exceed condition_param: costs 3, 4
									// and 5 give 12, which passes at 12 and fails at 11.
									case EventScheduled.ConditionType.Sum_Cost:
										
										UserGuardianSlot ugslot2 = GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot();
										int sum_cost = 0;
										foreach(var uid in guardians)
										{

											Guardian guardian = ugslot2.FindByUid(uid);
											if(guardian != null)
											{
												sum_cost += guardian.GetCost();
											}
										}
										
										if(cond.condition_param >= sum_cost)
										{
											match = true;
										}
										else
										{
											UI_Popup.Spawn_CommonAlert(MultiLangTable.GetString("SERR_START_BATTLE_CONDITION_GUARDIAN_TYPE_INVALID"));
											return;
										}
										break;
									case EventScheduled.ConditionType.Every_Guardian_Count:
										
										UserGuardianSlot ugslot3 = GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot();
										int num_of_guardian = 0;
										foreach(var uid in guardians)
										{

											Guardian guardian = ugslot3.FindByUid(uid);
											if(guardian != null)
											{
												num_of_guardian++;
											}
										}
										
										if(cond.condition_param >= num_of_guardian)
										{
											match = true;
										}
										else
										{
											UI_Popup.Spawn_CommonAlert(MultiLangTable.GetString("SERR_START_BATTLE_CONDITION_GUARDIAN_TYPE_INVALID"));
											return;
										}
										break;
									// Despite the name, each guardian's own grade is compared
									// against condition_param; no sum is built.
									case EventScheduled.ConditionType.Sum_Guardian_Grade:
										UserGuardianSlot ugslot4 = GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot();
										foreach(var uid in guardians)
										{

											Guardian guardian = ugslot4.FindByUid(uid);
											if(guardian != null)
											{
												if(guardian.GetGrade() <= cond.condition_param)
												{
													match = true;
												}
												
												if(guardian.GetGrade() > cond.condition_param)
												{
													UI_Popup.Spawn_CommonAlert(MultiLangTable.GetString("SERR_START_BATTLE_CONDITION_GUARDIAN_TYPE_INVALID"));
													return;
												}
												
											}
										}
										break;
									};
								}
							}
							else
							{
								//조건이 없는 수비미션
								match = true;
							}
							
							// match turns true only when at least one condition passed, so a
							// non-null but empty condition list ends in the alert.
							if(match == true)
							{
								GarriNexSandBox.instance.TryToEnterMap(fbmode, selected_item.ref_map, null);
							}
							else
							{
								UI_Popup.Spawn_CommonAlert(MultiLangTable.GetString("SERR_START_BATTLE_CONDITION_GUARDIAN_TYPE_INVALID"));
							}
						}
						
						
					}
					else	// 체력 체크
					{
						if( GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter().Energy < selected_item.ref_map.play_energy )
						{
							UI_Popup.Spawn_NotEnoughEnergy();
						}
						else if(!VersionConfig.IsPatchApplied("renewal_guardian_ui"))
						{
							UI_Select_Friend_Guardian.instance.Show(selected_item.ref_map, fbmode);
							
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Events other than the infinite dungeon follow event_prev links only; normal and infinite
	/// modes may also cross into the previous season.
	/// </summary>
	bool CanMovePrev()
	{
		if(is_event_mode && (cur_season != RefMap.GetInstance()._infinite_season))
		{
			if( cur_floor.event_prev == null )
				return false;
			return true;
		}
		if( cur_floor.prev == null && cur_season.prev == null )
			return false;
		return true;
	}

	/// <summary>
	/// At a season's first floor, returns the previous season's last floor; returns null at the
	/// very beginning.
	/// </summary>
	RefMap.RefMap_Floor GetPrevFloor()
	{
		if(is_event_mode && (cur_season != RefMap.GetInstance()._infinite_season))
		{
			if( cur_floor.event_prev == null )
				return null;
			return cur_floor.event_prev;
		}
		RefMap.RefMap_Floor temp = null;
		if( cur_floor.prev == null )
		{
			if( cur_season.prev == null )
				return null;

			temp = cur_season.prev.GetEndFloor();
		}
		else
		{
			temp = cur_floor.prev;
		}

		return temp;
	}

	/// <summary>
	/// Mirror of CanMovePrev using event_next, floor.next and season.next.
	/// </summary>
	bool CanMoveNext()
	{
		if(is_event_mode && (cur_season != RefMap.GetInstance()._infinite_season))
		{
			if( cur_floor.event_next == null )
				return false;
			return true;
		}
		if( cur_floor.next == null && cur_season.next == null )
			return false;
		return true;
	}

	/// <summary>
	/// At a season's last floor, returns the next season's first floor; returns null at the very
	/// end.
	/// </summary>
	RefMap.RefMap_Floor GetNextFloor()
	{
		if(is_event_mode && (cur_season != RefMap.GetInstance()._infinite_season))
		{
			if( cur_floor.event_next == null )
				return null;
			return cur_floor.event_next;
		}
		RefMap.RefMap_Floor temp = null;
		if( cur_floor.next == null )
		{
			if( cur_season.next == null )
				return null;

			temp = cur_season.next.GetFirstFloor();
		}
		else
		{
			temp = cur_floor.next;
		}
		return temp;
	}
	
	public void OnBtnClose(ButtonControl b)
	{
		Hide();
	}
	
	/// <summary>
	/// Opens a guide page chosen by dungeon type and, for scheduled dungeons, by event ref id; the
	/// first argument depends on the "guardian_evolve" patch. Event ids without a case, and with
	/// the patch ids 2000002 to 2000004, open nothing.
	/// </summary>
	void OnBtnHelp(ButtonControl b)
	{
		switch(cur_dungeon_type)
		{
		case UI_Stage_Event_Item.EventStageType.SCHEDULE_DUNGEON:
			if(VersionConfig.IsPatchApplied("guardian_evolve"))
			{
				switch(event_info.event_ref_id)
				{
				case 2000001:
					UI_ContentsGuide.instance.ShowDirectGuide(6, 4, 0, 0);
					break;
				case 2000003:
					break;
				case 2000002:
					break;
				case 2000004:
					break;
				case 2000005:
					UI_ContentsGuide.instance.ShowDirectGuide(6, 5, 0, 0);
					break;
				case 2000006:
					UI_ContentsGuide.instance.ShowDirectGuide(6, 7, 0, 0);
					break;
				case 2000007:
					UI_ContentsGuide.instance.ShowDirectGuide(6, 6, 0, 0);
					break;
				}
			}
			else
			{
				switch(event_info.event_ref_id)
				{
				case 2000001:
					UI_ContentsGuide.instance.ShowDirectGuide(5, 4, 0, 0);
					break;
				case 2000003:
					UI_ContentsGuide.instance.ShowDirectGuide(5, 5, 0, 0);
					break;
				case 2000002:
					UI_ContentsGuide.instance.ShowDirectGuide(5, 6, 0, 0);
					break;
				case 2000004:
					UI_ContentsGuide.instance.ShowDirectGuide(5, 7, 0, 0);
					break;
				case 2000005:
					UI_ContentsGuide.instance.ShowDirectGuide(5, 8, 0, 0);
					break;
				case 2000006:
					UI_ContentsGuide.instance.ShowDirectGuide(5, 10, 0, 0);
					break;
				case 2000007:
					UI_ContentsGuide.instance.ShowDirectGuide(5, 9, 0, 0);
					break;
				}
			}
			break;
		case UI_Stage_Event_Item.EventStageType.INFINITE_DUNGEON:
			if(VersionConfig.IsPatchApplied("guardian_evolve"))
			{
				UI_ContentsGuide.instance.ShowDirectGuide(6, 2, 0, 0);
			}
			else
			{
				UI_ContentsGuide.instance.ShowDirectGuide(5, 2, 0, 0);
			}
			break;
		case UI_Stage_Event_Item.EventStageType.DAYOFWEEK_DUNGEON:
			if(VersionConfig.IsPatchApplied("guardian_evolve"))
			{
				UI_ContentsGuide.instance.ShowDirectGuide(6, 3, 0, 0);
			}
			else
			{
				UI_ContentsGuide.instance.ShowDirectGuide(5, 3, 0, 0);
			}
			break;
		default:
			if(VersionConfig.IsPatchApplied("guardian_evolve"))
			{
				UI_ContentsGuide.instance.ShowDirectGuide(6, 1, 0, 0);
			}
			else
			{
				UI_ContentsGuide.instance.ShowDirectGuide(5, 1, 0, 0);
			}
			break;
		}
	}
	
	/// <summary>
	/// Rebuilds all three slots around cur_floor. Day-of-week dungeons use the special "dayofweek"
	/// board without a spline, and each dungeon boss item is linked to lnked_event_infos at its
	/// item_index, so that array needs an entry for every boss index. Other modes pick a regular
	/// template by map count and floor index. The neighbour boards, backgrounds, scroll limits and
	/// titles are then refreshed.
	/// </summary>
	void RefreshMaps(bool reset_scroll)
	{
		DeselectItem();
		
		switch(cur_dungeon_type)
		{
		case UI_Stage_Event_Item.EventStageType.DAYOFWEEK_DUNGEON:
		{
			RefreshLnkedEventInfo();
		
			board_template_root.gameObject.SetActive(false);
			board_template_special_root.gameObject.SetActive(true);

			foreach(UI_Stage_Board board in dic_special_template.Values)
			{
				board.gameObject.SetActive(false);
			}
			
			cur_boards[1] = PickSpecialBoard("dayofweek");
			items = cur_boards[1].SetupNoSpline(cur_floor.owner, cur_floor);
			
			foreach( UI_Stage_Normal_ItemBase item in items )
			{
				UI_Stage_Normal_Item_Dungeon_Boss boss_item = item as UI_Stage_Normal_Item_Dungeon_Boss;
				if( boss_item!=null )
				{
					boss_item.SetLnkedEventItem(lnked_event_infos[item.item_index]);
				}
			}

		}
			break;
		default:
			cur_boards[1] = PickBoard(cur_floor.maps.Length, cur_floor.floor_index);
		    items = cur_boards[1].Setup(cur_floor.owner, cur_floor);

			board_template_root.gameObject.SetActive(true);
			board_template_special_root.gameObject.SetActive(false);
			break;
		}		
		
		
		cur_boards[1].gameObject.SetActive(true);
		cur_boards[1].SnapToInit();

		RefMap.RefMap_Floor temp_floor;
		
		temp_floor = GetPrevFloor();
		if( temp_floor != null )
		{
			cur_boards[0] = PickBoard(temp_floor.maps.Length, temp_floor.floor_index);
			cur_boards[0].Setup(temp_floor.owner, temp_floor);
			cur_boards[0].gameObject.SetActive(true);
			cur_boards[0].SnapToPrev();
		}
		else
		{
			cur_boards[0] = null;
		}
		
		temp_floor = GetNextFloor();
		if( temp_floor != null )
		{
			cur_boards[2] = PickBoard(temp_floor.maps.Length, temp_floor.floor_index);
		    cur_boards[2].Setup(temp_floor.owner, temp_floor);
			cur_boards[2].gameObject.SetActive(true);
			cur_boards[2].SnapToNext();
		}
		else
		{
			cur_boards[2] = null;
		}
		
		// The animation time is captured from slot 1 before the backgrounds are rebound. Here it
		// is only assigned, not played, unlike in the page-turn code.
		float back_timer = 0.0f;
		Animation ani_backimage = back_images[1].image.gameObject.GetComponent<Animation>();
		if(ani_backimage != null)
		{
			back_timer = ani_backimage.animation["ui_stage_normal_back 2"].time;
		}
		
		for(int iB=0; iB<3; iB++)
		{
			if(cur_boards[iB]!=null)
			{
				ChildAttachData.AttachToParent(cur_boards[iB].transform, back_images[iB].gameObject);
				back_images[iB].Setup( cur_boards[iB].GetFloor().maps[0] );
				back_images[iB].gameObject.SetActive(true);
				
				Animation ani = back_images[iB].image.gameObject.GetComponent<Animation>();
				if(ani != null)
				{
					ani.animation["ui_stage_normal_back 2"].time = back_timer;
				}
			}
			else
			{
				back_images[iB].gameObject.SetActive(false);
			}
		}
		
		ResetScroll(cur_boards[1], reset_scroll);

		if(is_event_mode && (cur_season != RefMap.GetInstance()._infinite_season))
		{
			// Events of type 52 show the fixed "DUNGEON_DAY_OF_WEEK" text instead of the event
			// name.
			if( event_info.event_type == 52 )
			{
				floor_name.SetText( MultiLangTable.GetString("DUNGEON_DAY_OF_WEEK") );
			}
			else
			{
				floor_name.SetText( RefGameText.GetName( event_info.event_ref_id ) );
			}
			map_title.gameObject.SetActive(false);
		}
		else
		{
			floor_name.SetText( RefGameText.GetName( cur_floor.maps[0].ref_id ) );
			
			if(is_event_mode && (cur_season == RefMap.GetInstance()._infinite_season))
			{
				map_title.gameObject.SetActive(false);
			}
			else
			{
				map_title.gameObject.SetActive(true);
				map_title.SetText( RefGameText.GetName( cur_floor.maps[0].season_id ) );
			}
		}
	}
	
	void HidePrevBoard_n_Image()
	{
	}

	/// <summary>
	/// Opens the saved season and floor, returning false with cur_season null when that floor does
	/// not exist. If the floor's last map is cleared, a next floor exists, and the first map of the
	/// current floor is not cleared, it moves to the next floor. Both successful paths reset the
	/// scroll and return true.
	/// </summary>
	bool SetLastPlayMap(int season_id, int floor)
	{
		Debug.Log(season_id+":"+floor);
		
		cur_floor = RefMap.GetInstance().GetFloor(season_id, floor);
		if( cur_floor == null )
		{
			cur_season = null;
			return false;
		}

		cur_season = cur_floor.owner;

		RefMap.RefMap_Record last_record = cur_floor.GetEndMap();
		
		if( GarriNexSandBox.instance.GetGameUserInfo().GetFieldBattleClearedInfo()
		   .IsCleared(last_record.ref_id) == true )
		{
			Debug.Log(last_record.ref_id+": cleared");
			if( CanMoveNext()==true &&
			    GarriNexSandBox.instance.GetGameUserInfo().GetFieldBattleClearedInfo()
			    .IsCleared(cur_floor.GetFirstMap().ref_id) == false )
			{
				Debug.LogError("can move next");
				cur_floor = GetNextFloor();
		        cur_season = cur_floor.owner;
				
				RefreshMaps(true);
				return true;
			}
		}
		RefreshMaps(true);
		return true;
	}
	
	/// <summary>
	/// Normal-mode entry; INVALID dungeon type makes the help button use its default guide. On the
	/// first visit (cur_season null) it tries the saved floor and otherwise falls back to the first
	/// season's first floor. When returning, it tries the saved floor and otherwise refreshes in
	/// place with reset_scroll false.
	/// </summary>
	private void Setup()
	{
		int last_season = PlayerPrefs.GetInt("last_played_season", 0);
		int last_floor = PlayerPrefs.GetInt("last_played_floor", 1);
		
		cur_dungeon_type = UI_Stage_Event_Item.EventStageType.INVALID;
		bool result = false;
		
		
		
		
		// 처음 들어온 경우.
		if( cur_season == null )
		{
			cur_season = RefMap.GetInstance().GetFirstSeason();
			// This floor is only a placeholder; SetLastPlayMap overwrites it, and the fallback
			// below uses GetFirstFloor.
			cur_floor = cur_season.GetFloor(1);
			
			if( last_season !=0 )
			{
				if( SetLastPlayMap(last_season, last_floor)==true )
				{
					result = true;					
				}
			}

			if( result==false )
			{
				cur_season = RefMap.GetInstance().GetFirstSeason();
				cur_floor = cur_season.GetFirstFloor();
				RefreshMaps(true);
			}
		}
		// floor, event_dungeon 등에 갔다가 돌아온 경우
		else
		{
			if( last_season !=0 )
			{
				result = SetLastPlayMap(last_season, last_floor);
			}

			if( result==false )
			{
				RefreshMaps(false);
			}
		}

		RefreshAchievementRewardInfo();

	}

	public RefMap.RefMap_Season GetCurSeason()
	{
		return cur_season;
	}

	/// <summary>
	/// Returns -1 when no season is set, for example in event mode after Show.
	/// </summary>
	public int GetCurSeasonID()
	{
		if( cur_season == null )
			return -1;
		return cur_season.season;
	}

	/// <summary>
	/// Requires cur_floor to be set; unlike GetCurSeasonID it has no null guard.
	/// </summary>
	public int GetCurFloor()
	{
		return cur_floor.floor;
	}
	public bool IsEventMode()
	{
		return is_event_mode;
	}
	
	public EventInfo GetEventInfo()
	{
		return event_info;
	}
	
	public UI_Stage_Normal_ItemBase FindStageItem(int ref_id)
	{
		if( cur_boards[1]==null )
			return null;
		return cur_boards[1].FindStageItem(ref_id);
	}

	/// <summary>
	/// Returns null when the index is past the end of the centre board's items.
	/// </summary>
	public UI_Stage_Normal_ItemBase FindStageItemByIndex(int index)
	{
		if(cur_boards[1]==null)
			return null;
		if(cur_boards[1].GetItems().Length > index)
		{
			return cur_boards[1].GetItems()[index];
		}
		return null;
	}

	public void ItemToInClipper(UI_Stage_Normal_ItemBase item)
	{
	}

	public UI_Stage_Normal_ItemBase GetSelectedItem()
	{
		return selected_item;
	}
	
	public void EnableDeselect(bool b)
	{
		deselect_enable = b;
	}
	

	/// <summary>
	/// The infinite season lists train friends and passes an extra 0.1f to the picture setup;
	/// otherwise normal-mode friends are shown, and nothing appears in event mode. The first
	/// friend's picture is shown; with several friends the text counts the others, so 4 friends
	/// give "3".
	/// </summary>
	public void SetupAdvancedFriendInfo()
	{
		advanced_friend_info.gameObject.SetActive(false);

		if( cur_season == RefMap.GetInstance()._infinite_season )
		{
			SNSFriend[] friends = Friends.instance.GetAdvancedFriends_Train().ToArray();
			
			if( friends.Length == 0 )
			{	
				Debug.Log("no friends data in train mode");
				return;
			}

			advanced_friend_info.gameObject.SetActive(true);
			advanced_friend_picture.Setup(friends[0].GetProfileImageUrl(), friends[0].GetProfileImageFilePath(), 0.1f);
			if(friends.Length == 1)
			{
				advanced_friend_text.SetText( MultiLangTable.GetString("STAGE_ADVANCED_FRIENDS_1") );
			}
			else
			{
				advanced_friend_text.SetText( MultiLangTable.GetString("STAGE_ADVANCED_FRIENDS_2", (friends.Length-1).ToString() ));
			}
		}
		else
		{
			if( is_event_mode==true )
				return;

			SNSFriend[] friends = Friends.instance.GetAdvancedFriends_Normal().ToArray();

			if( friends.Length == 0 )
				return;

			advanced_friend_info.gameObject.SetActive(true);
			advanced_friend_picture.Setup(friends[0].GetProfileImageUrl(), friends[0].GetProfileImageFilePath());
			if(friends.Length == 1)
			{
				advanced_friend_text.SetText( MultiLangTable.GetString("STAGE_ADVANCED_FRIENDS_1") );
			}
			else
			{
				advanced_friend_text.SetText( MultiLangTable.GetString("STAGE_ADVANCED_FRIENDS_2", (friends.Length-1).ToString() ));
			}
		}
	}

	/// <summary>
	/// Placeholder shown while constraint data reloads: empty counts and a progress text, with the
	/// charge button hidden.
	/// </summary>
	public void LoadConditionBoardData()
	{
		btn_charge_try_count.gameObject.SetActive(false);
		txt_condition_try_count.SetText(string.Empty);
		txt_condition_remain_time.SetText(string.Empty);
		txt_condition_count_refresh_time.SetText(MultiLangTable.GetString("LOGIN_PROGRESS_REF"));
	}

	/// <summary>
	/// Only maps of types 101, 111, 112 and 113, taken from the floor's first map, get the board;
	/// any other type hides it. A past reset time shows 0 of the configured maximum and reloads
	/// after a delay; a missing record reloads immediately. Neither path activates the board here,
	/// since the reload calls this method again. Otherwise the try count is drawn and a one-second
	/// countdown starts.
	/// </summary>
	public void RefrshConditionBoard()
	{
		_next_condition_update = 0;

		int map_type = cur_floor.GetFirstMap().map_type;

		if( map_type == 101 || 
		    map_type == 113 || 
			map_type == 112 || 
			map_type == 111 )
		{
			GameUser gu = GarriNexSandBox.instance.GetGameUserInfo();

			UserStageConstraints ust = gu.GetUserStageConstraints();

			UserStageConstraints.StageConstraints uscons = ust.Get(map_type);
			
			int max_try_count = RefConfig.GetInstance().GetInt("stage_entrance_max_count");

			if( uscons != null )
			{
				// 리셋 시간이 지났다면
				DateTime dtreset = System.DateTime.Parse(uscons.next_reset_time);
		    
				if( dtreset <= System.DateTime.UtcNow )
				{
					_next_condition_update = 0.0f;
					
					btn_charge_try_count.gameObject.SetActive(false);
					txt_condition_try_count.SetColor(Color.white);
					txt_condition_try_count.SetText(string.Format("{0}/{1}", 0, max_try_count));
	                StartCoroutine(_loadUserConstraintsData(false));
					return;
				}


				int count = uscons.count;
				int max_count = uscons.max_count;

				// The charge button appears only when no tries remain; the "^3" marker gives the
				// count its alternate colour in that case.
				btn_charge_try_count.gameObject.SetActive(count == 0);

				string color = "^0";
				if(count == 0)
				{
					color = "^3";
				}

				TelteLor.UI.TextLabel.TextBlock[] blocks = null;
				// When the user's max exceeds the configured maximum, the surplus is appended in
				// brackets: count 0, max_count 5 and max_try_count 3 give "^30^0/5^7(2)".
				if(max_try_count < max_count)
				{
					blocks = TextLabel.MakeTextBlocks(string.Format("{0}{1}^0/{2}^7({3})", color, count, max_count, max_count - max_try_count));
				}
				else
				{
					blocks = TextLabel.MakeTextBlocks(string.Format("{0}{1}^0/{2}", color, count, max_count));
				}
				txt_condition_try_count.SetTextBlocks(blocks);
			}
			else
			{
				_next_condition_update = 0.0f;
				StartCoroutine(_loadUserConstraintsData(true));
				return;
			}

			txt_remain_time_to_expand_expire.SetText(string.Empty);

			stage_condition_board.gameObject.SetActive(true);

			RefreshConditionBoardTime();
			_next_condition_update = Time.time + 1.0f;
		}
		else
		{
		    stage_condition_board.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Runs once per second while the board is visible. With the "sync_server_time" patch, "now" is
	/// UTC shifted by the stored server time difference. The cooldown text is always refreshed; the
	/// reset countdown and extension expiry run only while _next_condition_update is non-zero. A
	/// reached reset, or an expired extension with recharged_count above 0, triggers a reload and
	/// stops the countdown.
	/// </summary>
	private void RefreshConditionBoardTime()
	{
		/// 입장 가능 시간.
		int map_type = cur_floor.GetFirstMap().map_type;

		GameUser gu = GarriNexSandBox.instance.GetGameUserInfo();

		UserStageConstraints ust = gu.GetUserStageConstraints();

		UserStageConstraints.StageConstraints uscons = ust.Get(map_type);
		
		DateTime dtNow;
		if( VersionConfig.IsPatchApplied("sync_server_time") == true )
		{
			DateTime dt = System.DateTime.UtcNow;
			dtNow = dt.AddSeconds(gu.DiffServerTime.TotalSeconds);
		}
		else
		{
			dtNow = System.DateTime.UtcNow;
		}
		
		// 시간 체크
		if( uscons != null )
		{
			DateTime dtwaiting = System.DateTime.Parse(uscons.waiting_time);
			
			if( dtwaiting < dtNow )
			{
				txt_condition_remain_time.SetColor(Color.white);
				txt_condition_remain_time.SetText(MultiLangTable.GetString("UI_STAGE_ENTER_NO_COOLTIME"));
			}
			else
			{
				txt_condition_remain_time.SetColor(Color.red);
				TimeSpan ts = dtwaiting - dtNow;
				txt_condition_remain_time.SetText(MultiLangTable.GetString("UI_STAGE_ENTER_COOLTIME", EventInfo.MakeTimeSpanString(ts)));
			}
		}
		else
		{
			txt_condition_remain_time.SetColor(Color.white);
			txt_condition_remain_time.SetText(MultiLangTable.GetString("UI_STAGE_ENTER_NO_COOLTIME"));
		}

		if(_next_condition_update!=0)
		{
			/// 횟수 초기화까지 시간.
			DateTime dtreset = System.DateTime.Parse(uscons.next_reset_time);

			// 리셋 시간이 지났다면 다시 정보 확인.
			if( dtreset <= dtNow )
			{
				_next_condition_update = 0.0f;
				StartCoroutine(_loadUserConstraintsData(false));
				return;
			}
			
			TimeSpan diff = dtreset - dtNow;
			txt_condition_count_refresh_time.SetText(LimitTryTimeRefreshRemainTimeToString(diff));
			
			_next_condition_update = Time.time + 1.0f;

			/// 만료 시간
			DateTime dt_extend_expire = System.DateTime.Parse(uscons.max_count_extension_expire_time);
			if(dt_extend_expire > dtNow)
			{
				TimeSpan extend_remain = dt_extend_expire - dtNow;
				txt_remain_time_to_expand_expire.SetText(MultiLangTable.GetString("UI_STAGE_TRY_COUNT_EXPAND_EXPIRED_TIME", EventInfo.MakeTimeSpanString(extend_remain)));
			}
			else
			{
				if(uscons.recharged_count > 0)
				{
					_next_condition_update = 0.0f;
					StartCoroutine(_loadUserConstraintsData(false));
					txt_remain_time_to_expand_expire.SetText(string.Empty);
				}
			}
		}
	}

	/// <summary>
	/// Raises the input layer for the whole load, so ProcessSwipe ignores this panel's touches
	/// until LayerDown. A non-immediate reload first waits 2 seconds. On "ok" the board is rebuilt;
	/// otherwise an error popup is shown. The layer is lowered on both paths.
	/// </summary>
	private IEnumerator _loadUserConstraintsData(bool immediate)
	{
		InputModule.LayerUp();
		LoadConditionBoardData();

		if(!immediate)
		{
			yield return new WaitForSeconds(2.0f);
		}

		JsonDic result = new JsonDic();
		yield return GarriNexSandBox.instance.LoadUserStageConstraintsReq(result);
		
		if(result.GetString("result") == "ok")
		{
			RefrshConditionBoard();
		}
		else
		{
			InputModule.LayerDown();

			UI_Popup.Spawn_CommonSendReqError(result.GetString("result"));
			yield break;
		}
		InputModule.LayerDown();
	}

	void OnBtnChargeTryCount(TelteLor.UI.ButtonControl b)
	{
		UI_Popup_ChargeStageTryCount.instance.Show(cur_floor.GetFirstMap());
	}

	/// <summary>
	/// Fills the localized refresh-time template with the formatted remaining time.
	/// </summary>
	public static string LimitTryTimeRefreshRemainTimeToString(TimeSpan diff)
	{
		return string.Format(MultiLangTable.GetString("LIMITE_TRY_COUNT_DUNGEON_COUNT_REFRESH_REMAIN_TIME"), EventInfo.MakeTimeSpanString(diff));
	}

	#region achievement_trohpy

	/// <summary>
	/// Runs only with the "stage_trophy" patch outside event mode, and leaves the panel's
	/// visibility unchanged otherwise. The record is looked up by season and floor at a fixed tier
	/// of 1. The star count repeats once per grade of the reward guardian. Once rewarded, the
	/// button is disabled and the count is replaced by the rewarded mark.
	/// </summary>
	public void RefreshAchievementRewardInfo()
	{
		if( VersionConfig.IsPatchApplied("stage_trophy") == false)
		{
			return;
		}
		
		if(is_event_mode)
		{
			return;
		}
		
		RefStageTrophyAchievement.RefStageTrophyAchievement_Record stage_record = RefStageTrophyAchievement.GetInstance().Get(cur_season.season, cur_floor.floor);
	
		if(stage_record == null)
		{
			root_achievement_reward.gameObject.SetActive(false);
			return;
		}
		
		int tier = 1;
		
		root_achievement_reward.gameObject.SetActive(true);	
	
		RefGuardian.RefGuardian_Record guardian_data = RefGuardian.GetGuardian(stage_record.guardian_ref_id);
		ms_rewarded_star.SetRepeatCount((int)guardian_data.grade);
		ms_icon.SetTexture(guardian_data.icon);

		GameUser gu = GarriNexSandBox.instance.GetGameUserInfo();
		
		UserAchievement ua = gu.GetUserAchievement();
		
		if(ua.IsRewarded(stage_record.achievement_id, tier))
		{
			btn_move_to_achive.btn_enable = false;
			ms_rewarded.gameObject.SetActive(true);
			
			txt_reamain_trophy_count.gameObject.SetActive(false);
		}
		else
		{
			btn_move_to_achive.btn_enable = true;	
			
			ms_rewarded.gameObject.SetActive(false);			
			txt_reamain_trophy_count.gameObject.SetActive(true);
			
			txt_reamain_trophy_count.SetText(ua.GetAchievementCountingStr(stage_record.achievement_id, tier));
		}

	}

	/// <summary>
	/// Opens the achievement window focused on this floor's trophy achievement; a missing record
	/// hides the panel and logs the season and floor.
	/// </summary>
	public void OnBtnStageAchievement(ButtonControl b)
	{
		RefStageTrophyAchievement.RefStageTrophyAchievement_Record stage_record = RefStageTrophyAchievement.GetInstance().Get(cur_season.season, cur_floor.floor);
		
		if(stage_record == null)
		{
			root_achievement_reward.gameObject.SetActive(false);
			
			Debug.LogError(string.Format("Unavailable Stage Trophy Achievement Data {0}:{1}", cur_season.season, cur_floor.floor));
			return;
		}

		UI_Achievement.instance.Show();
		UI_Achievement.instance.SetFocusAchievemtnt(stage_record.achievement_id);
	}

	#endregion
}
}
