/*
 * A popup that shows a guardian's name, type and class frames and grade stars, then reveals the
 * stars one at a time. SetGuardian fills the fields and hides every star. Show activates the panel
 * and fades in. When the fade-in ends, OnFadeEnd starts _StartEffect, while the end of a fade-out
 * deactivates the panel. CanHide stays false from Show until that sequence finishes.
 */
using UnityEngine;
using System.Collections;
using GarriNex.SandBox;
using TelteLor.UI;
using GarriNex.Effect;

namespace GarriNex.MainUI
{
	public class UI_GuardianName : PopupPanel
	{
		public static UI_GuardianName instance = null;
		
		public TextLabel	txt_guardian_name;
		public MeshSprite	guardian_type;
		public MeshSprite	guardian_class;
		
		public MeshSpriteArray	guardian_grade;
		public MeshSpriteArray	guardian_grade_bg;

		public Transform		shining_effect_pivot;
		
		bool can_hide = false;
		public bool CanHide { get { return can_hide; } }
		
		void InitSingleton()
		{
			instance = this;
			gameObject.SetActive( false );
		}
		
		public void Show()
		{
			can_hide = false;
			
			gameObject.SetActive( true );
			FadeIn();
		}
		public void Hide()
		{
			FadeOut();
		}

		void OnFadeEnd(bool is_fade_out)
		{
			if( is_fade_out ){
				gameObject.SetActive( false );
			}
			else{
				StartCoroutine( _StartEffect() );
			}
		}
		
		public void SetGuardian( Guardian g )
		{
			if( g == null ) { return; }
			txt_guardian_name.SetText( g.GetName() );

			if( VersionConfig.IsPatchApplied("guardian_evolve") ){
				
				guardian_type.SetTexture( Guardian.GetGuardianTypeFrame(g.GetGuardianType()), TelteLor.Scene.AssetType.etc );
				
				// A class type of 0 hides the class frame entirely.
				if( g.GetGuardianClassType() == 0 ){
					guardian_class.gameObject.SetActive( false );				
				}
				else{
					guardian_class.gameObject.SetActive( true );	
					guardian_class.SetTexture( Guardian.GetGuardianClassTypeFrame(g.GetGuardianClassType()), TelteLor.Scene.AssetType.etc );
				}
			}
			else{
				guardian_type.gameObject.SetActive( false );
				guardian_class.gameObject.SetActive( false );
			}
			
			guardian_grade_bg.Setup( g.GetGrade() );

			guardian_grade.Setup( g.GetGrade() );		
			
			// The stars start hidden so _StarDropEffect can switch each one on after its drop
			// effect.
			foreach( var star in guardian_grade.list_mesh ){
				star.SetActive( false );	
			}
		}
		
		IEnumerator _StarDropEffect( int star_index )
		{
			// The index addresses both arrays, so the background list must have at least as many
			// entries as the star list.
			Effect_BasicParam.Spawn( "ui_Guardianname_star", TelteLor.Scene.AssetType.etc, guardian_grade_bg.list_mesh[ star_index ].transform,
				guardian_grade_bg.list_mesh[ star_index ].transform );
			
			// Each star appears 1.5 seconds after its effect spawns.
			yield return new WaitForSeconds( 0.98f+0.52f );
			
			guardian_grade.list_mesh[ star_index ].SetActive( true );
		}
		
		IEnumerator _StartEffect()
		{
			int	star_index = 0;
			while( star_index < guardian_grade.list_mesh.Count ){
				StartCoroutine( _StarDropEffect( star_index ) );
				// With three stars, drops start at 0, 0.3 and 0.6 s and the stars appear at 1.5,
				// 1.8 and 2.1 s. The shine spawns at 0.9 s, and can_hide turns true at 2.9 s.
				yield return new WaitForSeconds( 0.3f );
				
				++star_index;
			}
			
			Effect_BasicParam.Spawn( "ui_Guardianname_shining", TelteLor.Scene.AssetType.etc, shining_effect_pivot, shining_effect_pivot );
			
			yield return new WaitForSeconds( 2.0f );

			can_hide = true;
		}
	}
}
