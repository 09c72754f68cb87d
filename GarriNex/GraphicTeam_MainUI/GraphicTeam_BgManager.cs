/*
 * Drives the main-menu background camera and animations as a state machine: Update calls one
 * Process_ method per Step. In Swipe, horizontal drags move scroll_pos along swipe_paths, where
 * the whole part picks a section and the fraction blends its camera toward the next; on release it
 * snaps to a whole index. A downward drag from the Square section switches to Pub, and
 * pub_scroll_pos blends between the swipe_paths[2] camera and the pub camera. Taps on colliders
 * open UI panels or zoom to craft, enchant or training. Public MoveTo, End and Start_Transition
 * methods change step from outside, and OnScreenFaderEnd finishes transitions.
 */
using UnityEngine;
using System.Collections;
using TelteLor;
using TelteLor.Scene;
using GarriNex.SandBox;
using GarriNex.MainUI;

namespace GarriNex.GraphicTeam_MainUI
{
	public class GraphicTeam_BgManager : MonoBehaviour
	{
		/// <summary>
		/// Set in Awake, so the last instance to wake is the one others reach.
		/// </summary>
		public static GraphicTeam_BgManager instance;
		
		public MainUI_Camera main_camera;
		public SectionInfo[] swipe_paths;
		public SectionInfo section_pub;
		public SectionInfo section_login;
		public SectionInfo section_create_char;
		public SectionInfo section_craft;
		public SectionInfo section_enchant;
		public SectionInfo section_map;
		
		public TrainingInfo training_info;
		
		public AniModule ds_ani;
		
		public Collider col_chest;
		public Collider col_shop;
		public Collider col_craft;
		public Collider col_enchant;
				
		/// <summary>
		/// Defaults to Login, the first enum value, so Update runs Process_Login until a MoveTo
		/// method changes it.
		/// </summary>
		private Step step;
		/// <summary>
		/// For example, 2.25 means a quarter of the way from section 2 to section 3.
		/// </summary>
		private float scroll_pos;
		private float scroll_max;
		private float camera_inter_ratio;
		/// <summary>
		/// Together with single_scroll_end, this limits one drag to at most one section either side
		/// of its start. From 2.0 the range is Floor(1.0)=1 to Floor(3.0)=3, and from 2.5 it is
		/// also 1 to 3.
		/// </summary>
		private float single_scroll_begin;
		private float single_scroll_end;
		private float scroll_start_pos;
		private TouchData first_touch;
		private TouchData last_touch;
		/// <summary>
		/// -1 means no direction is chosen yet, 0 a horizontal section swipe, and 1 a vertical drag
		/// toward the pub.
		/// </summary>
		private int scroll_dir;
		public float scroll_speed = 2.0f;
		/// <summary>
		/// 0 puts the camera at the Square camera and 1 at the pub camera.
		/// </summary>
		private float pub_scroll_pos;
    	/// <summary>
    	/// Captured at touch-down as the current camera segment; CalcInterpolationRatio measures
    	/// progress against these two poses.
    	/// </summary>
    	private Vector3 inter_from = Vector3.zero;
    	private Vector3 inter_to = Vector3.zero;
		/// <summary>
		/// Becomes true once this drag's setup animation has been played or skipped, so
		/// PlaySetupAnimation queues it at most once.
		/// </summary>
		private bool spawn_setup_ani;
		/// <summary>
		/// The collider under the touch-down. A release counts as a click only over this same
		/// collider.
		/// </summary>
		private Collider col_down;
		/// <summary>
		/// Starts at Square, so resting on Square at startup triggers no HUD or quest update.
		/// </summary>
		private SectionPos last_section_pos_hudui = SectionPos.Square;
		private SectionPos scroll_start_section;
		private float next_update_hudui;
		/// <summary>
		/// Zero means no pending panel opening; the same applies to enchant_zoom_end_time.
		/// </summary>
		private float craft_zoom_end_time;
		private float enchant_zoom_end_time;
		
