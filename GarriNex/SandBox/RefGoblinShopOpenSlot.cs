/*
 * Holds the rows that say what must be met before a slot in a shop opens, keyed by a string.
 * StartParse empties the dictionary, and MakeNewRecord registers a blank record under its key and
 * returns it to be filled. GetRefData rebuilds the key from the shop type and slot index to find a
 * record.
 */
using UnityEngine;
using System.Collections.Generic;
namespace GarriNex.SandBox
{

public class RefGoblinShopOpenSlot : RefDataTable
{
	public class RefGoblinShopOpenSlot_Record : RefDataRecord
	{
		public byte shop_type;
		public short slot_index;
		public byte requirement_type;
		public long requirement_value;
		
	}
	public override void StartParse ()
	{
		_table_data.Clear ();
	}

	public Dictionary<string, RefGoblinShopOpenSlot_Record> _table_data = new Dictionary<string, RefGoblinShopOpenSlot_Record>();
	public override RefDataRecord MakeNewRecord (string key)
	{
		RefGoblinShopOpenSlot_Record new_data = new RefGoblinShopOpenSlot_Record ();
		_table_data.Add (key, new_data);
		return new_data;
	}
	public RefGoblinShopOpenSlot_Record GetRefData(byte _shop_type, short _slot_index)
	{
		RefGoblinShopOpenSlot_Record find_data = null;
		// Shop type 2 and slot 5 build the key "2:5", so stored keys must use the same
		// "shop_type:slot_index" form; a miss logs an error and returns null.
		string find_key = _shop_type + ":" + _slot_index;
		if ( _table_data.TryGetValue(find_key, out find_data) == false )
		{
			Debug.LogError("can't find ref data: " + find_key);
			return null;
		}
		return find_data;
	}
	public Dictionary<string, RefGoblinShopOpenSlot_Record> table
	{
	    	get{ return _table_data; }
	}
	
	//* static functions ==================
	static public RefGoblinShopOpenSlot GetInstance()
	{
		return RefData.GetInstance().GetRefTableData("ref_goblin_shop_open_slot") as RefGoblinShopOpenSlot;
	}
}

}
