/*
 * Keeps the goblin shops keyed by their byte shop_type and attaches purchase records to them.
 * Parse rebuilds the shop map and then passes the bought list to AddBoughtInfo. That order matters
 * because AddBoughtInfo looks up each record's shop by type, and skips with a warning any record
 * whose shop is missing.
 */
using UnityEngine;
using System.Collections.Generic;
using TelteLor.MiniJSON;

namespace GarriNex.SandBox
{
	public class PcGoblinShop : BoxedObject
	{
		public Dictionary<byte, GoblinShop> dic_shop = new Dictionary<byte, GoblinShop>();

		public PcGoblinShop()
		{
		}

		public void Clear()
		{
			dic_shop.Clear();
			revision++;
		}

		public GoblinShop GetShop (byte type)
		{
			GoblinShop gs = null;
			dic_shop.TryGetValue (type, out gs);
			return gs;
		}

		public GoblinShop GetNormalShop() {
			return GetShop( 1 );
		}

		public GoblinShop GetRareShop() {
			return GetShop( 2 );
		}
	
		public void AddBoughtInfo (List<object> _bought_info)
		{
			if (_bought_info == null) {
				Debug.LogError ("_bought_info is null!!");
				return;
			}
		
			foreach(object info in _bought_info) {
				JsonDic json_info = (JsonDic)info;
				GoblinShopBoughtInfo gsInfo = new GoblinShopBoughtInfo ();
				gsInfo.Parse (json_info);
				GoblinShop target_shop = GetShop(gsInfo.shop_type);
				if ( target_shop == null ) {
					Debug.LogWarning("can't find shop - "+gsInfo.shop_type);
					continue;
				}
				target_shop.AddBoughtInfo(gsInfo);
			}

			revision++;
		}
	
		public void Parse (List<object> _goblin_shop, List<object> _bought_info)
		{
			// A null shop list returns before the map is cleared, so the previous shops stay.
			if (_goblin_shop == null) {
				Debug.LogError ("_bought_info is null!!");
				return;
			}

			dic_shop.Clear ();
		
			foreach (object o in _goblin_shop) {
				JsonDic j = (JsonDic)o;
				GoblinShop shop = new GoblinShop ();
				shop.Parse (j);
				// A repeated shop_type throws here.
				dic_shop.Add (shop.shop_type, shop);
			}

			AddBoughtInfo (_bought_info);

			revision++;
		}
	}
}