		private GameObject[] cullout_in_house;
		/// <summary>
		/// Tracks whether the tagged objects are currently hidden, so SetActive runs only when the
		/// state changes.
		/// </summary>
		private bool cullout_in_house_status;
		private GameObject[] cullout_in_square;
		private bool cullout_in_square_status;
		
		private TrainingStep training_step;
		private float training_step_end_time;
		private bool swipe_enable = true;
		private int training_cur_index;
		private float last_char_change_pos_time;
		private Step transition_target = Step.Login;
		/// <summary>
		/// A byte index that cycles through section_craft.extra_ani.
		/// </summary>
		private byte craft_extra_ani_idx;
		
		
		
		
		// game start callback
		void Awake()
		{
			instance = this;
			if (EnterToMain.instance == null) { // if it is not debugging from auth
				scroll_pos = 0.0f;
			}
			scroll_max = swipe_paths.Length-1;
			
			// animations must be added to layer 1
			foreach (var each in swipe_paths)
			{
				if (each.setup_ani != null) {
					// In legacy Animation, higher layers take weight first. Queued setup clips on
					// layer 1 therefore override the idle clips crossfaded on the default layer 0.
					ds_ani.animation[each.setup_ani.name].layer = 1;
				}
			}
			
			// find all game objects to be culled out
			cullout_in_house = GameObject.FindGameObjectsWithTag("cullout_in_house");
			cullout_in_square = GameObject.FindGameObjectsWithTag("cullout_in_square");
		}
		
		void Start ()
		{
		}
		
		void Update ()
		{
			switch(step)
			{
				case Step.Login: Process_Login(); break;
				case Step.Swipe: Process_Swipe(); break;
				case Step.Pub: Process_Pub(); break;
				case Step.LocalMap: Process_LocalMap(); break;
				case Step.Training: Process_Training(); break;
				case Step.CreateChar: Process_CreateChar(); break;
				case Step.Craft: Process_Craft(); break;
				case Step.Enchant: Process_Enchant(); break;
				case Step.Transition: Process_Transition(); break;
				case Step.Quest: Process_Quest(); break;
			}
		}
		
		public Step GetStep()
		{
			return step;
		}
		
