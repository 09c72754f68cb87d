using System.Collections;
using TelteLor.UI;

namespace GarriNex.MainUI
{
	// Smithy reforge panel: one slot for the equipment to reforge beside the item box.
	public class UI_Reforge : PopupPanel
	{
		public static UI_Reforge instance = null;

		public UI_Enchant_MatSlot reforge_slot;

		void InitSingleton()
		{
			instance = this;
			gameObject.SetActive(false);
		}

		public void Init()
		{
			reforge_slot.SetSlotInfo(0, UI_Enchant_MatSlot.Parent_Type.Reforge);
			reforge_slot.MakeEmpty();
		}

		public void RefreshReforgeItem()
		{
			UI_ForgeItemBox.instance.RefreshItemBox();
		}

		// Fades the panel out and ends once it is hidden.
		public IEnumerator Hide()
		{
			if (!gameObject.activeSelf || IsFadingOut()) { yield break; }

			FadeOut();
			while (gameObject.activeSelf) { yield return null; }
		}

		void OnFadeEnd(bool is_fade_out)
		{
			if (is_fade_out)
			{
				gameObject.SetActive(false);
				UI_ForgeItemBox.instance.ClearSelectedItem();
			}
		}
	}
}
