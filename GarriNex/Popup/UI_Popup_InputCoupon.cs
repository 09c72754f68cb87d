/*
 * A coupon entry popup. In the editor a text control is typed into; on devices a label is filled
 * from a touch-screen keyboard that opens when the input collider is tapped. Update polls touches
 * and the keyboard every frame. OK trims the text, ignores it when empty, and hides both buttons
 * while UseCouponReq runs. It then either closes with a confirmation or clears the field, restores
 * the buttons and shows the error. Show raises the input layer and Hide lowers it.
 */
using System;
using UnityEngine;

using System.Collections;
using TelteLor;
using TelteLor.UI;
using TelteLor.MiniJSON;
using GarriNex.SandBox;

namespace GarriNex.Popup
{
	public class UI_Popup_InputCoupon : PopupPanel
	{
		public static UI_Popup_InputCoupon instance;

		public ButtonControl btn_ok;
		public ButtonControl btn_cancel;

		public TextLabel coupon_code;
		public TextInputControl input_ctrl;

		public Collider col_input;
		/// <summary>
		/// Non-null only while a device keyboard is open; OK and Cancel close it.
		/// </summary>
		TouchScreenKeyboard keyboard = null;

		void InitSingleton()
		{
			instance = this;
			this.gameObject.SetActive(false);

			btn_ok.SetCallback( this.gameObject, "OnBtnOK" );
			btn_cancel.SetCallback( this.gameObject, "OnBtnCancel" );
		}

		public void Show()
		{
			coupon_code.SetText( string.Empty );
			input_ctrl.SetText( string.Empty );
			btn_ok.gameObject.SetActive(true);
			btn_cancel.gameObject.SetActive(true);
			
			InputModule.LayerUp();
			BaseControl.SetInputLayer( this.transform, InputModule.layer );

			this.gameObject.SetActive(true);
			// The editor uses the typed control, while devices show the label that the keyboard
			// fills.
			if( Application.isEditor ) {
				input_ctrl.gameObject.SetActive(true);
				coupon_code.gameObject.SetActive(false);
			}
			else {
				input_ctrl.gameObject.SetActive(false);
				coupon_code.gameObject.SetActive(true);
			}
			FadeIn();
		}

		void Hide()
		{
			// 입력 잠금을 복구합니다.
			InputModule.LayerDown();
			
			FadeOut();
		}

		void OnFadeEnd( bool is_fade_out )
		{
			if ( is_fade_out )
				this.gameObject.SetActive(false);
		}

		IEnumerator OnBtnOK( ButtonControl b )
		{
			if( keyboard != null ) {
				keyboard.active = false;
				keyboard = null;
			}

			string coupon_text = string.Empty;
			if( Application.isEditor ) {
				coupon_text = input_ctrl.GetText();
			}
			else {
				coupon_text = coupon_code.text;
			}

			coupon_text = coupon_text.Trim();
			// Input that is blank or only whitespace ends the coroutine without a request, and the
			// buttons stay visible.
			if( coupon_text == string.Empty ) {
				yield break;
			}

			// Hiding both buttons blocks a second submit or a cancel while the request is pending.
			btn_ok.gameObject.SetActive(false);
			btn_cancel.gameObject.SetActive(false);
			JsonDic result = new JsonDic();
			yield return GarriNexSandBox.instance.UseCouponReq( 1, coupon_text, result );
			
			if( result.GetString( "result" ) == "ok" ) {

				// 팝업만 닫고, 확인시 닫도록..
				Hide();

				UI_Popup.Spawn_CommonConfirm( MultiLangTable.GetString("POPUP_COUPON_INPUT_OK") );
			}
			else {
				if( Application.isEditor ) {
					input_ctrl.SetText( string.Empty );
				}
				else {
					coupon_code.SetText( string.Empty );
				}

				btn_ok.gameObject.SetActive(true);
				btn_cancel.gameObject.SetActive(true);

				// The result code is used as a text-table key, so the error shows its translated
				// message.
				UI_Popup.Spawn_CommonSendReqError( MultiLangTable.GetString( result.GetString("result") )
				                                  );
			}
		}

		void OnBtnCancel( ButtonControl b )
		{
			if( keyboard != null ) {
				keyboard.active = false;
				keyboard = null;
			}

			Hide();
		}

		public override void Update()
		{
			base.Update();

			ProcessInput();
		}

		/// <summary>
		/// Makes one press act once. A touch-down is handled only when no press is pending, and the
		/// next touch-up clears the flag.
		/// </summary>
		bool touch_down = false;
		void ProcessInput()
		{
			if( !touch_down ) {
				TouchData touch = InputModule.SingleTouchDown();
				if( touch != null ) {
					Collider col = InputModule.HitCollider( touch.pos );
					if( col == col_input ) {
						if( Application.isEditor ) {
							input_ctrl.SetText( string.Empty );
						}
						else {
							coupon_code.SetText( string.Empty );
							if( keyboard == null ) {
								// At most one keyboard is opened; a later tap clears the label but
								// keeps the open keyboard.
								keyboard = TouchScreenKeyboard.Open( string.Empty );
							}
						}
					}

					touch_down = true;
				}
			}

			if( touch_down ) {
				TouchData touch = InputModule.SingleTouchUp();
				if( touch != null )
				{
					touch_down = false;
				}
			}

			// Both the done and the in-progress branches copy the text, so the label follows
			// typing live. Cancel clears the label and drops the keyboard.
			if( keyboard != null ) {
				if( keyboard.wasCanceled ) {
					coupon_code.SetText( string.Empty );
					keyboard = null;
				}
				else if( keyboard.done ) {
					string input = keyboard.text;
					// For example, 20 typed characters are cut to the first 17.
					if( input.Length > 17 ) {
						input = input.Substring( 0, 17 );
					}
					coupon_code.SetText( input );
				}
				else {
					string input = keyboard.text;
					if( input.Length > 17 ) {
						input = input.Substring( 0, 17 );
					}
					coupon_code.SetText( input );
				}
			}
		}
	}
}