		void Process_Swipe()
		{
			// touch to scroll
			if (InputModule.layer == 0)
			{
				TouchData touch = InputModule.SingleTouchDown();
				if (touch != null) {
					// The drag bounds are taken from the start position and stay fixed until the
					// finger lifts.
					scroll_start_pos = scroll_pos;
					single_scroll_begin = Mathf.Clamp(Mathf.Floor(scroll_pos-1.0f), 0, scroll_max);
					single_scroll_end = Mathf.Clamp(Mathf.Floor(scroll_pos+1.0f), 0, scroll_max);
					first_touch = last_touch = touch;
					scroll_dir = -1;
					// The camera is applied first so GetInterpolationPoses reads the segment for
					// the current scroll_pos.
					Swipe_ApplyToCamera();
					
					main_camera.GetInterpolationPoses(out inter_from, out inter_to);

					if (scroll_pos < 5.0f) {
						spawn_setup_ani = false;	// avoid setup animation of dock from square(due to processing order problem)
					}
					
					// The section at drag start decides whether a pub drag is possible, and which
					// taps Process_Click handles.
					scroll_start_section = GetSwipeSectionPos(scroll_start_pos);
					if (IsClickableSection(scroll_start_section))
					{
						col_down = InputModule.HitCollider(touch.pos);
					}
					
					main_camera.SetInterSpeed(5f, 5f);
				}
				
				touch = InputModule.SingleTouchMove();
				if (touch != null)
				{
					if (swipe_enable)
					{
						if (GetSwipeSectionPos(scroll_start_pos) == SectionPos.Square)
						{
							Vector2 dist = touch.pos - first_touch.pos;
							// On every move while the direction is still 0, the offset from the
							// first touch is checked. A mostly vertical move with negative y locks
							// the drag into pub mode, pins scroll_pos to 2 (the index MoveToSquare
							// uses) and starts the pub blend at 0.
							if (scroll_dir == -1) {
								scroll_dir = 0;
							}
							if (scroll_dir == 0 && Mathf.Abs(dist.y) > Mathf.Abs(dist.x) && dist.y < 0)
							{
								scroll_dir = 1;
								scroll_pos = 2.0f;
								pub_scroll_pos = 0;
							}
						}
						else
						{
							scroll_dir = 0;
						}
						
						if (scroll_dir == 0)
						{
							// Dragging a quarter of the screen width to the right at speed 2 gives
							// delta 0.5, so scroll_pos falls by 0.5 toward lower sections.
							float delta = (touch.pos.x - last_touch.pos.x) / Screen.width * scroll_speed ;
							scroll_pos += -delta;
							scroll_pos = Mathf.Clamp(scroll_pos, single_scroll_begin, single_scroll_end);
						}
						else
						{
							float delta = (touch.pos.y - last_touch.pos.y) / Screen.height * scroll_speed;
							pub_scroll_pos += -delta;
							pub_scroll_pos = Mathf.Clamp(pub_scroll_pos, 0.0f, 1.0f);
						}
						last_touch = touch;
					}
				}
				
				touch = InputModule.SingleTouchUp();
				if (touch != null)
				{
					// Makes UpdateCharPos wait 0.1 s after each release.
					last_char_change_pos_time = Time.time;
					if (IsClickableSection(scroll_start_section))
					{
						Collider col_up = InputModule.HitCollider(touch.pos);
						if (col_down != null && col_up == col_down)
						{
							float dist = (touch.pos - first_touch.pos).magnitude;
							// On a 1080-pixel-high screen, moves under 108 pixels count as a tap.
							// The early return skips this frame's snapping, camera and culling
							// work.
							if (dist < Screen.height/10.0f)	// click
							{
								Process_Click();
								return;
							}
						}
					}
					
					if (swipe_enable)
					{
						if (scroll_dir == 0)
						{
							// Any net movement commits to the neighbouring section: starting at 2,
							// a release at 2.3 snaps to 3 and one at 1.9 snaps to 1. With no
							// movement, spawn_setup_ani is set so no setup clip plays.
							float delta = scroll_pos-scroll_start_pos;
							if (delta < 0)
							{
								scroll_pos = Mathf.Floor(scroll_pos);
							}
							else if (delta > 0)
							{
								scroll_pos = Mathf.Ceil(scroll_pos);
							}
							else if (delta == 0)
							{
								spawn_setup_ani = true;
							}
							scroll_pos = Mathf.Clamp(scroll_pos, single_scroll_begin, single_scroll_end);
							scroll_dir = -1;
						}
						else if (scroll_dir == 1)
						{
							first_touch = touch;
							MoveToPub();
							return;
						}
					}
				}
			}
			PlaySetupAnimation();
			PlayIdleAnimation();
			UpdateCharPos();
			UpdateHudUI();
			
			if (scroll_dir != 1)
			{
				Swipe_ApplyToCamera();
			}
			else
			{
				Pub_ApplyToCamera();
			}
			
			// cull out game objects
			if (scroll_pos == 1.0f && main_camera.GetInterpolationRatio() < 0.2f)
			{
				if (!cullout_in_house_status) {
					foreach (var each in cullout_in_house) {
						each.SetActive(false);
					}
					cullout_in_house_status = true;
				}
			}
			else if (cullout_in_house_status)
			{
				foreach (var each in cullout_in_house) {
					each.SetActive(true);
				}
				cullout_in_house_status = false;
			}
			
			// Square-tagged objects are hidden for scroll_pos in [1.5, 3).
			if (scroll_pos >= 1.5f && scroll_pos < 3)
			{
				if (!cullout_in_square_status) {
					foreach (var each in cullout_in_square) {
						each.SetActive(false);
					}
					cullout_in_square_status = true;
				}
			}
			else if (cullout_in_square_status)
			{
				foreach (var each in cullout_in_square) {
					each.SetActive(true);
				}
				cullout_in_square_status = false;
			}
		}
		
