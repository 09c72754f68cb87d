/*
 * Flies the object toward gravity_target. It starts along its own right axis at init_speed, hidden
 * for delay_time if that is set. After gravity_delay_time it accelerates toward the target, while
 * strong damping bleeds off speed. Position is integrated in cur_pos and written to the transform
 * every frame. Coming within destroy_distance destroys it and, if set, shows hit_effect_root at
 * the target and restarts its animations and one-shot particles.
 */
using UnityEngine;
namespace TelteLor.Scene
{
	public class GravityEffect : MonoBehaviour {
		public	float	init_speed		= 5;
		public	float	gravity_speed	= 10;
		public	float	delay_time;
		public	float	gravity_delay_time;
		public	float	destroy_distance = 0.1f;	// 가까우면 그냥 없애자.
		public	Transform	gravity_target;
		public	Transform	hit_effect_root;
	
		protected	Vector3	cur_speed;
		protected	float	remain_delay_time;
		protected	Vector3 cur_pos;
		protected	Transform	tr;
		protected	float	remain_gravity_delay_time;
	
		void Awake()
		{
			// The hit effect stays hidden until DeleteNow shows it.
			if ( hit_effect_root != null )
			{
				hit_effect_root.gameObject.SetActive(false);
			}
		}
		
			// Use this for initialization
		void Start () {
			cur_speed	= transform.right * init_speed;
			remain_delay_time = delay_time;
			remain_gravity_delay_time = gravity_delay_time;
			tr			= transform;
			cur_pos		= tr.position;
		
			// 이녀석은 일단 렌더러를 꺼야한다.
			if ( remain_delay_time > 0 )
			{
				// Child objects stay hidden while the start delay runs.
				foreach ( Transform t in transform )
				{
					t.gameObject.SetActive(false);
				}
			}
		}
		
		void OnDrawGizmos ()
		{
			Gizmos.color = new Color (1 , 0 ,0 ,1 );
			Gizmos.DrawLine( transform.position , transform.position + transform.right * 2.0f );
		}
		
		// Update is called once per frame
		void Update () {
		// 초 간만에~! 일단 그냥 중력 가속받는다음 타겟끼리 PINNING 이 되도록!
			if ( remain_delay_time > 0 )
			{
				remain_delay_time -= Time.deltaTime;
				if ( remain_delay_time <= 0 )
				{
					// Position is resampled when the delay ends, so movement starts from wherever
					// the object is at that moment.
					cur_pos	= tr.position;
				
					foreach ( Transform t in transform )
					{
						t.gameObject.SetActive(true);
					}
				}
			}
		
			if ( remain_delay_time > 0 )
			{
				return;
			}
		
			Vector3		deltaV = gravity_target.position - cur_pos;
		
			// 작아지면 갯삥..
			if ( destroy_distance > 0 && deltaV.magnitude <= destroy_distance )
			{
				DeleteNow();
				return;
			}
		
		
			Vector3		dir = deltaV.normalized;
		
			// During the gravity delay, the object keeps drifting on its initial speed with
			// damping only.
			if ( remain_gravity_delay_time > 0 )
			{
				remain_gravity_delay_time -= Time.deltaTime;
			}else
			{
				cur_speed	+= dir * gravity_speed * Time.deltaTime;
			}
			// The damping factor is 1 − 9·dt, so at 30 fps speed is multiplied by 0.7 each frame.
			cur_speed	*= 1 - 0.9f * Time.deltaTime * 10;
		
			cur_pos		+= cur_speed * Time.deltaTime;
			tr.position = cur_pos;
		}
	
		public	virtual	void	DeleteNow()
		{
			// Destroy takes effect at the end of the frame, so the lines below still run.
			GameObject.Destroy(gameObject);
			if( hit_effect_root != null )
			{
				hit_effect_root.gameObject.SetActive(true);
				hit_effect_root.position = gravity_target.position;
				Restart_Particle_n_Anis( hit_effect_root);
			}
		}
	
		/// <summary>
		/// Restarts every animation that has a clip and every non-looping particle system under
		/// tr_root, including inactive ones; looping systems are left running.
		/// </summary>
		public static void	Restart_Particle_n_Anis( Transform	tr_root )
		{
			Animation[]	anis	= tr_root.GetComponentsInChildren<Animation>(true);
			foreach( Animation a in anis )
			{
				if( a.clip == null )
				{
					continue;
				}
				a.Stop();
				a.Play();
			}
		
			// 아 귀찮다.. 이자식은 파티클 성질을 꺼서 다시 재생시키자!
			ParticleSystem[]	pses	= tr_root.GetComponentsInChildren<ParticleSystem>(true);
			foreach( ParticleSystem ps in pses )
			{
				if( ps.loop == true )
				{
					continue;
				}
				if( !ps.loop )
				{
					ps.Stop();
					ps.Play();
				}
			}
		}
	
	
	}

}
