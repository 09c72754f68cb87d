/*
 * Shows a prompt offering to share a guardian. Show stores the guardian, binds the cancel and
 * share buttons and raises the input layer; Hide lowers the layer, sets end_ui and fades out.
 * Sharing hides this panel and shows the name panel for one second. It then builds localized text
 * from the guardian's grade and name, waits for the share UI, and restores both panels.
 */
using UnityEngine;
using System.Collections;
using System.Text;
using TelteLor.UI;

using GarriNex.SandBox;

namespace GarriNex.MainUI
{
	public class UI_GuardianFusion_Share : PopupPanel 
	{
		// Singleton
		static UI_GuardianFusion_Share _instance;
		public static UI_GuardianFusion_Share instance
		{
			get
			{
				if( _instance == null )
				{
					GameObject obj = (GameObject)Instantiate( Resources.Load("ui/UI_GuardianFusion_Share", typeof(GameObject)) );
					_instance = obj.GetComponent<UI_GuardianFusion_Share>();
					if( _instance != null )
					{
						MainUI_AttachData.AttachToCamera( _instance );
						obj.SetActive( true );
						_instance.SendMessage("InitSingleton");
					}
				}
				return _instance;
			}
		}
		
		
		public ButtonControl btn_cancel;
		public ButtonControl btn_share;
		
		/// <summary>
		/// This flag is false while the prompt is shown and becomes true as soon as Hide runs.
		/// </summary>
		[HideInInspector]
		public bool end_ui;
		private Guardian guardian;


		// Singleton 초기화
		void InitSingleton()
		{
			gameObject.SetActive( false );
		}
		
		/// <summary>
		/// Each call raises the input layer once, and only Hide lowers it.
		/// </summary>
		public void Show( Guardian g )
		{
			guardian = g;
			
			end_ui = false;
			btn_cancel.SetCallback( gameObject, "OnBtnCancel" );
			btn_share.SetCallback( gameObject, "OnBtnShare" );
			TelteLor.InputModule.LayerUp();
			BaseControl.SetInputLayer( transform, TelteLor.InputModule.layer );
			gameObject.SetActive( true );
			FadeIn();
		}
		
		public void Hide()
		{
			TelteLor.InputModule.LayerDown();
			end_ui = true;
			FadeOut();
		}
		
		void OnFadeEnd( bool is_fade_out )
		{
			if( is_fade_out == true )
			{
				gameObject.SetActive(false);
			}
		}
		
		private void OnBtnCancel( ButtonControl b )
		{
			Hide();
		}
		
		public void OnBtnShare( ButtonControl b )
		{
			// The coroutine runs on AppControl because _OnBtnShare deactivates this object, and
			// Unity stops coroutines owned by a deactivated object.
			AppControl.instance.StartCoroutine( _OnBtnShare( b ) );
		}
		
		public IEnumerator _OnBtnShare( ButtonControl b )
		{
			gameObject.SetActive( false );
			
			UI_GuardianName.instance.Show();
			
			yield return new WaitForSeconds(1.0f);
			
			string txt = string.Empty;
			// When no guardian is stored, the shared text stays empty.
			if( guardian != null )
			{
				txt = MultiLangTable.GetString( "SHARE_TEXT_GUARDIAN_TRADE", guardian.GetGrade().ToString(), guardian.GetName() );
			}
			
			Debug.Log("share : " + txt );
			yield return AppControl.instance.SpawnShareUI( txt );
			
			UI_GuardianName.instance.gameObject.SetActive( false );
			
			// The panel is reactivated without a fade, and its input layer is left unchanged.
			gameObject.SetActive( true );
		}
	}
}