		/// <summary>
		/// Accepted only from Swipe or Pub. It jumps to the enum's numeric value, and the next
		/// Update moves the camera there via Swipe_ApplyToCamera.
		/// </summary>
		public void ForceSwipe(SectionPos target_pos)
		{
			if (step != Step.Swipe && step != Step.Pub) {
				return;
			}
			step = Step.Swipe;
			scroll_pos = (float)target_pos;
			scroll_dir = -1;
		}
		
		/// <summary>
		/// Floors, then caps at the last index: with 5 paths, 4.7 gives 4 and 3.2 gives 3.
		/// </summary>
		SectionPos GetSwipeSectionPos(float pos)
		{
			int int_pos = (int)Mathf.Floor(pos);
			if (int_pos > swipe_paths.Length-1) {
				int_pos = swipe_paths.Length-1;
			}
			return (SectionPos)int_pos;
		}
		
		public float GetSwipeScrollPos()
		{
			return scroll_pos;
		}
		
		/// <summary>
		/// Runs at most ten times a second and acts only when the section changes. It hides the
		/// money display on WorldMap, shows it elsewhere, and passes a fixed id for each section to
		/// UserQuest.Check_n_Complete.
		/// </summary>
		void UpdateHudUI()
		{
			if (Time.time < next_update_hudui)
			{
				return;
			}
			if (UI_MoneyInfo.instance == null)
			{
				return;
			}
			next_update_hudui = Time.time + 0.1f;

			SectionPos sect = GetSwipeSectionPos (scroll_pos);
			if (sect != last_section_pos_hudui) {
				last_section_pos_hudui = sect;
				switch (sect) {
					case SectionPos.WorldMap :  UI_MoneyInfo.instance.Hide(); break;
					default : UI_MoneyInfo.instance.Show(); break;
				}

                switch (sect)
                {
                    case SectionPos.WorldMap: UserQuest.Check_n_Complete( 200 ); break;
                    case SectionPos.Dock: UserQuest.Check_n_Complete( 210 ); break;
                    case SectionPos.House: UserQuest.Check_n_Complete( 211 ); break;
                    case SectionPos.Shop: UserQuest.Check_n_Complete( 212 ); break;
                    case SectionPos.Blacksmith: UserQuest.Check_n_Complete( 213 ); break;
                    case SectionPos.Square: UserQuest.Check_n_Complete( 214 ); break;
                }
            }
		}
		
		/// <summary>
		/// A pub_scroll_pos of 1 puts the camera fully at the pub.
		/// </summary>
		void MoveToPub()
		{
			step = Step.Pub;
			pub_scroll_pos = 1;
			scroll_dir = -1;
			main_camera.SetInterpolation(swipe_paths[2].target_camera, section_pub.target_camera, pub_scroll_pos);

            UserQuest.Check_n_Complete(215);
        }
		
		void Process_Pub()
		{
			// touch to scroll
			if (InputModule.layer == 0)
			{
				TouchData touch = InputModule.SingleTouchDown();
				if (touch != null) {
					first_touch = last_touch = touch;
				}
				
				touch = InputModule.SingleTouchMove();
				if (touch != null)
				{
					// Dragging up lowers pub_scroll_pos toward the Square camera, and dragging
					// down raises it, clamped to 1.
					float delta = (touch.pos.y - last_touch.pos.y) / Screen.height * scroll_speed;
					pub_scroll_pos += -delta;
					pub_scroll_pos = Mathf.Clamp(pub_scroll_pos, 0.0f, 1.0f);
					last_touch = touch;
				}
				
				touch = InputModule.SingleTouchUp();
				if (touch != null)
				{
					// A release with net upward movement from the first touch returns to Square.
					// Otherwise the camera stays in Pub at its clamped blend.
					float delta = (touch.pos.y - first_touch.pos.y) / Screen.height * scroll_speed;
					if (delta > 0)
					{
						first_touch = touch;
						MoveToSquare(false);
						return;
					}
				}
			}
			main_camera.SetInterpolation(swipe_paths[2].target_camera, section_pub.target_camera, pub_scroll_pos);
		}
		
