/*
 * A numbered stage button on the normal stage pad. Setup binds a map record and its index, shows
 * the 1-based number, resets the press scale, and sets locked from whether the required stage is
 * cleared; a null record leaves the item locked. The trophy icon appears only for dungeon or 3v3
 * arena maps when the "stage_trophy" patch is applied. SetSelect moves the shared enter button
 * under this item and shows it unless the item is locked or the event clear limit is used up.
 * OnDown and OnUp give press feedback by scaling.
 */
using UnityEngine;

using System.Collections.Generic;
using TelteLor.MiniJSON;

using GarriNex.Effect;
using GarriNex.SandBox;

namespace GarriNex.MainUI
{
public class UI_Stage_Normal_ItemBase : MonoBehaviour
{
	public Collider col;
	public TelteLor.UI.TextLabel	text ;
	public TelteLor.UI.MeshSprite	board;
	public TelteLor.UI.MeshSprite	icon_complete;
	public TelteLor.UI.MeshSprite	icon_trophy;
	
	public UI_Stage_Normal_Friends	friends;
	
	public Transform	scale_pivot;
	
	[HideInInspector]
	public int		item_index ;
	[HideInInspector]
	public RefMap.RefMap_Record		ref_map ;
	
	[HideInInspector]
	public bool		locked ;
	
	protected UI_Stage_Normal_TopItem	sub_top_item ;
	
	/// <summary>
	/// Zero means the resting scale has not been captured yet; Awake or Setup fills it in.
	/// </summary>
	Vector3 or_scale = Vector3.zero;
	
    public void Awake()
    {
		or_scale = scale_pivot.localScale;
    }
	
	public virtual void Setup( RefMap.RefMap_Record m, int index )
	{
		if( icon_trophy != null )
		{
			// A missing record or the unapplied trophy patch hides the icon before the map type is
			// checked.
			if( m == null || SandBox.VersionConfig.IsPatchApplied( "stage_trophy" ) == false )
			{
				icon_trophy.gameObject.SetActive( false );
			}
			else
			{
				if( m.map_type == (int)RefMap.Type.Dungeon || m.map_type == (int)RefMap.Type.Arena3Vs3 )
				{
					UserFieldBattleCleared.ClearedInfo info = SandBox.GarriNexSandBox.instance.GetGameUserInfo().GetFieldBattleClearedInfo().GetClearedInfo( m.ref_id ) ;
					if( info == null || info.best_cleared_trophy <= 0 )
					{
						icon_trophy.gameObject.SetActive( false );
					}
					else
					{
						icon_trophy.gameObject.SetActive( true );
						// The best trophy picks a 1-based texture: best_cleared_trophy 1 uses
						// tex_trophy[0], 3 uses tex_trophy[2].
						icon_trophy.SetTexture( UI_Stage_Normal.instance.tex_trophy[info.best_cleared_trophy - 1] );
					}
				}
				else
					icon_trophy.gameObject.SetActive( false );
			}
		}
		
		// Captures the scale here if Awake has not stored it yet, so the reset below never sets
		// the scale to zero.
		if( or_scale == Vector3.zero ){
			or_scale = scale_pivot.localScale;
		}
		
		ref_map		= m ;
		item_index	= index ;
		
		// The label is 1-based: index 0 shows "1".
		text.SetText( (item_index + 1).ToString() );
		
		// Undoes any 0.9 press scale left over from OnDown.
		scale_pivot.localScale = or_scale ;
		
		locked = false ;
		if( m == null )
		{
			locked = true ;
			return ;
		}
		
		// A required_map_ref_id of 0 means there is no prerequisite, so the item stays unlocked.
		if( m.required_map_ref_id != 0 )
		{	// 선행 스테이지가
			locked = ! UserFieldBattleCleared.instance.IsCleared( m.required_map_ref_id );
		}
		
		if( friends != null )
			SetupFriends( m.ref_id );		
	}
	
	/// <summary>
	/// Rebuilds the friend markers for this stage from scratch; a null lookup leaves the list
	/// empty.
	/// </summary>
	public virtual void SetupFriends( int ref_id )
	{
		friends.RemoveAll();
		List<SNS.SNSFriend> l = Friends.instance.FindFriend_At( ref_id );
		if( l == null ) return ;
		foreach( var i in l )
		{
			friends.AddFriend( i ) ;
		}
	}
	
	public virtual void SetSelect( bool b )
	{
		// With the renewal UI patch applied, selection has no effect here.
		if( VersionConfig.IsPatchApplied( "renewal_guardian_ui" ) )
		{
		}
		else
		{
			if( locked )
			{
				UI_Stage_Normal.instance.sub_enter.gameObject.SetActive( false ) ;			
			}
			else
			{
				// 스테이지 입장 버튼 붙이기
				TelteLor.Scene.ChildAttachData.AttachToParent( scale_pivot, UI_Stage_Normal.instance.sub_enter ) ;
	
				if( UI_Stage_Normal.instance.IsEventMode() )
				{
					UserFieldBattleCleared info = SandBox.GarriNexSandBox.instance.GetGameUserInfo().GetFieldBattleClearedInfo();
					
					var limit_info = info.GetClearedInfo( ref_map.ref_id ) ;
					// The enter button shows if there is no clear record, the limit is 0
					// (unlimited), or the clears are below the limit; with limit 3 and 3 clears it
					// hides.
					if( limit_info == null || ref_map.clear_count_limit == 0 || limit_info.clear_count < ref_map.clear_count_limit )
						UI_Stage_Normal.instance.sub_enter.gameObject.SetActive( true );
					else
						UI_Stage_Normal.instance.sub_enter.gameObject.SetActive( false );
				}
				else
					UI_Stage_Normal.instance.sub_enter.gameObject.SetActive( true );
			}
		}
			
	}
	
	/// <summary>
	/// Example: a resting scale of 1.0 becomes 0.9 while pressed, and OnUp restores it.
	/// </summary>
	public virtual void OnDown()
	{
		// Sclae 0.9 로 변경해야지
		scale_pivot.localScale = or_scale * 0.9f;

	}
	
	public virtual void OnUp()
	{
		scale_pivot.localScale = or_scale;
		
	}
	
	public virtual void OnPool_Despawn()
	{
	}
}
}
