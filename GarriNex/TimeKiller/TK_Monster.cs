/*
 * Runs one monster as a small state machine. Update calls the handler picked by the current step:
 * Spawn slides it toward pos_target, Wait damps the hit shake, and Dead does nothing. StartHit
 * lowers HP and updates the gauge. Respawn marks it dead and starts a fade. OnFadeEnd, given
 * is_fade_out true while dead, moves it back to its start, raises its level and HP, and begins
 * spawning again.
 */
using UnityEngine;
using TelteLor.UI;

namespace GarriNex.TimeKiller {
	public class TK_Monster : MonoBehaviour {
        delegate void ProcessHandle();
        enum Step {
            Spawn,
            Wait,
            Dead,
        }

		public Transform pos_target;
		public float spawn_speed;
		public float hit_shake_power = 0.03f;

		Transform tr;
		Vector3 cur_pos;
		int hp;
		int max_hp;
		public int hp_per_level = 5000;
		int level = 1;
		Step step;
		float step_end_time;
		/// <summary>
		/// Indexed by (int)step, so the array order must match the order of the Step enum.
		/// </summary>
		ProcessHandle[] handles;
		Vector3 init_pos;
		Vector3 shake_power = Vector3.zero;

		public SpriteGauge hp_gauge;
		public TextLabel txt_level;

		public void StartHit (int damage) {
			// Shake accumulates, so quick repeated hits build a larger offset than one hit.
			this.shake_power	+= new Vector3(this.hit_shake_power, 0f, 0f);
			this.hp			-= damage;
			if(this.hp < 0) {
				this.hp	= 0;
			}
			var ratio	= GetHPRatio();
			// Keeps a tiny remainder visible: 30 of 5000 gives 0.006, shown as 0.01; exactly 0
			// stays 0.
			if(ratio < 0.01f && ratio > 0f) {
				ratio		= 0.01f;
			}
			this.hp_gauge.SetGauge(ratio);
		}


		void Awake () {
			this.tr			= this.transform;
			this.cur_pos	= this.tr.position;
			this.init_pos	= this.cur_pos;

			this.handles	= new ProcessHandle[] {
				ProcessHandle_Spawn, ProcessHandle_Wait, ProcessHandle_Dead
			};
			this.step		= Step.Spawn;

			this.max_hp		= this.hp_per_level;
			this.hp			= this.hp_per_level;

			this.level		= 1;
			this.txt_level.SetText("Lv." + this.level);

			this.hp_gauge.SetGauge(1f);
		}

		void Start () {
		}
		
		void Update () {
			this.handles[(int)this.step]();
		}

		void ProcessHandle_Spawn () {
			if(this.pos_target.position != this.cur_pos) {
				var diff	= this.pos_target.position - this.cur_pos;
				// Speed scales with the remaining distance, and the 0.1 floor makes sure it
				// arrives. For example, a distance of 0.5 with spawn_speed 2 and delta 0.02 gives
				// 0.02, which is raised to 0.1.
				var speed	= diff.magnitude * this.spawn_speed * Time.deltaTime;
				if(speed < 0.1f) {
					speed		= 0.1f;
				}
				this.cur_pos	= Vector3.MoveTowards(this.cur_pos, this.pos_target.position, speed);
				this.tr.position	= this.cur_pos;
			}
			else {
                this.step       = Step.Wait;
			}
		}

		void ProcessHandle_Wait () {
			if(this.shake_power != Vector3.zero) {
				var new_per	= 1f - (Time.deltaTime * 10f);
				if(new_per < 0f) {
					new_per		= 0f;
				}
				// Flips sign each frame and shrinks by 1 - 10·delta, so the offset swings and
				// decays. At delta 0.02 it shrinks by 0.8 per frame, so 0.03 falls under 0.001
				// after about 16 frames.
				this.shake_power	= -this.shake_power *  new_per;
				if(this.shake_power.magnitude < 0.001f) {
					this.shake_power	= Vector3.zero;
				}

				this.tr.position	= this.cur_pos + this.shake_power;
			}
		}

		public float GetHPRatio () {
			return (float)this.hp / (float)this.max_hp;
		}

		public bool IsDead () {
			return this.hp <= 0;
		}

		public void Respawn () {
            // Dead makes Update idle and is the state OnFadeEnd checks before resetting.
            this.step       = Step.Dead;

			var fader	= GetComponent<AlphaFader>();
			fader.SetFadeIn();
			fader.FadeOut();

			TelteLor.Audio.SoundEffectModule.Play(TelteLor.Util.RandomSelect(TK_Control.instance.a_monster_spawns), 0f);
		}

		void OnFadeEnd (bool is_fade_out) {
            if(is_fade_out && this.step == Step.Dead) {
				this.tr.position	= this.cur_pos	= this.init_pos;
                this.step           = Step.Spawn;

				++this.level;
				// HP grows linearly with level: with 5000 per level, level 2 gives 10000.
				this.hp	= this.max_hp	= this.hp_per_level * this.level;
				this.txt_level.SetText("Lv." + this.level);

				this.hp_gauge.SetGauge(1f);
            }
		}

        void ProcessHandle_Dead () {
		}
	}
}
