/*
 * Queues notice strings and shows them one at a time. PushNotice appends a notice and starts the
 * display only when the popup is closed. Each fade-in starts a timer that unlocks touch after
 * wait_time_single, and a touch-up after that fades the notice out. Each fade-out shows the next
 * queued notice, if there is one.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;
using TelteLor;
using TelteLor.UI;
using GarriNex.SandBox;

namespace GarriNex.Popup
{
	public class UI_Popup_Notice : PopupPanel
	{
		public static UI_Popup_Notice instance = null;

		public TextLabel txt_notice;
		public float wait_time_multiple;
		public float wait_time_single;
		List<string> notices = new List<string>();

		public Transform effect;

		void InitSingleton()
		{
			instance = this;

			this.gameObject.SetActive(false);
		}

		/// <summary>
		/// Set when a notice appears, so a tap cannot dismiss it before the read time passes.
		/// </summary>
		bool touch_lock = false;
		public override void Update()
		{
			base.Update();
			if( touch_lock )
				return;

			TouchData touch = InputModule.SingleTouchUp();
			if( touch != null ) {
				FadeOut();
			}
		}

		void OnFadeEnd(bool is_fade_out)
		{
			if ( is_fade_out ) {
				this.gameObject.SetActive(false);
				if( notices.Count > 0 ) {
					SetNextNotice();
				}
			}
			else {
				StartCoroutine( _WaitReadTime() );
			}
		}

		public void PushNotice( string str )
		{
			notices.Add( str );
			if( this.gameObject.activeSelf ) {
				return;
			}

			SetNextNotice();
		}
		
		IEnumerator _WaitAndHide()
		{
			// The wait depends on whether more notices are queued before the fade-out.
			if( notices.Count > 0 ) {
				yield return new WaitForSeconds( wait_time_multiple );
			}
			else {
				yield return new WaitForSeconds( wait_time_single );
			}

			FadeOut();
		}

		IEnumerator _WaitReadTime()
		{
			yield return new WaitForSeconds( wait_time_single );

			touch_lock = false;
		}

		void SetNextNotice()
		{
			touch_lock = true;
			this.gameObject.SetActive(true);
			// Callers reach here only with at least one queued notice.
			string str = notices[0];
			notices.RemoveAt( 0 );
			txt_notice.SetTextBlocks( TextLabel.MakeTextBlocks( str ) );
			FadeIn();
		}
	}
}
