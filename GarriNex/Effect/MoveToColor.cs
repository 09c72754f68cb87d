/*
 * Swaps a renderer's shader to extra_shader and moves its colour back and forth between
 * start_color and target_color. pre_view switches the extra shader on from Update, and
 * RestoreShader puts the saved shader back. The colour only animates while extra_shader is active.
 */
using UnityEngine;

namespace GarriNex
{
	namespace Effect
	{
		public class MoveToColor : MonoBehaviour
		{

			public float speed = 1.0f;

			public Renderer	mesh_renderer;

			public Shader	extra_shader;

			public Color	start_color;
			public Color	target_color;
			/// <summary>
			/// RGB is held as vectors so MoveTowards can step it. The two ends swap each time the
			/// target is reached, giving a back-and-forth cycle.
			/// </summary>
			Vector3	v_start_color = new Vector3();
			Vector3	v_target_color = new Vector3();

			Shader	prev_shader;
			Color	cur_color;
			Vector3	v_cur_color;

			public	bool	pre_view = false;

			bool	pre_view_state = false;

			void	Start () {
				this.prev_shader = mesh_renderer.material.shader;
			}
			
			void	Update () {
				if( pre_view ) {
					if( mesh_renderer.material.shader != this.extra_shader ) {
						SetExtraShader ();
						pre_view_state = true;
					}
				} else if( pre_view_state && prev_shader != null && mesh_renderer.material.shader != this.prev_shader ) {
					RestoreShader ();
				}

				if( mesh_renderer.material.shader == this.extra_shader ) {
					// speed is the largest RGB-space distance covered per second. For example,
					// black to white is about 1.73 apart, so at speed 1 each leg takes about 1.73
					// s.
					v_cur_color = Vector3.MoveTowards( v_cur_color , v_target_color , Time.deltaTime * this.speed );
					cur_color.r = v_cur_color.x;
					cur_color.g = v_cur_color.y;
					cur_color.b = v_cur_color.z;
					mesh_renderer.material.color = cur_color;

					if( v_cur_color == v_target_color ) {
						Vector3 t = v_target_color;
						v_target_color = v_start_color;
						v_start_color = t;
					}
				}

				return;
			}

			void Destory() {
				RestoreShader ();
			}
			
			/// <summary>
			/// Saves the current shader as prev_shader, switches to extra_shader and restarts the
			/// colour cycle from start_color.
			/// </summary>
			public	void	SetExtraShader() {
				this.prev_shader = mesh_renderer.material.shader;
				mesh_renderer.material.shader = this.extra_shader;
				mesh_renderer.material.color = start_color;
				v_start_color.x = v_cur_color.x = start_color.r;
				v_start_color.y = v_cur_color.y = start_color.g;
				v_start_color.z = v_cur_color.z = start_color.b;
				v_target_color.x = target_color.r;
				v_target_color.y = target_color.g;
				v_target_color.z = target_color.b;
			}

			public	void	RestoreShader() {
				mesh_renderer.material.shader = this.prev_shader;
			}
		}
	}
}
