/*
 * Keeps one equipped item per item type on the character and attaches that item's rig pieces
 * through the RigManager. Equip records the item at once, then loads its rigs in a coroutine that
 * runs on AppControl. When loading ends, the rigs are attached only if the same item is still
 * recorded for that type; otherwise they are destroyed. Both dictionaries are keyed by item type.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelteLor.Scene;
using GarriNex.SandBox;

namespace GarriNex
{
	// The player character model and the item parts on its rig, one per item type.
	[RequireComponent(typeof(AniModule))]
	[RequireComponent(typeof(RigManager))]
	public class PCModel : MonoBehaviour
	{
		protected Transform tr;
		protected AniModule ds_ani;
		protected Animation ani;
		protected RigManager rig_manager;

		[HideInInspector]
		public PlayerCharacter char_data;
		[HideInInspector]
		public Collider col;

		Dictionary<short, GameItem> equip_items = new Dictionary<short, GameItem>();
		Dictionary<short, List<RigData>> equip_rigs = new Dictionary<short, List<RigData>>();

		public void PrepareComponent()
		{
			tr = transform;
			ds_ani = GetComponent<AniModule>();
			ani = GetComponent<Animation>();
			rig_manager = GetComponent<RigManager>();
		}

		public virtual void Start()
		{
			PrepareComponent();
		}

		public virtual void Update()
		{
		}

		public void Equip(PcEquipSlot equips)
		{
			foreach (GameItem gi in equips.GetEquips().Values)
			{
				Equip(gi);
			}
		}

		// Replaces the item of the same type; loads on AppControl so inactive models work.
		public void Equip(GameItem gi)
		{
			// Equip can be called before Start, so the component references are fetched here when
			// they are missing.
			if (rig_manager == null)
				PrepareComponent();

			short type = gi.GetItemType();
			RemoveRigs(type);
			equip_items[type] = gi;
			AppControl.instance.StartCoroutine(_Equip(type, gi));
		}

		IEnumerator _Equip(short type, GameItem gi)
		{
			GameItem.RigLoadResult rr = new GameItem.RigLoadResult();
			yield return AppControl.instance.StartCoroutine(gi.LoadRigData(rr));

			GameItem cur;
			// This is false if the model was destroyed during loading or if a newer Equip replaced
			// this item, so late rigs are discarded.
			bool still_equipped = this != null && equip_items.TryGetValue(type, out cur) && cur == gi;
			foreach (RigData rd in rr.rig_list)
			{
				if (still_equipped == false)
				{
					Destroy(rd.gameObject);
					continue;
				}
				rig_manager.Attach(rd);
			}
			if (still_equipped)
				equip_rigs[type] = rr.rig_list;
		}

		public void Unequip(GameItem gi)
		{
			short type = gi.GetItemType();
			GameItem cur;
			// Matching on ItemUid leaves a different current item of the same type equipped.
			if (equip_items.TryGetValue(type, out cur) && cur.ItemUid == gi.ItemUid)
			{
				equip_items.Remove(type);
				RemoveRigs(type);
			}
		}

		void RemoveRigs(short type)
		{
			List<RigData> list;
			if (!equip_rigs.TryGetValue(type, out list))
				return;

			foreach (RigData rd in list)
			{
				rig_manager.Detach(rd);
				Destroy(rd.gameObject);
			}
			equip_rigs.Remove(type);
		}
	}
}
