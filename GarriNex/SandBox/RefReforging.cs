using System.Collections.Generic;
using TelteLor;


namespace GarriNex.SandBox
{
	/// <summary>
	/// Reforging cost rows keyed by their raw string key; a duplicate key throws on Add.
	/// </summary>
	public class RefReforging : RefDataTable
	{
		public Dictionary<string, RefReforging_Record>	_table_data			= new Dictionary<string, RefReforging_Record>();

		public RefReforging()
		{
		}

		public override void StartParse()
		{
			_table_data.Clear();
		}

		public override RefDataRecord MakeNewRecord( string key )
		{
			RefReforging_Record new_record = new RefReforging_Record();
			_table_data.Add( key, new_record );
			return new_record;
		}

		public static RefReforging GetInstance()
		{
			return (RefReforging)RefData.GetInstance().GetRefTableData( "ref_reforging" );
		}

		public class RefReforging_Record : RefDataRecord	
		{										
			/// <summary>
			/// The listed values skip 2, so season ids need not be contiguous.
			/// </summary>
			public int		season_id; 		/*
															B1 : 0
															B2 : 1
															B3 : 3
															B4 : 4
															
															가. 무조건 랜덤
															나. 등급별 몇 확률로 랜덤
															다. 경험치 자판기
															라. 돈 땅땅
															*/
			public int		item_grade; 		/*아이템 등급
															Common 	: 0
															Magic	: 1
															Rare	: 2
															Epic	: 3
															Legend	: 4
															Myth	: 5
															Idea	: 6*/
			public int		cost_cash; 		/*갱신 캐쉬 비율 (100%)*/
		}
	}
}
