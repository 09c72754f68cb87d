/*
 * Stores package item rows keyed by an integer id parsed from the row key, and answers two
 * filtered queries by scanning every record: items of one product, and items tied to one event
 * shop id. The table instance is fetched from RefData once and then kept in a static field.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GarriNex.SandBox
{
	public class RefShopPackageItem : RefDataTable
	{
		public class RefShopPackageItem_Record : RefDataRecord
		{
			public int product_ref_id;
		    public int package_item_ref_id;
		    public int req_event_shop_ref_id;		    
			public int product_type;
			public int item_ref_id;
			public int time_service_ref_id;
			public int count;
			public int display_order;
            public string resource;
		}
		
		/// <summary>
		/// Integer keys come from int.Parse in MakeNewRecord, not from any field of the record.
		/// </summary>
		public Dictionary<int, RefShopPackageItem_Record> _table_data = new Dictionary<int, RefShopPackageItem_Record>();
		
		public RefShopPackageItem()
		{
		}
		
		public override void StartParse()
		{
			_table_data.Clear();
		}
		
		public override RefDataRecord MakeNewRecord(string key)
		{
			RefShopPackageItem_Record new_st_record = new RefShopPackageItem_Record();
			// int.Parse throws on a non-numeric key and Add throws on a repeated one, so either
			// stops the load at that row.
			_table_data.Add (int.Parse(key), new_st_record);
			return new_st_record;
		}
		/// <summary>
		/// Filled on the first GetInstance call and returned as is afterwards; nothing in this
		/// class resets it.
		/// </summary>
		public static RefShopPackageItem instance;
		public static RefShopPackageItem GetInstance()
		{
			if(instance == null) instance = (RefShopPackageItem)RefData.GetInstance().GetRefTableData("ref_shop_package_item");
			return instance;
		}
		
		/// <summary>
		/// Collects every record whose product_ref_id matches; returns an empty list when none do.
		/// </summary>
		public List<RefShopPackageItem_Record> GetAddItemList(int product_ref_id)
		{
			List<RefShopPackageItem_Record> list = new List<RefShopPackageItem_Record>();
			
			foreach(var r in _table_data)
			{
				if(r.Value.product_ref_id == product_ref_id)
				{
					list.Add (r.Value);
				}
			}
			
			return list;
		}
		
		/// <summary>
		/// Same scan keyed on req_event_shop_ref_id instead of product, so an item can appear in
		/// both result kinds.
		/// </summary>
		public List<RefShopPackageItem_Record> GetCurrentEventItem(int ref_event_id)
		{
			List<RefShopPackageItem_Record> list = new List<RefShopPackageItem_Record>();
			
			foreach(var r in _table_data)
			{
				if(r.Value.req_event_shop_ref_id == ref_event_id)
				{
					list.Add (r.Value);
				}
			}
			
			return list;
		}
	}
}
