/*
 * Holds one material item chosen through SetMatrialItem and, on the make button, sends its UID to
 * the sandbox's socket-item request. On "ok" it refreshes the forge item box and fades out;
 * otherwise it shows the common request error popup. Show clears the slot each time, so a material
 * never carries over between openings.
 */
using System.Collections;
using TelteLor;
using TelteLor.UI;
using TelteLor.MiniJSON;
using GarriNex.SandBox;
using GarriNex.Popup;

namespace GarriNex.MainUI
{
	// Smithy panel that turns a material item into a socket stone on the server.
	public class UI_MakeSocketStone : PopupPanel
	{
		public static UI_MakeSocketStone instance = null;

		public UI_ItemSlot material_slot;
		public ButtonControl btn_make;
		public ButtonControl btn_back;

		GameItem material_item;

		void InitSingleton()
		{
			instance = this;
			gameObject.SetActive(false);

			btn_make.SetCallback(gameObject, "OnBtnMake");
			btn_back.SetCallback(gameObject, "OnBtnBack");
		}

		public void Show()
		{
			material_item = null;
			material_slot.MakeEmpty();

			gameObject.SetActive(true);
			FadeIn();
			BaseControl.SetInputLayer(transform, InputModule.layer);
		}

		public void Hide()
		{
			// Returns early when already hidden or fading out, so repeated taps do not restart the
			// fade.
			if (!gameObject.activeSelf || IsFadingOut()) { return; }

			FadeOut();
		}

		void OnFadeEnd(bool is_fade_out)
		{
			if (is_fade_out)
			{
				gameObject.SetActive(false);
			}
		}

		public void SetMatrialItem(GameItem gi)
		{
			material_item = gi;
			material_slot.Setup(gi);
		}

		void OnBtnBack(ButtonControl b)
		{
			Hide();
		}

		IEnumerator OnBtnMake(ButtonControl b)
		{
			if (material_item == null) { yield break; }

			// The input layer is raised to block taps during the request and lowered before the
			// result is checked, on both outcomes.
			InputModule.LayerUp();
			JsonDic result = new JsonDic();
			yield return GarriNexSandBox.instance.MakeSocketItemReq(material_item.ItemUid, result);
			InputModule.LayerDown();

			if (result.GetString("result") != "ok")
			{
				UI_Popup.Spawn_CommonSendReqError(result.GetString("result"));
				yield break;
			}

			UI_ForgeItemBox.instance.RefreshItemBox();
			Hide();
		}
	}
}
