/*
 * Holds shop products under integer product ids, with costs, display order, resource name and five
 * free-form parameters. Lookups by id log an error when the id is missing. GetSpeedUpItems picks
 * out products of type 30 and sorts them by display order.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelteLor.MiniJSON;
using TelteLor;


namespace GarriNex.SandBox
{
	public class RefContentsShop : RefDataTable
	{
		public Dictionary<int, RefContentsShop_Record> _table_data = new Dictionary<int, RefContentsShop_Record>();

		

		public RefContentsShop()
		{
			
		}


		public override void StartParse ()
		{
			_table_data.Clear ();
		}
		
		public override RefDataRecord MakeNewRecord (string key)
		{
			RefContentsShop_Record n = new RefContentsShop_Record ();
			// The key must parse as an integer, and two rows sharing an id make Add throw.
			_table_data.Add (int.Parse (key), n);
			return n;
		}

		public RefContentsShop_Record GetRefData(int product_ref_id)
		{
			RefContentsShop_Record r = null;
			if (!_table_data.TryGetValue (product_ref_id, out r)) {
				// Logs the missing id before returning null, so callers must still check the
				// result.
				Debug.LogError ("can't find ref data: " + product_ref_id);
				return null;
			}

			return r;
		}


		/// <summary>
		/// Exposes the live dictionary itself; changes made through it change the table.
		/// </summary>
		public Dictionary<int, RefContentsShop_Record> table{
			get{ return _table_data; }
		}


		public List<RefContentsShop_Record> GetSpeedUpItems()
		{
			List<RefContentsShop_Record> list = new List<RefContentsShop_Record>();


			foreach(KeyValuePair<int, RefContentsShop_Record> kv in _table_data)
			{
				// Only the product_type value 30 is matched.
				if(kv.Value.product_type == 30)
				{
					list.Add (kv.Value);
				}
			}

			// Builds a new list on each call. Items with equal display_order may come out in any
			// order, because List.Sort is unstable.
			list.Sort (new Sort_By_Display());

			return list;
		}


		public static RefContentsShop GetInstance()
		{
			return (RefContentsShop)RefData.GetInstance ().GetRefTableData ("ref_contents_shop");
		}


		public class Sort_By_Display : IComparer<RefContentsShop_Record>
		{
			public int Compare(RefContentsShop_Record a, RefContentsShop_Record b)
			{
				// Sorts ascending, so display_order 1 comes before 3.
				if(a.display_order < b.display_order) return -1;
				if(a.display_order > b.display_order) return 1;
				return 0;
			}
			
		}



		public class RefContentsShop_Record : RefDataRecord
		{
			public int product_ref_id;
			public int product_type;
			public int cost_coin;
			public int cost_cash;
			public double cost_real_cash;
			public int display_order;
			public string resource;
			public int time_service_ref_id;

			public string param1;
			public string param2;
			public string param3;
			public string param4;
			public string param5;
			
			public RefContentsShop_Record()
			{
				
			}
		}
		
		
	}
}
