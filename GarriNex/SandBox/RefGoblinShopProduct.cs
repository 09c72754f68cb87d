/*
 * Stores shop product rows keyed by a string and serves them either singly, by a "group_id:index"
 * key, or as one group's list ordered by slot. Records enter only through MakeNewRecord after
 * StartParse has emptied the dictionary. GetDisplayList scans every stored record for the
 * requested group and sorts the matches with Compare_ForDisplay.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace GarriNex.SandBox
{

public class RefGoblinShopProduct : RefDataTable
{
	public class RefGoblinShopProduct_Record : RefDataRecord
	{
		public int group_id;
		public short slot_index;
		public byte product_type;
		public int product_id;
		public int count;
		public byte normal_coin_type;
		public double normal_price_percent;
		public byte sale_coin_type;
		public double sale_price_percent;
	}
	public override void StartParse ()
	{
		_table_data.Clear ();
	}
	
	public Dictionary<string, RefGoblinShopProduct_Record> _table_data = new Dictionary<string, RefGoblinShopProduct_Record>();
	public override RefDataRecord MakeNewRecord (string key)
	{
		RefGoblinShopProduct_Record new_data = new RefGoblinShopProduct_Record ();
		_table_data.Add (key, new_data);
		return new_data;
	}
	public RefGoblinShopProduct_Record GetRefData(int _group_id, short _product_index)
	{
		RefGoblinShopProduct_Record find_data = null;
		// Group 7 and index 3 give the key "7:3", which hits only if MakeNewRecord received keys
		// in that same form; a miss logs an error and returns null.
		string find_key = _group_id + ":" + _product_index;
		if ( _table_data.TryGetValue(find_key, out find_data) == false )
		{
			Debug.LogError("can't find ref data: " + find_key);
			return null;
		}
		return find_data;
	}
	
	/// <summary>
	/// Every record in the table is visited, so cost grows with the whole table; an unknown group
	/// yields an empty list, never null.
	/// </summary>
	public List<RefGoblinShopProduct_Record> GetDisplayList(int group_id)
	{
		List<RefGoblinShopProduct_Record> shop_products = new List<RefGoblinShopProduct_Record>();
		
		foreach(RefGoblinShopProduct_Record record in _table_data.Values)
		{
			if ( record.group_id != group_id ) continue;
			
			shop_products.Add(record);
		}
		
		// sort the products by slot index in ascending order
		shop_products.Sort( new Compare_ForDisplay() );
		
		return shop_products;
	}

	/// <summary>
	/// Orders by slot_index alone; List.Sort is not stable, so records sharing a slot index come
	/// back in no fixed order.
	/// </summary>
	public class Compare_ForDisplay : IComparer<RefGoblinShopProduct_Record>
	{
		public int Compare(RefGoblinShopProduct_Record a, RefGoblinShopProduct_Record b)
		{
			if ( a.slot_index < b.slot_index )
				return -1;
			else if ( a.slot_index > b.slot_index )
				return 1;
			
			return 0;
		}
	}

	public Dictionary<string, RefGoblinShopProduct_Record> table
	{
	    	get{ return _table_data; }
	}
	
	//* static functions ==================
	static public RefGoblinShopProduct GetInstance()
	{
		return RefData.GetInstance().GetRefTableData("ref_goblin_shop_product") as RefGoblinShopProduct;
	}
}	//* end of class RefGoblinShopProduct

}	//* end of namespace
