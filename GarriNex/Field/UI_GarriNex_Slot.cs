using UnityEngine;
using TelteLor;
using TelteLor.UI;
using GarriNex.SandBox;


namespace GarriNex.Field
{
	public class UI_GarriNex_Slot : PopupPanel
	{
		public MeshSprite new_icon;			// 새로운 스킬 뜻하는 아이콘
		public MeshSprite icon;				// 아이콘
		public TextLabel txt_name;			// 스킬 이름, 탤런트 포인트 이름
		public TextLabel desc;				// 스킬 설명, 탤런트 포인트 설명

		public float width = 0.1f;			// gizmo 설정용


		/////////////////////////////////////////////////
		void OnDrawGizmos()
		{
			Gizmos.color = Color.green;
			// Green cross marks the slot center; the white lines at plus and minus width show the
			// offset UI_GarriNex applies when laying out two slots.
			Gizmos.DrawLine( transform.TransformPoint( new Vector3( -10, 0, 0 ) ), transform.TransformPoint( new Vector3( +10, 0, 0 ) ) );
			Gizmos.DrawLine( transform.TransformPoint( new Vector3( 0, -10, 0 ) ), transform.TransformPoint( new Vector3( 0, +10, 0 ) ) );
			Gizmos.color = Color.white;
			Gizmos.DrawLine( transform.TransformPoint( new Vector3( -width, -10, 0 ) ), transform.TransformPoint( new Vector3( -width, +10, 0 ) ) );
			Gizmos.DrawLine( transform.TransformPoint( new Vector3( +width, -10, 0 ) ), transform.TransformPoint( new Vector3( +width, +10, 0 ) ) );
		}

		public void Setup_ActiveSkill( SkillActive pc_skill )
		{
			new_icon.gameObject.SetActive( true );
			icon.SetTexture( pc_skill.GetIconTexturePath(), TelteLor.Scene.AssetType.monster );
			txt_name.SetText( pc_skill.GetName() );
			desc.gameObject.SetActive( false );
		}

		public void Setup_TalentPoint( int point )
		{
			new_icon.gameObject.SetActive( false );
			// The point count goes into the name label.
			txt_name.SetText( MultiLangTable.GetString( "POPUP_GARRINEX_TALENT_POINT", point.ToString() ) );
			desc.gameObject.SetActive( false );

			// The description is filled in but stays hidden.
			desc.SetText( MultiLangTable.GetString( "POPUP_GARRINEX_TALENT_POINT" ) );
		}


		public void Show()
		{
			gameObject.SetActive( true );
			FadeIn();
		}
	}
}
