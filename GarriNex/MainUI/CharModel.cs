/*
 * Runs a main-menu character model as a small state machine. Update calls the base update and then
 * the handler for the current step. Each Start_ method sets the step and a deadline taken from
 * Time.time, and each Process_ method waits for that deadline before moving on. Standing and a
 * queued idle clip alternate until a caller starts an appear, weapon-change, equip-change or quest
 * sequence.
 */
using UnityEngine;
using System.Collections;

namespace GarriNex.MainUI
{
	using TelteLor.Scene;
	using TelteLor.Audio;

	using GarriNex.SandBox;
	using GarriNex.MainUI;

	public class CharModel : PCModel
	{
		public AudioClip a_weapon_change;
		public AudioClip[] a_equip_changes;

		public AnimationClip[] equip_change_anis;

		enum Step {
			Stand,
			Idle,
			Appear,
			WeaponChange,
			QuestOpen,
			QuestIdle,
			EquipChange
		}
		Step step;
		/// <summary>
		/// step_end_time is when the current step ends. ani_end_time is when a change animation
		/// ends, which can come before its sound finishes.
		/// </summary>
		float step_end_time;
		float ani_end_time;
		Transform cur_pos;

		public override void Update() {
			base.Update();

			switch(step) {
			case Step.Stand: Process_Stand(); break;
			case Step.Idle: Process_Idle(); break;
			case Step.Appear: Process_Appear(); break;
			case Step.WeaponChange: Process_WeaponChange(); break;
			case Step.QuestOpen: Process_QuestOpen(); break;
			case Step.QuestIdle: Process_QuestIdle(); break;
			case Step.EquipChange: Process_EquipChange(); break;
			}
		}

		#region stand
		/// <summary>
		/// Holds stand01 for a random 2 to 3 seconds, then Process_Stand hands over to Start_Idle.
		/// </summary>
		public void Start_Stand() {
			step = Step.Stand;
			step_end_time = Time.time + Random.Range(2.0f, 3.0f);
		}

		void Process_Stand() {
			if(Time.time >= step_end_time) {
				Start_Idle();
			} else {
				ani.CrossFade("stand01");
			}
		}
		#endregion

		#region idle
		void Start_Idle() {
			// Without a stand02 clip the model starts another stand period and never enters Idle.
			if(ani["stand02"] == null) {
				Start_Stand();
				return;
			}

			step = Step.Idle;
			// The value CrossFadeQueued returns is added to Time.time as a length in seconds, so
			// Idle lasts one play of stand02.
			step_end_time = Time.time + ds_ani.CrossFadeQueued("stand02", 0.05f);
		}

		void Process_Idle() {
			if(Time.time >= step_end_time) {
				Start_Stand();
			}
		}
		#endregion

		#region appear
		/// <summary>
		/// Parents the model under target and keeps target for GetCurPos. It plays walkout01 once
		/// and ends the step 0.1 s before the clip does.
		/// </summary>
		public void Start_Appear(Transform target) {
			ChildAttachData.AttachToParent(target, this.gameObject);
			cur_pos = target;

			step = Step.Appear;
			if(ds_ani == null) {
				ds_ani = this.GetComponent<AniModule>();
			}
			step_end_time = Time.time + ds_ani.CrossFadeQueued("walkout01", 0) - 0.1f;

			if(col == null) {
				col = collider;
			}
		}

		void Process_Appear() {
			if(Time.time >= step_end_time) {
				Start_Stand();
			}
		}
		#endregion

		#region weapon change
		public void Start_WeaponChange() {
			// While either change is playing, both kinds of change are ignored.
			if(step == Step.WeaponChange || step == Step.EquipChange) {
				return;
			}
			step = Step.WeaponChange;
			step_end_time = Time.time + SoundEffectModule.Play(a_weapon_change);
			ani_end_time = Time.time + ds_ani.CrossFadeQueued("weapon_change01", 0.05f) - 0.05f;
			// The step ends at the later of the sound and the animation. For example, a 1.2 s
			// sound and a 2.0 s clip both end at 1.95 s. A 3 s sound keeps the step until 3 s,
			// with stand01 shown from 1.95 s.
			if(step_end_time < ani_end_time) {
				step_end_time = ani_end_time;
			}
		}

		public void Process_WeaponChange() {
			if(Time.time >= ani_end_time) {
				ani.CrossFade("stand01");
			}
			if(Time.time >= step_end_time) {
				Start_Stand();
			}
		}
		#endregion

		#region equip change
		public void Start_EquipChange() {
			if(step == Step.WeaponChange || step == Step.EquipChange) {
				return;
			}
			// An empty sound list leaves the step unchanged. rnd is used as the index into both
			// the sound array and the animation array.
			if(a_equip_changes.Length <= 0) {
				return ;
			}
			step = Step.EquipChange;
			int rnd = TelteLor.Util.IntRandom(0, a_equip_changes.Length-1);
			step_end_time = Time.time + SoundEffectModule.Play(a_equip_changes[rnd]);
			ani_end_time = Time.time + ds_ani.CrossFadeQueued(equip_change_anis[rnd].name, 0.05f) - 0.5f;
			if(step_end_time < ani_end_time) {
				step_end_time = ani_end_time;
			}
		}

		public void Process_EquipChange() {
			if(Time.time >= ani_end_time) {
				ani.CrossFade("stand01");
			}
			if(Time.time >= step_end_time) {
				Start_Stand();
			}
		}
		#endregion

		public Transform GetCurPos() {
			return cur_pos;
		}

		// A bone or camera dummy of the model's rig, by name.
		public Transform FindChild(string name) {
			return rig_manager.FindChild(name);
		}

		/// <summary>
		/// quest_open plays once, then the step becomes QuestIdle, which cross-fades quest_idle
		/// every frame until another Start_ method changes the step.
		/// </summary>
		public void Start_Quest() {
			step = Step.QuestOpen;
			step_end_time = Time.time + ds_ani.CrossFadeQueued("quest_open", 0.05f) - 0.05f;
		}

		#region quest open
		public void Process_QuestOpen() {
			if(Time.time >= step_end_time) {
				step = Step.QuestIdle;
			}
		}

		public void Process_QuestIdle() {
			ani.CrossFade("quest_idle", 0.1f);
		}
		#endregion

		/// <summary>
		/// Class is used as a 1-based index, so 1, 2 and 3 pick the warrior, archer and wizard
		/// assets. A null load ends the coroutine with no model; otherwise the clone is activated,
		/// given the character and its equipment, and set standing.
		/// </summary>
		public static IEnumerator CreateModel(PlayerCharacter c, AssetLoadResult ar) {
			string[] char_paths = new string[]{"mainui_warrior", "mainui_archer", "mainui_wizard"};
			yield return AssetManager.Load_n_Clone(char_paths[c.Class-1], AssetManager.CharClassToAssetType(c.Class), ar );
			if(ar.obj_result == null) {
				yield break;
			}

			var new_obj = ar.obj_result as UnityEngine.GameObject;
			new_obj.gameObject.SetActive(true);
			var cm = new_obj.GetComponent<CharModel>();
			if(cm == null) {
				UnityEngine.Debug.LogError("CharModel is null");
			}
			cm.char_data = c;
			cm.Equip(c.GetEquips());
			cm.Start_Stand();
		}
	}
}
