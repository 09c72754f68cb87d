/*
 * Popup panel that raises the input layer when it has faded in, so its own controls take input,
 * and sets a random gauge target between 0.3 and 1. On fade-out it restores the saved layer and
 * destroys itself.
 */
using UnityEngine;
using TelteLor;
using TelteLor.UI;

public class TelteLorTest_Board : PopupPanel
{
	public ButtonControl btn_close = null;
	public SpriteGauge gauge = null;

	public override void Awake()
	{
		base.Awake ();

		btn_close.SetCallback( gameObject , "OnBtnClose" );
		gauge.SetGaugeNow( 0f );
	}

	public void OnBtnClose( ButtonControl b ) { FadeOut(); }

	int prev_layer = 0;
	public void OnFadeEnd( bool fade_out )
	{
		if( fade_out )
		{
			InputModule.layer = prev_layer;
			Destroy( gameObject );
		}
		else
		{
			// Saved here so the fade-out branch can restore it.
			prev_layer = InputModule.layer;
			InputModule.layer++;
			BaseControl.SetInputLayer( transform , InputModule.layer );

			gauge.target_gauge = Random.Range( 0.3f , 1f );
		}
	}
}
