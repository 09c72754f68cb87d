/*
 * Holds the detail panel for a friend row. Setup returns earlier attribute rows to the pool and
 * shows the loading state. Each fade-in end starts LoadDetail with a fresh index. Attribute rows
 * are pooled copies of attr_source, stacked downward under attr_root.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelteLor;
using TelteLor.UI;
using TelteLor.Scene;

namespace GarriNex.MainUI
{
	public class UI_Party_Friend_Desc : AlphaFader
	{
		public Transform loading;
		public Transform item_root;

		public TextLabel attack;
		public TextLabel chd;
		public TextLabel chc;

		public FrameBoard board;

		public Transform attr_root;
		public UI_Party_Friend_Desc_AttrItem attr_source;

		[HideInInspector]
		public UI_Party_Friend_Item item;

		int cur_loading_index;

		public void Setup(UI_Party_Friend_Item i)
		{
			// The template is moved out of attr_root and hidden, so the despawn loop below never
			// returns it to the pool.
			attr_source.transform.parent = transform;
			attr_source.gameObject.SetActive(false);

			// Children are collected first so the despawn loop does not walk attr_root while it
			// changes.
			List<Transform> spawned = new List<Transform>();
			foreach (Transform t in attr_root)
			{
				spawned.Add(t);
			}
			
			foreach (Transform t in spawned)
			{
				Pool.Despawn(t);
			}

			item = i;

			loading.gameObject.SetActive(true);
			item_root.gameObject.SetActive(false);
		}

		public void OnFadeEnd(bool is_fade_out)
		{
			if (!is_fade_out)
			{
				cur_loading_index++;
				StartCoroutine(LoadDetail(cur_loading_index));
			}
		}

		IEnumerator LoadDetail(int index)
		{
			yield break;
		}

		UI_Party_Friend_Desc_AttrItem NewAttrItem(int index, int attr_type, long value)
		{
			
			var new_item = Pool.Spawn(attr_source.transform);
			
			var new_item_script = new_item.GetComponent<UI_Party_Friend_Desc_AttrItem>();
			
			ChildAttachData.AttachToParent(attr_root, new_item);
			
			
			// Rows stack downward; for example, index 2 with height 0.4 sits at y = -0.8.
			new_item.localPosition = new Vector3(0, - index * new_item_script.height);
			
			new_item_script.Setup(attr_type, value);
			
			return new_item_script;
		}

		public float GetHeight()
		{
			// The board's height scaled by its y scale, plus 0.01; for example, size.y 2 at scale
			// 0.5 gives 1.01.
			return board.size.y * board.transform.localScale.y + 0.01f;
		}

		public void UpdateButton()
		{
		}
	}
}
