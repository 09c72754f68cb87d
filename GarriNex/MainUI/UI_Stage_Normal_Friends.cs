/*
 * Centred row of pooled friend entries. AddFriend spawns a copy of item_source, attaches it under
 * this object and re-centres every entry. RemoveAll deactivates each entry and returns it to the
 * pool.
 */
using TelteLor;
using TelteLor.Scene;
using UnityEngine;
using GarriNex.SNS;

namespace GarriNex.MainUI
{
	public class UI_Stage_Normal_Friends : MonoBehaviour
	{
		public UI_Stage_Normal_Friend_Item item_source;

		void Start()
		{

		}

		void Update()
		{

		}

		public void RemoveAll()
		{
			UI_Stage_Normal_Friend_Item[]	items = GetComponentsInChildren<UI_Stage_Normal_Friend_Item>(true);
			foreach(UI_Stage_Normal_Friend_Item i in items) {
				i.gameObject.SetActive(false);
				Pool.Despawn(i.transform);
			}
		}

		public void AddFriend(SNSFriend f)
		{
			// The limit counts all children of this object, not only friend entries, so adding
			// stops once there are four of any kind.
			if(transform.childCount >= 4) return;

			Transform	c = Pool.Spawn(item_source.transform);
			c.gameObject.SetActive(true);
			UI_Stage_Normal_Friend_Item	ic = c.GetComponent<UI_Stage_Normal_Friend_Item>();
			ChildAttachData.AttachToParent(transform, c);
			ic.Setup(f);
			Rearrange();
		}

		void Rearrange()
		{
			UI_Stage_Normal_Friend_Item[]	items = GetComponentsInChildren<UI_Stage_Normal_Friend_Item>(true);
			// Entries are placed 2 × width apart and shifted so the row is centred on zero. For
			// example, 3 entries with width 0.5 give a spacing of 1 and an offset of 1, so the
			// entries sit at x = -1, 0 and 1.
			float	offset = (((float)items.Length / 2f) - 0.5f) * item_source.width * 2f;
			for(int i = 0;i < items.Length;i++) {
				items[i].transform.localPosition = new Vector3((i * item_source.width * 2f) - offset, 0f, 0f);
			}
		}
	}
}