		/// <summary>
		/// Floors and caps scroll_pos the same way as GetSwipeSectionPos, then crossfades to that
		/// section's idle clip every frame.
		/// </summary>
		void PlayIdleAnimation()
		{
			int int_pos = (int)Mathf.Floor(scroll_pos);
			if (int_pos > swipe_paths.Length-1) {
				int_pos = swipe_paths.Length-1;
			}
			if (swipe_paths[int_pos].idle_ani != null)
			{
				ds_ani.ani.CrossFade(swipe_paths[int_pos].idle_ani.name);
			}
		}
		
		/// <summary>
		/// The camera's distance from inter_from divided by the segment length. For example, 3
		/// units along a 10-unit segment gives 0.3.
		/// </summary>
		private float CalcInterpolationRatio()
		{
			float pos_magnitude = (main_camera.tr.position - inter_from).magnitude;
			float end_magnitude = (inter_to - inter_from).magnitude;
			float ratio = pos_magnitude/end_magnitude;
			return Mathf.Clamp(ratio , 0.0f, 1.0f);
		}
		
		/// <summary>
		/// Backward moves mark the setup as done, so only forward swipes play it. The target is the
		/// section after the drag's start, with the start capped at Length-2 so +1 stays in range.
		/// The clip is queued once the ratio passes its setup_ani_start.
		/// </summary>
		void PlaySetupAnimation()
		{
			if (scroll_pos < scroll_start_pos)
			{
				spawn_setup_ani = true;		// reverse move
				return;
			}
			int scroll_start_int = (int)Mathf.Floor(scroll_start_pos);
			if (scroll_start_int > swipe_paths.Length-2) {
				scroll_start_int = swipe_paths.Length-2;
			}
			SectionInfo target = swipe_paths[scroll_start_int+1];
			
			if (target.setup_ani != null)
			{
				if (CalcInterpolationRatio() > target.setup_ani_start && !spawn_setup_ani)
				{
					spawn_setup_ani = true;
					ds_ani.CrossFadeQueued(target.setup_ani.name);
				}
			}
			else
			{
				spawn_setup_ani = true;	// no setup animation
			}
		}
		
		/// <summary>
		/// Without move_immediately, a blend at pub_scroll_pos 0 places the camera on the Square
		/// pose. This also reports Square's quest id, as UpdateHudUI does.
		/// </summary>
		public void MoveToSquare(bool move_immediately=false)
		{
			step = Step.Swipe;
			scroll_pos = 2.0f;
			pub_scroll_pos = 0.0f;
			scroll_dir = -1;
			if (move_immediately) {
				main_camera.SetFollow(swipe_paths[2].target_camera, true);
			} else {
				main_camera.SetInterpolation(swipe_paths[2].target_camera, section_pub.target_camera, pub_scroll_pos);
			}

            UserQuest.Check_n_Complete(214);
        }
		
		/// <summary>
		/// Stops every animation on ds_ani and hides the money display.
		/// </summary>
		public void MoveToLocalMap(bool move_immediately=false)
		{
			step = Step.LocalMap;
			main_camera.SetFollow(section_map.target_camera, true);
			ds_ani.animation.Stop();
			UI_MoneyInfo.instance.Hide();
		}
		
		void Process_LocalMap()
		{
		}
		
		public void End_LocalMap()
		{
		}
		
		/// <summary>
		/// After a half-second zoom, Process_Training shows UI_Training once and moves to Idle.
		/// </summary>
		public void MoveToTraining()
		{
			step = Step.Training;
			training_step = TrainingStep.ZoomIn;
			training_step_end_time = Time.time + 0.5f;
			main_camera.SetFollow(training_info.target_camera, false);
		}
		
		void Process_Training()
		{
			switch (training_step)
			{
			case TrainingStep.ZoomIn:
				if (Time.time >= training_step_end_time) {
					training_step = TrainingStep.Idle;
					UI_Training.instance.Show();
				}
				break;
			}
		}
		
		/// <summary>
		/// The camera goes back to the swipe path on the next Update through Swipe_ApplyToCamera.
		/// </summary>
		public void End_Training()
		{
			step = Step.Swipe;
		}
		
