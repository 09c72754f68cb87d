/*
 * A fading container. Show activates it and fades in, Hide fades out, and OnFadeEnd deactivates it
 * once a fade out ends. Yellow gizmos mark x = 0 and x = width.
 */
using UnityEngine;

namespace GarriNex.MainUI
{
public class UI_Stage_Normal_PadGroup : TelteLor.UI.AlphaFader
{
	public float width;

	public void Show()
	{
		gameObject.SetActive( true );
		FadeIn();
	}
	
	public void Hide()
	{
		FadeOut();
	}
	void OnDrawGizmos()
	{
		Gizmos.color = Color.yellow ;
		Gizmos.DrawLine( transform.TransformPoint( new Vector3( 0, -10, 0 ) ), transform.TransformPoint( new Vector3( 0, 10, 0 ) ) );
		
		Gizmos.color = Color.yellow ;
		Gizmos.DrawLine( transform.TransformPoint( new Vector3( width, -10, 0 ) ), transform.TransformPoint( new Vector3( width, 10, 0 ) ) );
	}
	
	/// <summary>
	/// Deactivating here rather than in Hide lets the fade out finish first.
	/// </summary>
	void OnFadeEnd( bool is_fade_out )
	{
		if( is_fade_out )
		{
			gameObject.SetActive( false );
		}
	}
}
}
