/*
 * A dungeon boss entry whose availability follows a linked event. Setup shows the boss name
 * instead of a number, the boss image and element icon, and spawns a background effect; it leaves
 * the item locked and unscheduled. SetLnkedEventItem must come after Setup. It either unlocks the
 * entry for good when the event is always open, or turns on polling: once a second, Update calls
 * TimeRefresh. TimeRefresh recomputes locked from the event, switches the effect, shader and title
 * color, and writes the open or close countdown.
 */
using UnityEngine;

namespace GarriNex.MainUI
{
public class UI_Stage_Normal_Item_Dungeon_Boss : UI_Stage_Normal_ItemBase
{
	public TelteLor.UI.MeshSprite boss_image;
	public TelteLor.UI.TextLabel txt_remain_time;
	public Transform root_effect;
	public Transform open_effect;
	
	public TelteLor.UI.MeshSprite boss_type;
	
	/// <summary>
	/// palettes[0] colors the time-to-open text and palettes[1] colors the time-to-close text.
	/// </summary>
	static Color[] palettes = new Color[] { new Color( 0.49019608f, 0.6784314f, 0.24313726f) ,
	Color.green };
	
	public UI_Stage_Event_Item.EventInfoLnk event_info;
	
	public override void Setup( GarriNex.SandBox.RefMap.RefMap_Record m, int index )
	{
		base.Setup( m, index );
		
		this.scheduled = false;
		// Stays locked until SetLnkedEventItem decides from the event.
		this.locked = true;
		
		this.text.SetText( GarriNex.SandBox.RefGameText.GetName( m.monster_ref_id ) );
		boss_image.SetTexture( m._GetRefMonsterImagePath(), TelteLor.Scene.AssetType.etc ) ;
		
		boss_type.gameObject.SetActive( true );
		var target_monster = GarriNex.SandBox.RefMonster.GetMonster( m.monster_ref_id );
		switch( (int)target_monster.attribute )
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
		
		// The effect is placed under open_effect.
		GarriNex.Effect.Effect_BasicParam.Spawn( "ui_weekboss_back", TelteLor.Scene.AssetType.etc, open_effect, open_effect, null ) ;
	}
	
	public void SetLnkedEventItem( UI_Stage_Event_Item.EventInfoLnk evnt )
	{
		event_info = evnt;
		
		// An always-open event needs no countdown, so the text is cleared and polling is never
		// scheduled.
		if( event_info.cur.IsAllTimeOpen() )
		{
			txt_remain_time.SetText(string.Empty);	
			this.locked = false;
			return ;
		}
		else
		{
			scheduled = true;
			
			TimeRefresh();
			
			// The first refresh runs now and the next one a second later.
			next_time = Time.time + 1.0f;
		}
	}
	
	void TimeRefresh()
	{
		locked = ! event_info.cur.IsAvailable();
		
		if( locked )
		{
			// Checking activeSelf means the effect and title color change only when the state
			// flips, not on every refresh.
			if( root_effect.gameObject.activeSelf )
			{
				root_effect.gameObject.SetActive( false );
				text.SetColor( Color.gray );	
			}
			
			boss_image.SetShader( Shader.Find( "DSCommon/UI/Grayscale" ) );		
			var dif = event_info.cur.GetRemainTimeToOpen();
			txt_remain_time.SetColor( palettes[0] ) ;
			
			// Spans of a day or more show whole days rounded up: TotalDays 2.3 shows 3. Shorter
			// spans fall through to the generic text at the end.
			if( dif.Days > 0 )
			{
				string days_text=string.Format( TelteLor.UI.MultiLangTable.GetString("SHOP_TIME_SERVICE_DAY"),((int)(dif.TotalDays + 1)).ToString("N0") );
				txt_remain_time.SetText(
					string.Format( TelteLor.UI.MultiLangTable.GetString("STAGE_EVENT_REMAIN_TIME_TO_OPEN"), 
					days_text ));
				return ;
			}
		}
		else
		{
			if( root_effect.gameObject.activeSelf == false )
			{
				root_effect.gameObject.SetActive( true );
				text.SetColor( Color.white );
			}
			boss_image.SetShader( Shader.Find( "DSCommon/UI/Basic" ) );
			
			// This text is overwritten below when at least a day remains.
			txt_remain_time.SetText(this.event_info.cur.GetRemainTimeText() );
			var dif = event_info.cur.GetRemainTimeToClose();
			txt_remain_time.SetColor( palettes[1] ) ;
			if( dif.Days > 0 )
			{
				string days_text=string.Format( TelteLor.UI.MultiLangTable.GetString("SHOP_TIME_SERVICE_DAY"),((int)(dif.TotalDays + 1)).ToString("N0") );
				
				txt_remain_time.SetText(
						string.Format( TelteLor.UI.MultiLangTable.GetString("STAGE_EVENT_REMAIN_TIME_TO_CLOSE"), 
						days_text ));
					return ;	
			}
		}
		
		txt_remain_time.SetText(this.event_info.cur.GetRemainTimeText() );
	}
	
	/// <summary>
	/// Gates the polling in Update; only SetLnkedEventItem sets it for timed events.
	/// </summary>
	bool scheduled ;
	
	/// <summary>
	/// The Time.time at which the next refresh is due.
	/// </summary>
	float next_time;
	// Update is called once per frame
	void Update()
	{
		if( scheduled && Time.time >= this.next_time )
		{
			TimeRefresh();
			
			next_time = Time.time + 1.0f;
		}
	}
}
}