		/// <summary>
		/// 2.25 blends segment 2→3 at 0.25. Resting on the last index uses segment
		/// Length-2→Length-1 at ratio 1, so int_pos+1 never runs past the array.
		/// </summary>
		private void Swipe_ApplyToCamera()
		{
			
			int int_pos = (int)Mathf.Floor(scroll_pos);
			float ratio = scroll_pos % 1;
        	if (int_pos == swipe_paths.Length-1) {
				int_pos = swipe_paths.Length-2;
				ratio = 1;
        	}
			Transform cur = swipe_paths[int_pos].target_camera;
			Transform next = swipe_paths[int_pos+1].target_camera;
			main_camera.SetInterpolation(cur, next, ratio);
		}
		
		/// <summary>
		/// Acts only at whole positions. It moves the character to the section's char_pos, at least
		/// 0.1 s after a release or the previous move.
		/// </summary>
		private void UpdateCharPos()
		{
			if (MainControl.instance == null)
			{
				return;
			}
			if (MainControl.instance.GetCharModel() == null) {
				return;
			}
			if (scroll_pos % 1.0f == 0)
			{
				SectionPos sect = GetSwipeSectionPos(scroll_pos);
				SectionInfo sect_info = swipe_paths[(int)sect];
				if (sect_info.char_pos != null && sect_info.char_pos != MainControl.instance.GetCharModel().GetCurPos())
				{
					if (Time.time-last_char_change_pos_time > 0.1f) // avoid test play mode problem
					{
						MainControl.instance.GetCharModel().Start_Appear(sect_info.char_pos);
						last_char_change_pos_time = Time.time;
					}
				}
			}
		}
		
		private void Pub_ApplyToCamera()
		{
			main_camera.SetInterpolation(swipe_paths[2].target_camera, section_pub.target_camera, pub_scroll_pos);
		}
		
		private bool IsClickableSection(SectionPos pos)
		{
			return true;
		}
		
		/// <summary>
		/// Uses the section at drag start and the collider at touch-down. The character, chest,
		/// shop, craft and enchant colliders are tried in that order, and the first match wins.
		/// </summary>
		private void Process_Click()
		{
			switch (scroll_start_section)
			{
			case SectionPos.WorldMap :
				break;
			case SectionPos.Dock :
				if (training_info.col == col_down) {
					UserQuest.Check_n_Complete(310);
					MoveToTraining(); 
				}
				break;
			}
			if (MainControl.instance.GetCharModel() != null)
			{
				if (col_down == MainControl.instance.GetCharModel().col)
				{
					UserQuest.Check_n_Complete(300);
					UI_Inventory.instance.Show();
					UI_Equip.instance.Show();
					SnapToStartPos();
				}
				else if (col_down == col_chest)
				{
					UserQuest.Check_n_Complete(313);
					UI_Inventory.instance.Show();
					SnapToStartPos();
				}
				else if (col_down == col_shop)
				{
					UserQuest.Check_n_Complete(320);
					UI_CashShop.instance.Show();
					SnapToStartPos();
				}
				else if (col_down == col_craft)
				{
					UserQuest.Check_n_Complete(312);
					SnapToStartPos();
					MoveToCraft();
				}
				else if (col_down == col_enchant)
				{
					UserQuest.Check_n_Complete(330);
					SnapToStartPos();
					MoveToEnchant();
				}
				
			}
		}
		
		/// <summary>
		/// Undoes a small horizontal drift left by a tap. With scroll_dir -1 or 1, scroll_pos is
		/// unchanged.
		/// </summary>
		public void SnapToStartPos()
		{
			if (scroll_dir == 0) {
				scroll_pos = scroll_start_pos;
			}
		}
		
		public void MoveToLogin()
		{
			step = Step.Login;
			main_camera.SetFollow(section_login.target_camera, true);
		}
		
		/// <summary>
		/// Keeps square-tagged objects hidden for the whole Login step. Process_Swipe re-enables
		/// them when out of range.
		/// </summary>
		void Process_Login()
		{
			if (!cullout_in_square_status) {
					foreach (var each in cullout_in_square) {
						each.SetActive(false);
					}
					cullout_in_square_status = true;
				}
		}
		
