/*
 * Holds per-product purchase limits keyed by product id parsed from the row key. GetRefData and
 * SeekRefData do the same lookup. The first logs an error through Unity's Debug.LogError on a
 * miss, while the second returns null silently, so SeekRefData suits callers for whom a missing
 * row is normal.
 */
using UnityEngine;
using System.Collections.Generic;
using TelteLor;

namespace GarriNex.SandBox
{
	public class RefShopBoughtCondition : RefDataTable
	{
		public Dictionary<int, RefShopBoughtCondition_Record>	_table_data				= new Dictionary<int, RefShopBoughtCondition_Record>();

		public RefShopBoughtCondition()
		{
		}

		public override void StartParse()
		{
			_table_data.Clear();
		}

		public override RefDataRecord MakeNewRecord( string key )
		{
			RefShopBoughtCondition_Record new_record = new RefShopBoughtCondition_Record();
			// int.Parse throws on a non-numeric key, and a repeated id throws from Dictionary.Add.
			_table_data.Add( int.Parse( key ), new_record );
			return new_record;
		}

		public RefShopBoughtCondition_Record GetRefData( int _product_ref_id ) 
		{
			RefShopBoughtCondition_Record rr = null;
			if ( !_table_data.TryGetValue( _product_ref_id, out rr ) )
			{
				UnityEngine.Debug.LogError( "can't find ref data: " + _product_ref_id );
				return null;
			}

			return rr;
		}

		public RefShopBoughtCondition_Record SeekRefData( int _product_ref_id ) 
		{
			RefShopBoughtCondition_Record rr = null;
			if ( !_table_data.TryGetValue( _product_ref_id, out rr ) )
			{
				return null;
			}

			return rr;
		}

		//----------------------------------------------------------------------
		new public Dictionary<int, RefShopBoughtCondition_Record> table
		{
			// The new modifier hides any inherited member named table. Code holding this object as
			// RefDataTable does not see this typed dictionary.
			get
			{
				return _table_data;
			}
		}

		public static RefShopBoughtCondition GetInstance()
		{
			return (RefShopBoughtCondition)RefData.GetInstance().GetRefTableData( "ref_shop_bought_condition" );
		}

		//!--------------------------------------------------------------------------------
		//! class definition
		//!--------------------------------------------------------------------------------
		public class RefShopBoughtCondition_Record : RefDataRecord	
		{										
			public int		product_ref_id; 		/*상품 아이디 - Key*/
			public int		available_count; 		/*구매 가능 수량*/
			public string	reset_bought_count_in; 		/*초기화 주기*/
			public int		reset_bought_count_value; 		
			public int		cool_time_min; 		/*구매 쿨타임(분단위)*/

			public RefShopBoughtCondition_Record()
			{
			}
		}
	}
}
