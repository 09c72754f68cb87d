/*
 * Holds purchasable products keyed by an integer id, with each record reading its columns by name
 * from a JSON row. GetRefData looks one product up and logs a miss, while GetCashPackageList scans
 * the whole table for records in category 5. StartParse must empty the table before MakeNewRecord
 * adds rows, since keys may not repeat.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GarriNex.SandBox
{
	public class RefShopPurchase : RefDataTable
	{
		public class RefShopPurchase_Record : RefDataRecord
		{
			public int product_ref_id;
		    public int group_id;		    
			public int count_for_review;
			public string desc_for_review;
			public int category;
			public int display_order;
            public string resource;
			public byte event_data;
            public int count;

            /// <summary>
            /// Every column is read unconditionally except event_data, so a missing required column
            /// depends on what the JSON getters return for absent keys.
            /// </summary>
            public override void Parse(TelteLor.MiniJSON.JsonDic ref_data_row)
            {
                product_ref_id = ref_data_row.GetInt("product_ref_id");
                group_id = ref_data_row.GetInt("group_id");
                count_for_review = ref_data_row.GetInt("count_for_review");
                desc_for_review = ref_data_row.GetString("desc_for_review");
                category = ref_data_row.GetInt("category");
                display_order = ref_data_row.GetInt("display_order");
                resource = ref_data_row.GetString("resource");
                // When the row has no event_data column the field stays at its default of 0.
                if (ref_data_row.ContainsKey("event_data")) event_data = (byte)ref_data_row.GetInt("event_data");
                count = ref_data_row.GetInt("count");
            }
		}
		
		/// <summary>
		/// Keys are int.Parse of the row key, not the product_ref_id column.
		/// </summary>
		public Dictionary<int, RefShopPurchase_Record> _table_data = new Dictionary<int, RefShopPurchase_Record>();
		
		public RefShopPurchase()
		{
		}
		
		public override void StartParse()
		{
			_table_data.Clear();
		}
		
		public override RefDataRecord MakeNewRecord(string key)
		{
			RefShopPurchase_Record new_st_record = new RefShopPurchase_Record();
			// A non-numeric key makes int.Parse throw; a repeated one makes Add throw.
			_table_data.Add (int.Parse(key), new_st_record);
			return new_st_record;
		}
		
		public RefShopPurchase_Record GetRefData(int _product_ref_id)
		{
			RefShopPurchase_Record ref_data;
			
			// Logs the missing id and returns null instead of throwing.
			if(_table_data.TryGetValue(_product_ref_id, out ref_data) == false)
			{
				Debug.LogError("can't find ref data: " + _product_ref_id);
				
				return null;
			}
			
			return ref_data;
		}

		public List<RefShopPurchase_Record> GetCashPackageList()
		{
			List<RefShopPurchase_Record> data = new List<RefShopPurchase_Record>();

			// Full scan on every call; the result is a new list in dictionary enumeration order,
			// empty if no record matches.
			foreach(var record in _table_data)
			{
				// Only records whose category is exactly 5 are included.
				if(record.Value.category == 5)
				{
					data.Add(record.Value);
				}
			}

			return data;
		}

		public Dictionary<int, RefShopPurchase_Record> table { get { return _table_data; } }
		
		public static RefShopPurchase GetInstance()
		{
			// Not cached, so each call goes through RefData again.
			return (RefShopPurchase)RefData.GetInstance().GetRefTableData("ref_shop_purchase");
		}
	}
}