		public void MoveToCreateChar()
		{
			step = Step.CreateChar;
			main_camera.SetFollow(section_create_char.target_camera, false);
		}
		
		void Process_CreateChar()
		{
		}
		
		public void MoveToCraft()
		{
			step = Step.Craft;
			main_camera.SetFollow(section_craft.target_camera, false);
			craft_zoom_end_time = Time.time + 0.5f;
		}
		
		public void EndCraft()
		{
            UI_Craft_RecipeBoard.instance.Hide();
            UI_Craft_Tables.instance.Hide();

            // Stores the current touch-down, which may be null, as the starting touch.
            first_touch = InputModule.SingleTouchDown();
            step = Step.Swipe;
		}
		
		/// <summary>
		/// A coroutine: it waits the duration CrossFadeQueued returns, then starts an extra clip.
		/// With no setup clip it does nothing.
		/// </summary>
		public IEnumerator StartCraftAni()
		{
			if (section_craft.setup_ani != null) {
				float end_time = ds_ani.CrossFadeQueued(section_craft.setup_ani.name);
				yield return new WaitForSeconds(end_time);
				
				StartCraftExtraAni();
			}
		}
		
		/// <summary>
		/// Plays the current clip, then advances with wrap-around: with 3 clips the order is 0, 1,
		/// 2, 0.
		/// </summary>
		public void StartCraftExtraAni()
		{
			if (section_craft.extra_ani.Length > 0 && section_craft.extra_ani[craft_extra_ani_idx] != null) {
				ds_ani.animation.CrossFade (section_craft.extra_ani[craft_extra_ani_idx].name);
			}
			++craft_extra_ani_idx;
			craft_extra_ani_idx %= (byte)section_craft.extra_ani.Length;
		}
		
		public void StartTrainingCharacter(byte char_class, bool start) {
			// char_class counts from 1. A class of 0 wraps the byte to 255, which fails the length
			// check and returns.
			byte need_idx = (byte)(char_class-1);
			if (training_info.class_infos.Length <= need_idx) {
				return;
			}
			
			if (start) {
	            if (training_info.class_infos[need_idx].start != null)
				{
					ds_ani.animation.CrossFade(training_info.class_infos[need_idx].start.name);
				}
			} else {
	            if (training_info.class_infos[need_idx].reset != null)
				{
					ds_ani.animation.CrossFade(training_info.class_infos[need_idx].reset.name);
				}
			}
		}
		
		/// <summary>
		/// Same as StartTrainingCharacter, but plays the idle clip instead of the start clip.
		/// </summary>
		public void StartTrainingCharacterIdle(byte char_class, bool start) {
			byte need_idx = (byte)(char_class-1);
			if (training_info.class_infos.Length <= need_idx) {
				return;
			}
			
			if (start) {
	            if (training_info.class_infos[need_idx].idle != null)
				{
					ds_ani.animation.CrossFade(training_info.class_infos[need_idx].idle.name);
				}
			} else {
	            if (training_info.class_infos[need_idx].reset != null)
				{
					ds_ani.animation.CrossFade(training_info.class_infos[need_idx].reset.name);
				}
			}
		}
		
		void Process_Craft()
		{
			// Opens the craft panels once, 0.5 s after MoveToCraft, then clears the timer.
			if (craft_zoom_end_time != 0 && Time.time >= craft_zoom_end_time)
			{
				craft_zoom_end_time = 0;
				UI_Craft_RecipeBoard.instance.Show();
				UI_Craft_Tables.instance.Show();
			}
		}
		
		public void MoveToEnchant()
		{
			step = Step.Enchant;
			main_camera.SetFollow(section_enchant.target_camera, false);
			enchant_zoom_end_time = Time.time + 0.5f;
		}
		
		public void EndEnchant()
		{
			UI_Enchant.instance.Hide();
			UI_Inventory.instance.Hide();

			first_touch = InputModule.SingleTouchDown();
			step = Step.Swipe;
		}
		
