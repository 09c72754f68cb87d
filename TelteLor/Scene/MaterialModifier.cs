/*
 * Replaces the renderer's shared material with one obtained from MatManager, built from the
 * configured shader, texture and render queue. Any value left unset keeps the current material's
 * value. This runs in Awake and, in edit mode, whenever apply_now is ticked. The static helper
 * does the same for every renderer under a transform, forcing only the queue and copying over the
 * old _TintColor.
 */
using UnityEngine;
using TelteLor.UI;
using QueueTag = ModifyRenderQueue.QueueTag;
namespace TelteLor.Scene
{
	[ExecuteInEditMode]
	public class MaterialModifier : MonoBehaviour {
	
		public	Shader		shader;
		public	Texture		texture;
		public	QueueTag	render_queue	= QueueTag.None;
		public	int			render_queue_offset	= 0;
	
		public	bool	apply_now	= false;
	
		void Awake() {
			ModifyMaterial();
		}
	
		// Use this for initialization
		void Start () {
		
		}
	
		// Update is called once per frame
		void Update () {
			if ( Application.isPlaying )
			{
				return;
			}
		
			if ( apply_now == true )
			{
				ModifyMaterial();
				apply_now	= false;
			}
		}
	
		void	ModifyMaterial()
		{
			// With no material, the current values stay null and 0, so only the configured fields
			// are passed on.
			Material	mat	= renderer.sharedMaterial;	// 어차피 적용할것이므로..sharedMat
			Shader		cur_shader = null;
			Texture		cur_texture = null;
			int			cur_queue = 0;
		
			if( mat != null )
			{
				cur_shader 	= mat.shader;
				cur_texture	= mat.mainTexture;
				cur_queue	= mat.renderQueue;
			}
		
		
			bool		changed = false;
			if( shader != null && cur_shader != shader )
			{
				cur_shader = shader;
				changed = true;
			}
			if( texture != null && cur_texture != texture )
			{
				cur_texture = texture;
				changed = true;
			}
			// None skips the queue change; for example, Transparent with an offset of 10 asks for
			// 3010.
			if( render_queue != QueueTag.None && cur_queue != (int) render_queue + render_queue_offset  )
			{
				cur_queue = (int) render_queue + render_queue_offset;
				changed = true;
			}
		
			// A material that already matches is left in place, and no new one is requested.
			if( changed == true )
			{
				renderer.sharedMaterial = MatManager.Find_n_Create( cur_shader , cur_texture , cur_queue );
			}
		}
	
		public	static void	RecreateMaterial_RenderQueue( Transform t , QueueTag render_queue, int render_queue_offset )
		{
			Renderer [] rs = t.GetComponentsInChildren<Renderer>(true);
			foreach ( Renderer r in rs )
			{
				// Renderers without a shared material are skipped.
				if ( r.sharedMaterial == null )
				{
					continue;
				}
				Material	mat = r.sharedMaterial;	// 어차피 적용할것이므로..sharedMat
				Shader		cur_shader = null;
				Texture		cur_texture;
				int			cur_queue = 0;
			
				// sharedMat 이 생성되지 않았을수도?
				cur_shader 	= mat.shader;
				cur_texture	= mat.mainTexture;
				cur_queue	= (int) render_queue + render_queue_offset;
			
				Material	new_mat = MatManager.Find_n_Create( cur_shader , cur_texture , cur_queue );
				// Only shader, texture and queue are given to MatManager, so the tint is copied
				// across here.
				new_mat.SetColor("_TintColor" , mat.GetColor("_TintColor") );
			
				r.sharedMaterial = new_mat;
			}
		}
	}
}
