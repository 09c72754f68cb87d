/*
 * Stores a hero count for each hero ref id from server JSON. Parse creates or updates slots and
 * bumps revision once per entry. UpdateHero changes only existing slots, and IsValidSlot is true
 * only when a slot exists with a count above zero.
 */
using UnityEngine;
using System.Collections.Generic;
using TelteLor.MiniJSON;

namespace GarriNex.SandBox
{
	public class UserHeroesSlot : BoxedObject
	{
		public class HeroesSlotInfo
		{
			public int hero_ref_id;
			public int hero_count;
			public void Parse(JsonDic _data)
			{
				this.hero_ref_id = _data.GetInt("hero_ref_id");
				this.hero_count = _data.GetInt("hero_count");
			}
		}

		private Dictionary<int, HeroesSlotInfo> heroes_slot_info = new Dictionary<int, HeroesSlotInfo>();

		public static UserHeroesSlot instance = null;
		public UserHeroesSlot(){ instance = this; }

		public void Clear()
		{
			this.heroes_slot_info.Clear();
		}

		public HeroesSlotInfo GetSlot(int hero_ref_id)
		{
			HeroesSlotInfo slot = null;
			if (heroes_slot_info.TryGetValue(hero_ref_id, out slot))
				return slot;
			
			return null;
		}

		public bool IsValidSlot(int hero_ref_id)
		{
			HeroesSlotInfo slot = GetSlot(hero_ref_id);
			if (slot == null)
				return false;
			return slot.hero_count > 0;
		}

		/// <summary>
		/// heroes_slot_data must not be null, because the foreach would throw; each element must be
		/// a JsonDic.
		/// </summary>
		public void Parse(List<object> heroes_slot_data)
		{
			foreach(var item in heroes_slot_data)
			{
				JsonDic user_data_dic = (JsonDic)item;
				int hero_ref_id = user_data_dic.GetInt("hero_ref_id");

				HeroesSlotInfo slot = null;
				if (this.heroes_slot_info.TryGetValue(hero_ref_id, out slot) == false)
				{
					slot = new HeroesSlotInfo();
					this.heroes_slot_info.Add(hero_ref_id, slot);
				}
				slot.Parse(user_data_dic);
				++revision;
			}
		}

		/// <summary>
		/// An unknown ref id is ignored, so this method cannot create a slot.
		/// </summary>
		public void UpdateHero(int hero_ref_id, int hero_count)
		{
			HeroesSlotInfo slot = GetSlot(hero_ref_id);
			if (slot == null)
				return;

			slot.hero_count = hero_count;
			++revision;
		}
	}
}
