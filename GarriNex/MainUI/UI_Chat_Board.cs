/*
 * Keeps a scrolling list of chat lines, each spawned from a per-type prefab and capped at
 * chat_string_count. It follows the newest line unless the reader has scrolled away; in that case
 * an alarm fades in and fades out a second later.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GarriNex.MainUI
{
public class UI_Chat_Board : TelteLor.UI.ScrollBoardControl
{
	public UI_Chat_Item[]	source_item;
	public int				chat_string_count;
	public Transform		item_pivot;
	public TelteLor.UI.AlphaFader chat_alram;
	
	List<UI_Chat_Item> item_list = new List<UI_Chat_Item>();
	
	public float auto_move_distance = 0.2f;

	protected virtual UI_Chat_Item MakeNewItem(byte speech_type)
	{
		// speech_type indexes source_item, so message type constants double as prefab indices.
		GameObject go = TelteLor.Scene.Pool.Spawn(source_item[speech_type].transform).gameObject;
		go.gameObject.SetActive(true);
		
		TelteLor.Scene.ChildAttachData.AttachToParent(scroll_root, go);
		UI_Chat_Item item = go.GetComponent<UI_Chat_Item>();
		item.owner = this;
		
		return item;
	}
	
	public override void Start()
	{
		base.Start();
		chat_alram.gameObject.SetActive(false);
		chat_alram.SetCallback(gameObject);
	}
	
	public void AddItem(byte message_type, string user_name, string str_text, byte char_class = 0, int guardian_ref_id = 0, string account_id = null, string account_type = null)
	{
		UI_Chat_Item item = MakeNewItem(message_type);

		bool is_myself = false;
		// Unlisted types get an item created and listed but never set up.
		switch (message_type)
		{
		case UI_Chat_Item.CHAT_ME:
			item.Setup(str_text, string.Empty, char_class, 0, account_id, account_type);
			is_myself = true;
			break;
		case UI_Chat_Item.CHAT_OTHERS:
			item.Setup(str_text, user_name, char_class, 0, account_id, account_type);
			break;
		case UI_Chat_Item.CHAT_NOTICE:
			item.Setup(str_text, string.Empty, 0, guardian_ref_id, account_id, account_type);
			break;
		case UI_Chat_Item.CHAT_SUMMMONED_GUARDIAN:
			item.Setup(str_text, string.Empty, 0, guardian_ref_id, account_id, account_type);
			break;
		case UI_Chat_Item.CHAT_SYSTEM:
			item.Setup(str_text, string.Empty, 0, guardian_ref_id, account_id, account_type);
			break;
		}
		
		item_list.Add(item);
		// The oldest line is removed when the count exceeds chat_string_count; for example, with a
		// limit of 50 the 51st line removes the first.
		if (item_list.Count > chat_string_count)
		{
			UI_Chat_Item remove_item = item_list[0];
			item_list.RemoveAt(0);
			Destroy(remove_item.gameObject);
		}
		
		items = item_list.ToArray();

		// If the second-to-last line is more than auto_move_distance from item_pivot, the reader
		// has scrolled away. The view is then left in place and the alarm is shown. Own messages
		// and boards with up to 3 lines always follow the bottom.
		if(is_myself == false && items.Length > 3 && Vector3.Distance(item_pivot.position, items[items.Length - 2].transform.position) > auto_move_distance)
		{
			this.force_scroll_to_item = null;
			RearrangeNow();
			ShowAlram();
		}
		else
		{
			this.force_scroll_to_item = item;
			this.force_scroll_to_bottom = true;
			RearrangeNow();
		}
		

		TelteLor.UI.Clipper.Setup_R(scroll_root.gameObject, this.clipper);

		// An inactive board snaps straight to the scroll target instead of animating.
		if (gameObject.activeInHierarchy == false)
		{
			this.smooth_scroll = false;
			scroll_root.localPosition = new Vector3(scroll_root.localPosition.x, this.smooth_scroll_target, scroll_root.localPosition.z);
		}
	}
	
	public override void RemoveAllItems()
	{
		if (items != null)
		{
			foreach (var item in items)
			{
				TelteLor.Scene.Pool.Despawn(item.transform);
			}
			items = null;
			item_list.Clear();
			PostBuildItemList();
		}
	}
	
	public virtual void OnShow()
	{
		if (scroll_root != null && clipper != null)
		{
			TelteLor.UI.Clipper.Setup_R(scroll_root.gameObject, this.clipper);
		}
	}

	float chat_alram_out_time = 0f;
	public override void Update()
	{
		base.Update();

		// A zero chat_alram_out_time means no fade-out is pending.
		if(chat_alram_out_time != 0f && Time.time > chat_alram_out_time)
		{
			chat_alram_out_time = 0f;
			chat_alram.FadeOut();
		}
	}
	
	public void Init()
	{
		foreach (var item in source_item)
		{
			HideItem(item.transform);
		}
	}

	public void ShowAlram()
	{
		chat_alram.gameObject.SetActive(true);
		chat_alram.FadeIn();
		
		// Each new call resets the fade-out to one second from now.
		chat_alram_out_time = Time.time + 1.0f;
	}

	public void OnFadeEnd(bool is_fade_out)
	{
		if (is_fade_out)
		{
			// Deactivates the alarm only after a fade-out, not after a fade-in.
			chat_alram.gameObject.SetActive(false);
		}
	}
}
}
