/*
 * One page of stage items on a floor. Setup maps page sub_index to a slice of floor.maps and gives
 * each item its floor-wide index; items past the end of the map list are hidden. OnBtnDown keeps a
 * single selection, and Setup clears it. The gizmos mark x = 0 and x = width.
 */
using UnityEngine;

namespace GarriNex.MainUI
{
public class UI_Stage_Normal_Pad : MonoBehaviour
{
	public GameObject		callback_obj ;
	public UI_Stage_Normal_ItemBase[]	items;
	public UI_Stage_Normal_Desc	desc;
	
	/// <summary>
	/// The local x extent of the page, drawn by the red gizmo line.
	/// </summary>
	public float width ;
	
	[HideInInspector]
	public UI_Stage_Normal_Item cur_select ;
	
    // Use this for initialization
    void Awake()
    {
    }
	
	void OnDrawGizmos()
	{
		Gizmos.color = Color.white ;
		Gizmos.DrawLine( transform.TransformPoint( new Vector3( 0, -10, 0 ) ), transform.TransformPoint( new Vector3( 0, 10, 0 ) ) );
		
		
		Gizmos.color = Color.red ;
		Gizmos.DrawLine( transform.TransformPoint( new Vector3( width, -10, 0 ) ), transform.TransformPoint( new Vector3( width, 10, 0 ) ) );
	}
	
	void OnBtnDown( UI_Stage_Normal_Item i )
	{
		if( cur_select != null )
		{
			cur_select.SetSelect( false ) ;
		}
		cur_select = i ;
		cur_select.SetSelect( true ) ;
	}

    // Update is called once per frame
    void Update()
    {
    }
	
	void Start()
	{
	}
	
	public void Setup( SandBox.RefMap.RefMap_Season season, SandBox.RefMap.RefMap_Floor floor, int sub_index )
	{
		for( int i=0; i < items.Length ; i++ )
		{
			// With 5 items and sub_index 2, the items take maps 10 to 14; if the floor has 12
			// maps, the last three items are hidden.
			if( sub_index * items.Length + i < floor.maps.Length )
			{
				items[i].gameObject.SetActive( true );
				items[i].Setup( floor.maps[sub_index * items.Length + i],  sub_index * items.Length + i );
			}
			else
				items[i].gameObject.SetActive( false );
		}
		
		// Deselects the old choice so the shared enter button does not stay on a repopulated item.
		if( cur_select != null )
			cur_select.SetSelect( false );
		
		cur_select = null ;
	}
}
}
