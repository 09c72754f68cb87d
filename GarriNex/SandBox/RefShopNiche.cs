/*
 * Holds exchange-rate rows and picks the one that applies to an amount of coin. PostLinkDatas2
 * groups the rows into _gold_data by the pair "coin_type:coin_type_to_pay", sorting each list
 * ascending by basis_amount. GetRefData's binary search relies on that sorting, so it returns null
 * until PostLinkDatas2 has run. StartParse clears only _table_data; the old groups remain until
 * PostLinkDatas2 rebuilds them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TelteLor;

namespace GarriNex.SandBox
{
	public class RefShopNiche : RefDataTable
	{
		public Dictionary<string, RefShopNiche_Record>					_table_data			= new Dictionary<string, RefShopNiche_Record>();
		public Dictionary<string, List<RefShopNiche_Record>>	_gold_data			= new Dictionary<string, List<RefShopNiche_Record>>();

		public RefShopNiche()
		{
		}

		public override void StartParse()
		{
			_table_data.Clear();
		}

		public override RefDataRecord MakeNewRecord( string key )
		{
			RefShopNiche_Record new_record = new RefShopNiche_Record();
			_table_data.Add( key, new_record );
			return new_record;
		}

		/// <summary>
		/// Picks the row with the largest basis_amount not above _remain_gold; an exact match is
		/// used directly, and an amount below every basis uses the smallest row.
		/// </summary>
		public RefShopNiche_Record GetRefData( byte _coin_type, long _remain_gold, byte _coin_type_to_pay  ) 
		{	
			RefShopNiche_Record rr = null;
			List<RefShopNiche_Record> list = null;
			// Uses the same key format as PostLinkDatas2, so type 1 paid with type 2 gives "1:2".
			// An unknown pair returns null.
			string key = _coin_type + ":" + _coin_type_to_pay;

			if ( _gold_data.TryGetValue( key, out list ) )
			{
				RefShopNiche_Record dummy = new RefShopNiche_Record();
				dummy.basis_amount = _remain_gold;

				// Compares basis_amount only. With bases 100, 500 and 1000 and a remain of 700,
				// the search returns ~2, so i becomes 2 and the 500 row is used. A remain of 5000
				// gives ~3 and the 1000 row, and 500 matches index 1 directly. Among equal bases
				// any one may be found.
				int i = list.BinarySearch( dummy );
				if ( 0 > i )
				{
					i = ~i;

					// An amount below every basis uses the first, smallest row.
					if ( i == 0 )
					{
						rr = list[0];
					}
					else
					{
						rr = list[i - 1];
					}
				}
				else
				{
					rr = list[i];
				}
			}

			return rr;
		}

		public byte GetOtherCoinType( byte coin_type )
		{
			// Returns coin_type_to_pay of the first row, in dictionary order, with this coin_type,
			// or 0 when no row has it.
			foreach ( var pair in _table_data )
			{
				if ( pair.Value.coin_type == coin_type )
				{
					return pair.Value.coin_type_to_pay;
				}
			}

			return 0;
		}

		//----------------------------------------------------------------------
		new public Dictionary<string, RefShopNiche_Record> table
		{
			get
			{
				return _table_data;
			}
		}

		public override void PostLinkDatas2()
		{
			_gold_data.Clear();

			foreach ( RefShopNiche_Record rr in _table_data.Values )
			{
				string key = rr.coin_type + ":" + rr.coin_type_to_pay;

				List<RefShopNiche_Record> list = null;
				if ( !_gold_data.TryGetValue( key, out list ) )
				{
					list = new List<RefShopNiche_Record>();
					_gold_data.Add( key, list );
				}

				list.Add( rr );
			}

			foreach ( List<RefShopNiche_Record> list in _gold_data.Values )
			{
				list.Sort();
			}
		}

		public static RefShopNiche GetInstance()
		{
			return (RefShopNiche)RefData.GetInstance().GetRefTableData( "ref_shop_niche" );
		}

		//!--------------------------------------------------------------------------------
		//! class definition
		//!--------------------------------------------------------------------------------
		public class RefShopNiche_Record : RefDataRecord, IComparable	
		{										
			public byte		coin_type; 		/*사용하는 재화타입(캐시:1,메소:2)*/
			public long		basis_amount; 		/*나이치 상품 구매 기준 코인 수량*/
			public byte		coin_type_to_pay; 		/*소모 하는 재화타입(캐시:1,메소:2)*/
			public double	coin_value_per_one; 		/*코인 1개당 상품 갯수*/

			public RefShopNiche_Record()
			{
			}

			/// <summary>
			/// Orders by basis_amount only, with null sorting before any record. This is the order
			/// that list.Sort and BinarySearch depend on.
			/// </summary>
			public int CompareTo( object obj ) {
				if (obj == null) return 1; 

				RefShopNiche_Record other = obj as RefShopNiche_Record; 

				if (basis_amount < other.basis_amount)
				{
					return -1;
				}

				if ( basis_amount == other.basis_amount )
				{
					return 0;
				}

				return 1;
			}
		}
	}
}
