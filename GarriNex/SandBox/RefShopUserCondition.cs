/*
 * Keeps per-product user conditions, one record per product and condition index under a
 * "product:index" key. GetRefData rebuilds that key for a single lookup and logs misses, while
 * GetConditionList scans all records for one product. The table is emptied by StartParse and
 * refilled through MakeNewRecord.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GarriNex.SandBox
{
	public class RefShopUserCondition : RefDataTable
	{
		public class RefShopUserCondition_Record : RefDataRecord
		{
			public int product_ref_id;
		    public int condition_index;		    
			public int condition_type;
			public int condition_data;
		}
		/// <summary>
		/// GetRefData finds a record only when the loader's key has the form product_ref_id, colon,
		/// condition_index.
		/// </summary>
		public Dictionary<string, RefShopUserCondition_Record> _table_data = new Dictionary<string, RefShopUserCondition_Record>();
		
		public RefShopUserCondition()
		{
		}
		
		public override void StartParse()
		{
			_table_data.Clear();
		}
		
		public override RefDataRecord MakeNewRecord(string key)
		{
			RefShopUserCondition_Record new_st_record = new RefShopUserCondition_Record();
			// Dictionary.Add throws on a duplicate key, so the same condition key cannot load
			// twice.
			_table_data.Add (key, new_st_record);
			return new_st_record;
		}
		
		public RefShopUserCondition_Record GetRefData(int _product_ref_id, int _condition_index)
		{
			RefShopUserCondition_Record ref_data;
			
			// Product 3002 with condition index 1 gives "3002:1".
			string key_data = _product_ref_id + ":" + _condition_index;
			if(_table_data.TryGetValue(key_data, out ref_data) == false)
			{
				Debug.LogError("can't find ref data: " + key_data);
				
				return null;
			}
			
			return ref_data;
		}		

		public List<RefShopUserCondition_Record> GetConditionList(int _product_ref_id)
		{
			List<RefShopUserCondition_Record> data = new List<RefShopUserCondition_Record>();

			// Linear scan; returns an empty list when the product has no conditions, in dictionary
			// enumeration order.
			foreach(var record in _table_data)
			{
				if(record.Value.product_ref_id == _product_ref_id)
				{
					data.Add(record.Value);
				}
			}
			
			return data;
		}
		
		public Dictionary<string, RefShopUserCondition_Record> table { get { return _table_data; } }
		
		public static RefShopUserCondition GetInstance()
		{
			return (RefShopUserCondition)RefData.GetInstance().GetRefTableData("ref_shop_user_condition");
		}
	}
}
