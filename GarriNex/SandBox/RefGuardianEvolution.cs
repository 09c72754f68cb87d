/*
 * Holds evolution recipes keyed by integer ref_id: up to four material ref ids with their counts,
 * and the resulting guardian ref id. StartParse clears the map, and MakeNewRecord parses the key
 * with int.Parse and adds a blank recipe. GetEvolutionInfo returns the recipe, or null.
 */
using System.Collections.Generic;

using TelteLor;

namespace GarriNex.SandBox
{
	public class RefGuardianEvolution : RefDataTable
	{
		public class RefGuardianEvolution_Record : RefDataRecord
		{
			//[ref table]
			public int				ref_id;
			/// <summary>
			/// Each material id pairs with the count on the same line; the four pairs are separate
			/// fields, not a list.
			/// </summary>
			public int 				mat_ref_id_1; 				public int mat_count_1;
			public int				mat_ref_id_2; 				public int mat_count_2;
			public int				mat_ref_id_3; 				public int mat_count_3;
			public int				mat_ref_id_4; 				public int mat_count_4;
			public int 				result_guardian_ref_id;
			
			//[client data]
			public int 				gold;
		}
		

		public Dictionary<int, RefGuardianEvolution_Record> _table_data = 
			new Dictionary<int, RefGuardianEvolution_Record>();

		public RefGuardianEvolution()	{	}
		
		public static RefGuardianEvolution GetInstance() {
			return RefData.GetInstance().GetRefTableData("ref_guardian_evolution") as RefGuardianEvolution;
		}
		
		public override void StartParse() {
			_table_data.Clear();
		}
		
		public override RefDataRecord MakeNewRecord(string key) {
			RefGuardianEvolution_Record new_data = new RefGuardianEvolution_Record();
			// int.Parse throws on a non-numeric key; Add throws on a repeated ref_id.
			_table_data.Add(int.Parse(key), new_data);
			return new_data;
		}
		
		
		public RefGuardianEvolution_Record GetEvolutionInfo(int ref_id)
		{
			RefGuardianEvolution_Record found = null;
			if ( _table_data.TryGetValue(ref_id, out found) == false )
				return null;

			return found;
		}		
		
	}

}
