/*
 * Pooled visual effects for the TimeKiller minigame. TK_AttackBlockEffect travels to an attack
 * slot and adds its attack there when it arrives. TK_AttackDamageEffect shows a damage number that
 * slowly grows and fades out. TK_AttackEffect is a gravity projectile; when it is deleted, it hits
 * the monster through the TK_Control singleton and adds score. Each effect returns to the Pool
 * through Pool.Despawn.
 */
using UnityEngine;
using TelteLor.Scene;
using TelteLor.UI;

namespace GarriNex.TimeKiller
{
	public class TK_AttackBlockEffect : TK_Block
	{
		private int attack;
		private TK_AttackSlot target_slot;

		/// <summary>
		/// The slot's parent is assigned after localPosition, and setting Transform.parent keeps
		/// the world position. cur_pos is therefore read after reparenting, so it and target_pos
		/// share the slot parent's local space.
		/// </summary>
		public void SpawnEffect(Vector3 init_pos, TK_AttackSlot slot, int a, int color)
		{
			attack = a;
			this.target_slot = slot;

			SetColor(color);

			tr = this.transform;
			tr.localPosition = init_pos;
			tr.parent = slot.transform.parent;
			cur_pos = tr.localPosition;
			target_pos = slot.transform.localPosition;

			target_slot.SetColor(color);
		}

		public override void Update()
		{
			base.Update();

			// Unity's Vector3 equality is approximate, so arrival counts once the two positions
			// are within a tiny distance. A hidden slot is shown before the attack is added.
			if (target_pos == cur_pos)
			{
				if (target_slot.gameObject.activeSelf == false)
				{
					target_slot.Show(color);
				}
				target_slot.AddAttack(attack);
				Pool.Despawn(this.transform);
			}
		}
        
	}


	[RequireComponent(typeof(AlphaFader))]
    public class TK_AttackDamageEffect : MonoBehaviour  
    {
        public NumberTextLabel attack_label;

        Transform tr;

		void Start () 
		{
		}
		
		void Update () 
		{
			// scale
			Vector3 scale = tr.localScale;
			// Scale grows by 0.1 per second on each axis; at 60 fps that is about 0.0017 per
			// frame. tr is only set in Spawn.
			scale += Vector3.one * Time.deltaTime * 0.1f;
			tr.localScale = scale;
		}

        /// <summary>
        /// Sets the number, caches the transform, then forces the fader to fully visible before
        /// starting the fade-out.
        /// </summary>
        public void Spawn(int damage)
        {
			attack_label.SetValueNow(damage);
			tr = this.transform;

            AlphaFader af = GetComponent<AlphaFader>();
            af.SetFadeIn();
            af.FadeOut();
        }

        /// <summary>
        /// Only the end of a fade-out returns the object to the pool.
        /// </summary>
        void OnFadeEnd( bool is_fade_out)
        {
            if (is_fade_out)
            {
                Pool.Despawn(this.transform);
            }
        }
	}	

	public class TK_AttackEffect : GravityEffect
	{
		int attack;
		bool is_last;

		public void Spawn( int a, bool il)
		{
			this.gameObject.SetActive(true);

			this.attack=a;

			this.is_last = il;

			// Launches along the object's right axis at init_speed and restarts both delay timers.
			this.cur_speed = this.transform.right * this.init_speed;

			remain_delay_time = delay_time;
			remain_gravity_delay_time = gravity_delay_time;

			this.tr=this.transform;
			this.cur_pos=this.tr.position;

			// While the launch delay runs, all children are hidden.
			if (remain_delay_time > 0f)
			{
				foreach(Transform child in this.transform)
					child.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// The effect is deactivated and despawned first. Then, if a TK_Control exists, it applies
		/// the hit, shows the damage, adds the attack as score, and ends the attack only for the
		/// last projectile.
		/// </summary>
		public override void DeleteNow()
		{

			this.gameObject.SetActive(false);

			Pool.Despawn(this.transform);

			if (TK_Control.instance != null)
			{
				TK_Control.instance.monster.StartHit(attack);
				TK_Control.instance.SpawnDamageEffect(attack);

				if (is_last)
				{
					TK_Control.instance.OnAttackEnd();
				}	
				TK_Control.instance.AddScore(attack);
			}
		}
	}
}
