/*
 * Looks up configuration values by name, each stored as a sec_string. Callers read a value as text
 * or parse it into a double, int or float. Every reader returns a default when the name is
 * missing: an empty string, 0 or 0.0f.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
using TelteLor.MiniJSON;
using TelteLor;

namespace GarriNex.SandBox
{
	public class RefConfig : RefDataTable
	{
		public Dictionary<string, RefConfig_Record> _table_data = new Dictionary<string, RefConfig_Record>();


		public RefConfig()
		{

		}


		public override void StartParse ()
		{
			_table_data.Clear ();
		}
		

		public override RefDataRecord MakeNewRecord (string key)
		{
			RefConfig_Record n = new RefConfig_Record ();
			_table_data.Add (key, n);
			return n;
		}



		public static RefConfig GetInstance()
		{
			return (RefConfig)RefData.GetInstance ().GetRefTableData ("ref_config");
		}



		public string GetString(string name)
		{
			RefConfig_Record r = null;
			if (!_table_data.TryGetValue (name, out r)) {
				// A missing name gives string.Empty rather than null.
				return string.Empty;
			}

			// The explicit cast turns the stored sec_string back into a plain string.
			return (string)r.value;
		}



		public int GetInt(string name)
		{
			// The cast truncates toward zero: a stored "2.9" gives 2, and "-2.9" gives -2.
			return (int)GetDouble (name);
		}



		/// <summary>
		/// A missing name gives 0. double.Parse throws on non-numeric text and uses the invariant
		/// culture's decimal separator.
		/// </summary>
		public double GetDouble(string name)
		{
			RefConfig_Record r = null;
			if (!_table_data.TryGetValue (name, out r)) {
				return 0;
			}

			return double.Parse ((string)r.value, CultureInfo.InvariantCulture);
		}


		public float GetFloat(string name)
		{
			RefConfig_Record r = null;
			if (!_table_data.TryGetValue (name, out r)) {
				return 0.0f;
			}
			
			// Parses the text directly instead of going through GetDouble, using the invariant
			// culture, so "1.5" reads as 1.5 whatever the device locale.
			return float.Parse ((string)r.value, CultureInfo.InvariantCulture);
		}


		public class RefConfig_Record : RefDataRecord
		{
			public sec_string value;

			public RefConfig_Record()
			{

			}
			
			public override void Parse (JsonDic ref_data_row)
			{
				// Only the "value" column of the row is read.
				this.value = ref_data_row.GetString( "value");
			}
			
		}


	}
}
