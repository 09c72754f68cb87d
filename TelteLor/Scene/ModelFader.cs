/*
 * Fades a set of materials between two colours, swapping them to blackout shaders while the colour
 * changes. UpdateDataNow gathers the distinct shared materials under targets and under the object
 * named by named_target. For each it records the shader, the original colour and a transparent or
 * opaque fading shader. FadeIn and FadeOut set the goal colour and switch shaders, and Update
 * steps the colour in play mode. EndFade restores the original shaders and colours after a
 * fade-out. The materials are shared, so every renderer using them changes too.
 */
using UnityEngine;
using System.Collections.Generic;
namespace TelteLor.Scene
{
	[ExecuteInEditMode]
	public class ModelFader : MonoBehaviour {
	
		public	Transform[]	targets;
		public	string		named_target = "Background";		// Target은 자식까지 모두 섭렵한다..
	
		public	float		fade_duration = 0.1f;
	
		public	Color		color_fadein	= new Color(0.5f , 0.5f , 0.5f , 1.0f );
		public	Color		color_fadeout	= new Color(1.0f , 1.0f , 1.0f , 1.0f);
	
		/// <summary>
		/// Both colours start white and equal, so nothing fades until FadeIn or FadeOut changes
		/// target_color.
		/// </summary>
		protected	Color	target_color	= new Color(1.0f , 1.0f , 1.0f , 1.0f);
		protected	Color	cur_color		= new Color(1.0f , 1.0f , 1.0f , 1.0f);
	
		// Material 들이겠지?
		public class	MatInfo
		{
			/// <summary>
			/// Each MatInfo is a per-material record of its shader to restore, the shader used
			/// while fading, and the colour to restore.
			/// </summary>
			public	Material	material;
			public	Shader		back_shader;
			public	Shader		fading_shader;
			public	bool		use_material_color;
			public	Color		or_color;
			public	bool		has_tint_color;
		}
	
		protected	MatInfo[]	mats;
	
		protected	bool		fading;
		protected	bool		is_fade_out;
	
		protected	float		fade_speed;
	
		public virtual void Awake ()
		{
		
		}
	
		// Use this for initialization
		public virtual void Start () {
			// The default duration of 0.1 gives a rate of 10 per second.
			if( fade_duration > 0 )
			{
				fade_speed = 1.0f / fade_duration;
			}else
			{
				fade_speed = 10.0f;
			}
		}
	
		// Update is called once per frame
		public virtual void Update () {
			if( !Application.isPlaying )
			{
				return;
			}
			if ( target_color != cur_color )
			{
				cur_color = Util.MoveTowards( cur_color , target_color , fade_speed * Time.deltaTime );
			
				// mats is filled at this point because target_color changes only in FadeIn or
				// FadeOut, and both fill mats first.
				foreach( MatInfo mat in mats )
				{
					Color	c = cur_color;
					if( mat.use_material_color )
					{
						// Transparent materials with _Color multiply in their original colour;
						// grey 0.5 over red (1,0,0,1) gives (0.5,0,0,1).
						c *= mat.or_color;
					}
					mat.material.color = c;
				}
				if( target_color == cur_color )
				{
					EndFade();
				}
			}
		}
	
		public virtual void	FadeIn()
		{
			// If the colour is already at the goal, nothing happens and the shaders are not
			// swapped.
			if( cur_color == color_fadein )
			{
				return;
			}
		
			// Data is collected only once; later fades reuse it.
			if( mats == null )
			{
				UpdateDataNow();
			}
		
			target_color = color_fadein;
	
			is_fade_out = false;
		
			StartFade();
		}
	
		public virtual	void	FadeOut()
		{
			if( cur_color == color_fadeout )
			{
				return;
			}
		
			if( mats == null )
			{
				UpdateDataNow();
			}
		
			target_color = color_fadeout;
		
			is_fade_out = true;
		
			StartFade();
		}
	
		public virtual void	StartFade()
		{
			fading = false;
		
			SetupMats();
		}
	
		
		public virtual	void	EndFade()
		{
			fading = false;
		
			// A fade-in leaves the fading shaders in place; only a fade-out restores the
			// originals.
			if( is_fade_out )
			{
				RestoreMats();
			}
		}
	
		public virtual void	SetupMats()
		{
			foreach( MatInfo mat in mats )
			{
				mat.material.shader	= mat.fading_shader;
			}
		}

		public virtual void	RestoreMats()
		{
			foreach( MatInfo mat in mats )
			{
				mat.material.shader	= mat.back_shader;
			
				// TintColor Restore..
				if( mat.has_tint_color )
				{
					// The colour is written back to the same property it was read from.
					mat.material.SetColor("_TintColor", mat.or_color );
				}else
				{
					mat.material.color = mat.or_color;
				}
			}
		}
	
		public void	UpdateDataNow()
		{
			// Keying by material drops duplicates shared by several renderers.
			Dictionary<Material , Shader>	mat_list	= new Dictionary<Material, Shader>();
		
			foreach ( Transform t in targets )
			{
				if( t == null )
				{
					continue;
				}
				Renderer[]	rs	= t.GetComponentsInChildren<Renderer>(true);
				foreach( Renderer r in rs )
				{
					// A renderer whose first material is null is skipped entirely.
					if( r.sharedMaterial == null )
					{
						continue;
					}
					foreach( Material m in r.sharedMaterials )
					{
						if( !mat_list.ContainsKey(m) )
						{
							mat_list.Add(m , m.shader );
						}
					}
				}
			}
		
			if( !string.IsNullOrEmpty(named_target) )
			{
				// GameObject.Find matches only active objects by name.
				GameObject	o = GameObject.Find(named_target);
				if( o )
				{
					Renderer[]	rs	= o.GetComponentsInChildren<Renderer>(true);
					foreach( Renderer r in rs )
					{
						if( r.sharedMaterial == null )
						{
							continue;
						}
						foreach( Material m in r.sharedMaterials )
						{
							if( !mat_list.ContainsKey(m) )
							{
								mat_list.Add(m , m.shader );
							}
						}
					}
				}
			}
		
			List<MatInfo>	tlist	= new List<MatInfo>();
			foreach( KeyValuePair<Material , Shader> kvp in mat_list )
			{
				MatInfo	mi		= new MatInfo();
				mi.material		= kvp.Key;
				mi.back_shader	= mi.material.shader;
				// A queue of 3000 or more on either the material or its shader counts as
				// transparent.
				if( mi.material.renderQueue >= 3000 || mi.back_shader.renderQueue >= 3000 )
				{
					mi.fading_shader	= Shader.Find("GarriNex/Blackout/Transparent");
					if( mi.material.HasProperty("_Color") )
					{
						mi.use_material_color	= true;
					}
				}else
				{
					mi.fading_shader	= Shader.Find("GarriNex/Blackout/Opaque");
					mi.use_material_color	= false;
				}
			
				// _TintColor is preferred; a material with neither property keeps the default
				// or_color of (0,0,0,0).
				if( mi.material.HasProperty("_TintColor") )
				{
					mi.or_color	= mi.material.GetColor("_TintColor");
					mi.has_tint_color	= true;
				}else
				if( mi.material.HasProperty("_Color") )
				{
					mi.or_color = mi.material.color;
					mi.has_tint_color	= false;
				}
			
				tlist.Add(mi);
			}
			mats	= tlist.ToArray();
		}
	
	}
}
