/*
 * Reference table of named balance numbers. Each row key gets a record in the main table; keys
 * containing "gdn_grow" or "gdn_reinforce" are also indexed by the integer after that prefix,
 * giving numbered lookups for guardian growth and reinforcement. The getters return 0 for an
 * unknown key.
 */
using System;
using System.Collections.Generic;
using TelteLor;
using MiniJSON = TelteLor.MiniJSON;

namespace GarriNex.SandBox
{
	public class RefBalance : RefDataTable 
	{
		public class RefBalance_Record : RefDataRecord 
		{
			// table column
			public sec_double value;

			override public void Parse(MiniJSON.JsonDic ref_data_row)
			{
				value = ref_data_row.GetDouble("value");
			}
		}
		
		public Dictionary<string, RefBalance_Record> _table_data = new Dictionary<string, RefBalance_Record>();
		public Dictionary<int, RefBalance_Record> _table_data_gdn_grow = new Dictionary<int, RefBalance_Record>();
		public Dictionary<int, RefBalance_Record> _table_data_gdn_reinforce = new Dictionary<int, RefBalance_Record>();
		
		public RefBalance()
		{
			
		}
		
		public override void StartParse()
		{
			_table_data.Clear();
			_table_data_gdn_grow.Clear();
			_table_data_gdn_reinforce.Clear();
		}
		
		public override RefDataRecord MakeNewRecord(string key)
		{
			RefBalance_Record rd = new RefBalance_Record();
			
			_table_data.Add(key, rd);
			
			// Example: "gdn_grow12" is also stored under 12. The suffix is cut at the prefix
			// length, so the prefix must begin the key and the rest must be digits, or
			// Convert.ToInt32 throws.
			if(key.Contains("gdn_grow"))
			{
				int prefix_length = "gdn_grow".Length;
				_table_data_gdn_grow.Add(Convert.ToInt32(key.Substring(prefix_length, key.Length - prefix_length)), rd);
			}
			else if(key.Contains("gdn_reinforce"))
			{
				int prefix_length = "gdn_reinforce".Length;
				_table_data_gdn_reinforce.Add(Convert.ToInt32(key.Substring(prefix_length, key.Length - prefix_length)), rd);
			}

			return rd;			
		}

		public static RefBalance GetInstance()
		{
			return (RefBalance)RefData.GetInstance().GetRefTableData("ref_balance");
		}

		// access method
		public double Get(string name)
		{
			RefBalance_Record found = null;	
			if( _table_data.TryGetValue(name, out found) == false )
			{
				// A missing name yields 0, which cannot be told apart from a stored 0.
				return 0;
			}			
			
			return found.value;
		}
		
		public double GetGuardianGrow(int grow)
		{
			RefBalance_Record found = null;	
			if( _table_data_gdn_grow.TryGetValue(grow, out found) == false )
			{
				return 0;
			}			
			
			return found.value;
		}
		
		public double GetGuardianReinforce(int g)
		{
			RefBalance_Record found = null;	
			if( _table_data_gdn_reinforce.TryGetValue(g, out found) == false )
			{
				return 0;
			}			
			
			return found.value;
		}		
	}
}
