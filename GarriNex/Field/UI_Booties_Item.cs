/*
 * Shows one reward slot, either as an item through the UI_ItemSlot on the same object or as a
 * counted currency. Each setup call shows at most one currency root and hides the others, so a
 * reused slot shows no leftover currency. GetItem returns null for currency slots.
 */
using UnityEngine;
using TelteLor.UI;
using GarriNex.SandBox;
using GarriNex.MainUI;

namespace GarriNex.Field
{
	// A reward slot: an item or an amount of coin, ruby or friendship points.
	public class UI_Booties_Item : MonoBehaviour
	{
		public Collider col;
		public float width;

		public GameObject coin_root;
		public GameObject ruby_root;
		public GameObject friendship_root;
		public TextLabel txt_count;

		GameItem game_item;

		public void Setup(GameItem gi)
		{
			game_item = gi;
			ShowRoot(null);

			GetComponent<UI_ItemSlot>().Setup(gi);
		}

		public void SetupCoin(long count)
		{
			SetupAmount(coin_root, count);
		}

		public void SetupRuby(long count)
		{
			SetupAmount(ruby_root, count);
		}

		public void SetupFriendshipPoint(long count)
		{
			SetupAmount(friendship_root, count);
		}

		void SetupAmount(GameObject root, long count)
		{
			game_item = null;
			ShowRoot(root);
			// N0 adds group separators and no decimals, so 12345 shows as 12,345 under an English
			// culture.
			txt_count.SetText(count.ToString("N0"));
		}

		void ShowRoot(GameObject root)
		{
			foreach (GameObject o in new GameObject[] { coin_root, ruby_root, friendship_root })
			{
				o.SetActive(o == root);
			}
		}

		public GameItem GetItem()
		{
			return game_item;
		}
	}
}
