/*
 * Holds the shop package table as records keyed by a composite "product:index" string. StartParse
 * empties the table, then MakeNewRecord adds one empty record per loaded row. GetRefData rebuilds
 * the composite key to fetch a single entry, while GetPackageProductList scans every record to
 * gather all entries of one product.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GarriNex.SandBox
{
	public class RefShopPackage : RefDataTable
	{
		public class RefShopPackage_Record : RefDataRecord
		{
			public int product_ref_id;
		    public int package_index;		    
			public int product_type;
			public int product_target_ref_id;
			public int count;
		}
		/// <summary>
		/// Keys are whatever string the loader passes to MakeNewRecord; GetRefData only finds a
		/// record whose key was written as product_ref_id, a colon, then package_index.
		/// </summary>
		public Dictionary<string, RefShopPackage_Record> _table_data = new Dictionary<string, RefShopPackage_Record>();
		
		public RefShopPackage()
		{
		}
		
		public override void StartParse()
		{
			_table_data.Clear();
		}
		
		public override RefDataRecord MakeNewRecord(string key)
		{
			RefShopPackage_Record new_st_record = new RefShopPackage_Record();
			// Dictionary.Add throws on a key that is already present, so a duplicate row aborts
			// parsing instead of replacing the earlier record.
			_table_data.Add (key, new_st_record);
			return new_st_record;
		}
		
		public RefShopPackage_Record GetRefData(int _product_ref_id, int _package_index)
		{
			RefShopPackage_Record ref_data;
			
			// For product 1001 and package index 2 this builds "1001:2".
			string key_data = _product_ref_id + ":" + _package_index;
			if(_table_data.TryGetValue(key_data, out ref_data) == false)
			{
				Debug.LogError("can't find ref data: " + key_data);
				
				return null;
			}
			
			return ref_data;
		}		

		public List<RefShopPackage_Record> GetPackageProductList(int _product_ref_id)
		{
			List<RefShopPackage_Record> data = new List<RefShopPackage_Record>();

			// Linear scan over all records; an unknown product yields an empty list, never null,
			// and the order follows dictionary enumeration.
			foreach(var record in _table_data)
			{
				if(record.Value.product_ref_id == _product_ref_id)
				{
					data.Add(record.Value);
				}
			}
			
			return data;
		}

		public Dictionary<string, RefShopPackage_Record> table { get { return _table_data; } }
		
		public static RefShopPackage GetInstance()
		{
			// Not cached, so every call goes through the RefData lookup and cast.
			return (RefShopPackage)RefData.GetInstance().GetRefTableData("ref_shop_package");
		}
	}
}
