/*
 * The boss version of a stage item. After the base Setup it hides the numbered board, shows the
 * monster image and an element icon, and makes the boss image's collider the hit collider. FIRE,
 * WATER, WIND, DARK and LIGHT map to tex_monster_type[0] to [4]; any other attribute hides the
 * icon. The complete icon follows the clear record: in event mode it shows once the clear limit is
 * reached, otherwise once the unlocked stage has been cleared at least once.
 */
using UnityEngine;

using TelteLor.Scene;

using GarriNex.SandBox ;

namespace  GarriNex.MainUI
{
public class UI_Stage_Normal_Item_Boss : UI_Stage_Normal_ItemBase
{
	public TelteLor.UI.MeshSprite		boss_image;
	public TelteLor.UI.MeshSprite		boss_type;
	public Texture		tex_empty;
	public Texture		tex_wait;
	
	public override void Setup( RefMap.RefMap_Record m, int index )
	{
		// The base runs first so that ref_map and locked are set before the checks below read
		// them.
		base.Setup( m, index );
		
		board.gameObject.SetActive( false );
		boss_image.gameObject.SetActive( true );
		
		boss_image.SetTexture( m._GetRefMonsterImagePath(), AssetType.etc ) ;
		
		boss_type.gameObject.SetActive( true );
		RefMonster.RefMonster_Record rf = RefMonster.GetMonster( m.monster_ref_id );
		switch( (int)rf.attribute )
		{
		case SandBox.Character.Attribute.Type.FIRE :
			boss_type.SetTexture( UI_Stage_Normal.instance.tex_monster_type[0] ) ;
			break;
		case SandBox.Character.Attribute.Type.WATER :
			boss_type.SetTexture( UI_Stage_Normal.instance.tex_monster_type[1] ) ;
			break;
		case SandBox.Character.Attribute.Type.WIND :
			boss_type.SetTexture( UI_Stage_Normal.instance.tex_monster_type[2] ) ;
			break;
		case SandBox.Character.Attribute.Type.DARK :
			boss_type.SetTexture( UI_Stage_Normal.instance.tex_monster_type[3] ) ;
			break;
		case SandBox.Character.Attribute.Type.LIGHT :
			boss_type.SetTexture( UI_Stage_Normal.instance.tex_monster_type[4] ) ;
			break;
		default :
			boss_type.gameObject.SetActive( false );
			break ;
		}
		
		// 이미 이벤느스테이지를 클리어한 경우
		if( UI_Stage_Normal.instance.IsEventMode() )
		{
			UserFieldBattleCleared info = SandBox.GarriNexSandBox.instance.GetGameUserInfo().GetFieldBattleClearedInfo();
			var cleared_info = info.GetClearedInfo( ref_map.ref_id ) ;
			// A limit of 2 with 2 clears shows the icon; a limit of 0 never marks the stage
			// complete in event mode.
			if( ref_map.clear_count_limit != 0 && cleared_info != null && ref_map.clear_count_limit <= cleared_info.clear_count )
				icon_complete.gameObject.SetActive( true );
			else
				icon_complete.gameObject.SetActive( false );
		}
		else
		{
			UserFieldBattleCleared info = SandBox.GarriNexSandBox.instance.GetGameUserInfo().GetFieldBattleClearedInfo();
		
			var limit_info = info.GetClearedInfo( ref_map.ref_id ) ;
			// Outside event mode a locked stage never shows the icon, even if a clear record
			// exists.
			if( locked == false && limit_info != null && limit_info.clear_count > 0 )
				icon_complete.gameObject.SetActive( true );
			else
				icon_complete.gameObject.SetActive( false );
		}
		
		// Replaces the base collider, so taps register on the boss image.
		col = boss_image.collider;
		
		if( sub_top_item != null )
			sub_top_item.gameObject.SetActive( false );		
	}
	
	public void Update()
	{
	}
	
	/// <summary>
	/// Uses the largest unit above one: 90 minutes (TotalHours 1.5) gives "1 hours left", 30
	/// minutes gives "30 mins left", and 40 seconds gives "40 secs left".
	/// </summary>
	string MakeRemainTime( System.TimeSpan diff )
	{
		if( diff.TotalHours > 1.0 )
			return diff.Hours.ToString("D1") + " hours left";
		else if( diff.TotalMinutes > 1.0 )
			return diff.Minutes.ToString() + " mins left";

		return diff.Seconds.ToString() + " secs left";
	}
}
}