		void Process_Enchant()
		{
			// Shows the forge box once after the zoom. Any later touch release at input layer 0
			// ends enchanting.
			if (enchant_zoom_end_time != 0 && Time.time >= enchant_zoom_end_time)
			{
                UI_ForgeItemBox.instance.Show();
                UI_ForgeItemBox.instance.SetItemForgeBoxType((int)GAME_DEFINE.SMITH_TYPE.EQUIP);

				enchant_zoom_end_time = 0;
			}
			if (InputModule.layer == 0)
			{
				// normal process
				TouchData touch = InputModule.SingleTouchUp();
				if (touch != null) {
					EndEnchant();
				}
			}
		}
		
		/// <summary>
		/// Acts only in Transition and only when called with is_fade_out false, finishing the move
		/// chosen in Start_Transition.
		/// </summary>
		public void OnScreenFaderEnd(bool is_fade_out)
		{
			if (step != Step.Transition) {
				return;
			}
			if (!is_fade_out) {
				if (transition_target == Step.Swipe)
				{
					MoveToSquare(true);
					
					ShowMainHud();
				}
				else if (transition_target == Step.LocalMap)
				{
					UserQuest.Check_n_Complete(200);

					MoveToLocalMap(true);
				}
				UI_ScreenFader.instance.Hide();
			}
		}
		
		void Process_Transition()
		{
		}
		
		/// <summary>
		/// For LocalMap the HUD is hidden here. For Swipe it is shown again in OnScreenFaderEnd.
		/// </summary>
		public void Start_Transition(Step target_step)
		{
			UI_ScreenFader.instance.Show();
			step = Step.Transition;
			transition_target = target_step;
			if (transition_target == Step.LocalMap) {
				HideMainHud();
			}
		}
		
		/// <summary>
		/// When false, drag moves and release snapping are ignored, but taps are still handled.
		/// </summary>
		public void EnableSwipe(bool b)
		{
			swipe_enable = b;
		}
		
		/// <summary>
		/// Process_Quest does nothing, so swipe input stays frozen until End_Quest.
		/// </summary>
		public void Start_Quest()
		{
			step = Step.Quest;
		}
		
		public void End_Quest()
		{
			step = Step.Swipe;
		}
		
		void Process_Quest() {
		}

        public void ShowMainHud()
        {
            UI_Condition.instance.Show();
            UI_MoneyInfo.instance.Show();
            UI_MoveToWorld.instance.Show();
            UI_MenuShortCut.instance.Show();
        }

        public void HideMainHud()
        {
            UI_Condition.instance.Hide();
            UI_MoneyInfo.instance.Hide();
            UI_MoveToWorld.instance.Hide();
            UI_MenuShortCut.instance.Hide();
        }

		private enum TrainingStep
		{
			ZoomIn,
			Idle
		}

        public enum Step
        {
            Login,
            Swipe,
            Pub,
            LocalMap,
            Training,
            CreateChar,
            Craft,
            Enchant,

            Transition,
            Quest		// hide all main hud here
        }

        private enum LocalMapStep
        {
            ZoomIn,
            ZoomOut,
            Idle
        }
		
		/// <summary>
		/// setup_ani_start is compared with CalcInterpolationRatio, so it lies between 0 and 1.
		/// </summary>
		[System.Serializable]
		public class SectionInfo
		{
			public SectionPos pos;
			public Transform target_camera;
			public AnimationClip idle_ani;
			public AnimationClip setup_ani;
            public AnimationClip[] extra_ani;
			public float setup_ani_start;
			public Transform char_pos;
		}
		
        /// <summary>
        /// class_infos is indexed by char_class minus 1.
        /// </summary>
        [System.Serializable]
        public class TrainingInfo
        {
            [System.Serializable]
            public class ClassTypeInfo
            {
                public AnimationClip start;
                public AnimationClip idle;
                public AnimationClip reset;
            }
            public Collider col;
            public Transform target_camera;
            public ClassTypeInfo[] class_infos;
        }

	}
}
