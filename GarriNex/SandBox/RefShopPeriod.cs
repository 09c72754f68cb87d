/*
 * Keeps the time windows of shop products, one record per product and period index under a
 * "product:index" key. GetRefData fetches a single window by rebuilding that key, and
 * GetConditionList gathers all windows of one product by scanning the whole table. StartParse must
 * run before rows are added, since it empties the dictionary that MakeNewRecord fills.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GarriNex.SandBox
{
	public class RefShopPeriod : RefDataTable
	{
		public class RefShopPeriod_Record : RefDataRecord
		{
			public int product_ref_id;
		    public int period_index;		    
			public int every_day_begin_hour;
			public int every_day_end_hour;
			public int every_week_begin_day_of_week;
			public int every_week_end_day_of_week;
			public int every_month_begin_day_of_month;
			public int every_month_end_day_of_month;
			public int every_year_begin_month;
			public int every_year_end_month;
			/// <summary>
			/// start_time and end_time are kept as the raw strings from the row; nothing here
			/// parses them.
			/// </summary>
			public string start_time;
			public string end_time;
		}
		/// <summary>
		/// Lookups in GetRefData succeed only if the loader's key matches the product_ref_id,
		/// colon, period_index form.
		/// </summary>
		public Dictionary<string, RefShopPeriod_Record> _table_data = new Dictionary<string, RefShopPeriod_Record>();
		
		public RefShopPeriod()
		{
		}
		
		public override void StartParse()
		{
			_table_data.Clear();
		}
		
		public override RefDataRecord MakeNewRecord(string key)
		{
			RefShopPeriod_Record new_st_record = new RefShopPeriod_Record();
			// A duplicate key makes Dictionary.Add throw, ending the load at that row.
			_table_data.Add (key, new_st_record);
			return new_st_record;
		}
		
		public RefShopPeriod_Record GetRefData(int _product_ref_id, int _period_index)
		{
			RefShopPeriod_Record ref_data;
			
			// Product 2005 with period index 0 gives the key "2005:0".
			string key_data = _product_ref_id + ":" + _period_index;
			if(_table_data.TryGetValue(key_data, out ref_data) == false)
			{
				// A miss is logged as an error and answered with null, so callers must check the
				// result.
				Debug.LogError("can't find ref data: " + key_data);
				
				return null;
			}
			
			return ref_data;
		}
		
		public List<RefShopPeriod_Record> GetConditionList(int _product_ref_id)
		{
			List<RefShopPeriod_Record> data = new List<RefShopPeriod_Record>();
			
			// Order of the returned windows follows dictionary enumeration; a product with no rows
			// gives an empty list.
			foreach(var record in _table_data)
			{
				if(record.Value.product_ref_id == _product_ref_id)
				{
					data.Add(record.Value);
				}
			}
			
			return data;
		}

		public Dictionary<string, RefShopPeriod_Record> table { get { return _table_data; } }
		
		public static RefShopPeriod GetInstance()
		{
			return (RefShopPeriod)RefData.GetInstance().GetRefTableData("ref_shop_period");
		}
	}
}
