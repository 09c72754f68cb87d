/*
 * Holds premium shop products keyed by an integer product id, with each record filling itself from
 * a JSON row by column name. GetRefData does a direct keyed lookup that logs misses, and
 * FindRefData scans for the first product matching a type and count. BUY_COIN_TYPE gives names to
 * the values stored in coin_type.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GarriNex.SandBox
{
	public class RefShopPremium : RefDataTable
	{
		// coin_type: 0 ruby, 1 gold, 2 event.
		public static class BUY_COIN_TYPE { public const byte RUBY = 0, GOLD = 1, EVENT = 2; }

		public class RefShopPremium_Record : RefDataRecord
		{
			public int product_ref_id;
		    public int product_type;		    
			public int product_target_ref_id;
			public int category;
			public int display_order;
            public string resource;
            public byte event_data;		    
		    public int count;
			public byte coin_type;
			public int price;

            /// <summary>
            /// Reads each column by name from the JSON row; every column except event_data is read
            /// unconditionally.
            /// </summary>
            public override void Parse(TelteLor.MiniJSON.JsonDic ref_data_row)
            {
                product_ref_id = ref_data_row.GetInt("product_ref_id");
                product_type = ref_data_row.GetInt("product_type");
                product_target_ref_id = ref_data_row.GetInt("product_target_ref_id");
                category = ref_data_row.GetInt("category");
                display_order = ref_data_row.GetInt("display_order");
                resource = ref_data_row.GetString("resource");
                // event_data is optional in the row; when the column is absent the field keeps its
                // default of 0.
                if (ref_data_row.ContainsKey("event_data")) event_data = (byte)ref_data_row.GetInt("event_data");
                count = ref_data_row.GetInt("count");
                // The byte casts keep only the low 8 bits in the default unchecked context, so a
                // stored 300 becomes 44.
                coin_type = (byte)ref_data_row.GetInt("coin_type");
                price = ref_data_row.GetInt("price");
            }
		}
		/// <summary>
		/// Keyed by int.Parse of the row key, which is separate from the product_ref_id column read
		/// in Parse.
		/// </summary>
		public Dictionary<int, RefShopPremium_Record> _table_data = new Dictionary<int, RefShopPremium_Record>();
		
		public RefShopPremium()
		{
		}
		
		public override void StartParse()
		{
			_table_data.Clear();
		}
		
		public override RefDataRecord MakeNewRecord(string key)
		{
			RefShopPremium_Record new_st_record = new RefShopPremium_Record();
			// int.Parse throws on a non-numeric key and Add on a repeated one, so either ends the
			// load.
			_table_data.Add (int.Parse(key), new_st_record);
			return new_st_record;
		}
		
		public RefShopPremium_Record GetRefData(int _product_ref_id)
		{
			RefShopPremium_Record ref_data;
			
			// A miss is logged and null is returned, so callers must handle null.
			if(_table_data.TryGetValue(_product_ref_id, out ref_data) == false)
			{
				Debug.LogError("can't find ref data: " + _product_ref_id);
				
				return null;
			}
			
			return ref_data;
		}

		/// <summary>
		/// Returns the first record with both matching product_type and count, or null with no log
		/// when none match.
		/// </summary>
		public RefShopPremium_Record FindRefData(int product_type, int count)
		{
			RefShopPremium_Record ref_data = null;

			// If several records match, which one is returned depends on dictionary enumeration
			// order.
			foreach(var r in _table_data)
			{
				if(r.Value.product_type == product_type && r.Value.count == count)
				{
					ref_data = r.Value;
					break;
				}
			}

			return ref_data;
		}

		public Dictionary<int, RefShopPremium_Record> table { get { return _table_data; } }
		
		public static RefShopPremium GetInstance()
		{
			// Not cached; each call repeats the RefData lookup and cast.
			return (RefShopPremium)RefData.GetInstance().GetRefTableData("ref_shop_premium");
		}
	}
}
