/*
 * Keeps per-shop refresh rows keyed by "shop_type:refresh_count" and answers two questions.
 * GetRefData returns the row for a given refresh, and GetRefreshMaxCount returns how many refresh
 * rows a shop type has. Both read the dictionary that StartParse empties and MakeNewRecord fills.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GarriNex.SandBox
{

public class RefGoblinShopRefresh : RefDataTable
{
	public class RefGoblinShopRefresh_Record : RefDataRecord
	{
		public byte shop_type;
		public short refresh_count;
		public byte coin_type;
		public long coin_value;
	}
	public override void StartParse ()
	{
		_table_data.Clear ();
	}

	public Dictionary<string, RefGoblinShopRefresh_Record> _table_data = new Dictionary<string, RefGoblinShopRefresh_Record>();
	public override RefDataRecord MakeNewRecord (string key)
	{
		RefGoblinShopRefresh_Record new_data = new RefGoblinShopRefresh_Record ();
		_table_data.Add (key, new_data);
		return new_data;
	}
	public RefGoblinShopRefresh_Record GetRefData(byte _shop_type, int _refresh_count)
	{
		RefGoblinShopRefresh_Record find_data = null;
		// Shop type 1 and refresh 2 look up "1:2"; a miss logs an error and returns null.
		string find_key = _shop_type + ":" + _refresh_count;
		if ( _table_data.TryGetValue(find_key, out find_data) == false )
		{
			Debug.LogError("can't find ref data: " + find_key);
			return null;
		}
		return find_data;
	}
	
	/// <summary>
	/// Counts matching rows rather than reading refresh_count values, so shop type 1 with keys
	/// "1:1", "1:2" and "1:3" gives 3. The counter is a byte and wraps to 0 past 255 in unchecked
	/// code.
	/// </summary>
	public byte GetRefreshMaxCount(byte shop_type)
	{
		byte max_count = 0;
		
		foreach(KeyValuePair<string, RefGoblinShopRefresh_Record> iter in _table_data)
		{
			if ( iter.Value.shop_type == shop_type )
				++max_count;
		}
		
		return max_count;
	}

	public Dictionary<string, RefGoblinShopRefresh_Record> table
	{
	    	get{ return _table_data; }
	}
	
	//* static functions ==================
	static public RefGoblinShopRefresh GetInstance()
	{
		return RefData.GetInstance().GetRefTableData("ref_goblin_shop_refresh") as RefGoblinShopRefresh;
	}
}

}
