/*
 * A popup for choosing a server address. The first read of instance loads the prefab, attaches it
 * under the main camera's ui_root and sends InitSingleton, which hides it and routes every connect
 * button to OnBtnConnect. A chosen button's server_ip text becomes the sandbox ServerAddr before
 * the popup fades out.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;
using TelteLor;
using TelteLor.UI;
using TelteLor.Scene;

using GarriNex.SandBox;
using GarriNex.MainUI;

namespace GarriNex.Popup
{
	public class UI_Popup_DevOption : PopupPanel
	{
		static UI_Popup_DevOption _instance = null;
		public static UI_Popup_DevOption instance {
			get {
				// 최초 Access에서만 GameObject를 Instantiate한다.
				if(_instance==null) {
					// Load from Assets
					GameObject go = (GameObject)MonoBehaviour.Instantiate(Resources.Load("ui/UI_Popup_DevOption", typeof(GameObject)));
					
					_instance = go.GetComponent<UI_Popup_DevOption>();
					
					// 생성 성공
					if(_instance!=null) {
						// Parent 검색
						Transform ui_root = Camera.main.transform.Find("ui_root");
						ChildAttachData.AttachToParent(ui_root, go.transform);
	
						go.SetActive(true);
	
						// Singleton 초기화
						_instance.SendMessage("InitSingleton");
					}
				}
				return _instance;
			}
		}

		public UI_Popup_DevOption_Button[] btn_connects;
		void InitSingleton()
		{
			this.gameObject.SetActive(false);

			foreach (var item in btn_connects)
			{
				item.SetCallback( this.gameObject, "OnBtnConnect" );
			}
		}

		public IEnumerator Spawn()
		{
			this.gameObject.SetActive(true);
			FadeIn();

			// Spawn ends only after OnFadeEnd deactivates the object, so a caller that yields on
			// Spawn waits until a server is picked.
			while( this.gameObject.activeSelf ) {
				yield return new WaitForSeconds( 0.1f );
			}
		}

		public void OnBtnConnect( UI_Popup_DevOption_Button b )
		{
			GarriNexSandBox.instance.ServerAddr = b.server_ip.text;
			FadeOut();
		}

		void OnFadeEnd(bool is_fade_out)
		{
			if ( is_fade_out )
				this.gameObject.SetActive(false);
		}

		void OnDestroy()
		{
			// Clearing the static lets the next access of instance load a fresh copy.
			_instance = null;
		}
	}
}
