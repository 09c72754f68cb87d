/*
 * Stores acquisition rows under string keys and groups them by evolution_group_id for lookup.
 * MakeNewRecord fills table_data, and PostLinkDatas rebuilds table_data_by_group from it. Get
 * therefore sees a record only after PostLinkDatas has run on the filled data.
 */
using System.Collections.Generic;

using TelteLor;

namespace GarriNex.SandBox
{
    public class RefGuardianAcquisition : RefDataTable
    {
        public class RefGuardianAcquisition_Record : RefDataRecord
        {
			public int evolution_group_id;
			public int type;
        }

		public Dictionary<string, RefGuardianAcquisition_Record>  				table_data = new Dictionary<string, RefGuardianAcquisition_Record>();				
		/// <summary>
		/// Each list holds references to records in table_data, in dictionary enumeration order.
		/// </summary>
		public Dictionary<int, List<RefGuardianAcquisition_Record>> 	    	table_data_by_group = new Dictionary<int, List<RefGuardianAcquisition_Record>>();
		
		public RefGuardianAcquisition()
		{
		}
		

		public static RefGuardianAcquisition GetInstance()
        {
            return RefData.GetInstance().GetRefTableData("ref_guardian_acquisition") as RefGuardianAcquisition;
        }
		
		public override void StartParse()
		{
			// Only table_data is emptied here; table_data_by_group keeps its lists until
			// PostLinkDatas clears and rebuilds it.
			table_data.Clear();			
		}
		
		public override RefDataRecord MakeNewRecord(string key)
		{
			RefGuardianAcquisition_Record new_data = new RefGuardianAcquisition_Record();
			table_data.Add(key, new_data);
			return new_data;
		}
		
		
        public override void PostLinkDatas()
        {
			table_data_by_group.Clear();
        	
            foreach ( RefGuardianAcquisition_Record record in table_data.Values ) {
	            List<RefGuardianAcquisition_Record> by_group = null;
				if (table_data_by_group.TryGetValue(record.evolution_group_id, out by_group) == false){
					by_group = new List<RefGuardianAcquisition_Record>();
					table_data_by_group.Add(record.evolution_group_id, by_group);
				}
				by_group.Add(record);            	
            }
        }		
		
				
		/// <summary>
		/// Returns the group's stored list, or null for a group with no rows.
		/// </summary>
		public List<RefGuardianAcquisition_Record> Get(int evolution_group_id)
		{
			List<RefGuardianAcquisition_Record> find_list = null;
			table_data_by_group.TryGetValue(evolution_group_id, out find_list);
			return find_list;
		}				
	}
}
