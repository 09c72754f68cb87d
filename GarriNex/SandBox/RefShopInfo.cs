/*
 * Holds shop products keyed by product id and caches the table in a static field the first time
 * GetInstance runs. The cache is filled only when null and never cleared here, so it keeps the
 * first table object fetched. Queries scan every row: by class for a character price, by item or
 * item type for IsShopItem, and by group for the non-cash list.
 */
using System;
using System.Collections.Generic;
using TelteLor;


namespace GarriNex.SandBox
{
	public class RefShopInfo : RefDataTable
	{
		//------------------------------------------------------------------------------------------------------------------------
		public static RefShopInfo	instance;

		public Dictionary<int, RefShopInfo_Record>	_table_data		= new Dictionary<int, RefShopInfo_Record>();

		//------------------------------------------------------------------------------------------------------------------------
		public RefShopInfo()
		{
		}

		public override void StartParse()
		{
			_table_data.Clear();
		}

		public override RefDataRecord MakeNewRecord( string key )
		{
			RefShopInfo_Record new_record = new RefShopInfo_Record();
			// int.Parse throws on a non-numeric key, and a repeated id throws from Dictionary.Add.
			_table_data.Add( int.Parse(key), new_record );
			return new_record;
		}

		public static RefShopInfo GetInstance()
		{
			if ( instance == null )
			{
				instance = (RefShopInfo)RefData.GetInstance().GetRefTableData( "ref_shop_info" );
			}

			return instance;
		}

		/// <summary>
		/// Returns cost_cash of the first row, in dictionary order, whose product_type equals
		/// class_type, and throws when none matches. It reads the cached instance rather than this
		/// object.
		/// </summary>
		public int GetCharacterPrice( int class_type )
		{
			foreach ( var pair in GetInstance()._table_data )
			{
				//1.class type: 1(나이트), 2(메이지), 3(부스터)
				if ( class_type == pair.Value.product_type )
				{
					return pair.Value.cost_cash;
				}
			}

			throw new Exception( "invalid character type" );
		}

		/// <summary>
		/// True if any product sells this exact item or an item of the same RefItems type. Rows
		/// whose item is missing from RefItems are skipped. When the queried item itself is
		/// unknown, only an exact id match counts.
		/// </summary>
		public bool IsShopItem( int item_ref_id )
		{
			RefItems.RefItems_Record fri = RefItems.GetRefItem( item_ref_id );

			foreach ( KeyValuePair<int, RefShopInfo_Record> pair in _table_data )
			{
				RefItems.RefItems_Record rri = RefItems.GetRefItem( pair.Value.item_ref_id );
				if ( rri == null )
					continue;

				if ( pair.Value.item_ref_id == item_ref_id || ( fri != null && rri.type == fri.type ) )
					return true;
			}

			return false;
		}

		public List<RefShopInfo_Record> GetNonDefaultShopList()
		{
			List<RefShopInfo_Record> list = new List<RefShopInfo_Record>();
			foreach ( KeyValuePair<int, RefShopInfo_Record> pair in _table_data )
			{
				// Rows in the CASH group are left out; every other group is kept in dictionary
				// order.
				if ( pair.Value.group_id != (int)(ShopManager.ShopType.CASH) )
					list.Add( pair.Value );
			}

			return list;
		}

		/// <summary>
		/// Null when the product id has no row.
		/// </summary>
		public RefShopInfo_Record GetShopRefData( int product_id )
		{
			if ( _table_data.ContainsKey(product_id) == true )
				return _table_data[product_id];

			return null;
		}

		//!--------------------------------------------------------------------------------
		//! class definition
		//!--------------------------------------------------------------------------------
		public class RefShopInfo_Record : RefDataRecord	
		{										
			public int		group_id; 		/*상점 NO*/
			public int		product_ref_id; 		/*상품 아이디 - Key*/
			public int		item_ref_id; 		/*아이템 아이디*/
			public int		time_service_ref_id;
			public int		product_type;  	/* 상품 종류 - 10: 재료, 20: 소모품(포션거리), 30: 소지품(ITEM 내 인벤토리에 추가되는 아이템), 40: 장비(RUNE 내 인벤토리에 추가되는 장비), 50: 캐릭터 구매 */
			public int		count_for_review; 		/*정식 오픈 구매 개수*/
			public string	desc_for_review; 		/*활동 유저를 위한 아이템 설명*/
			public int		category; 		/*상점 카테고리 - 10:전체,20:강화 재료,30:강화 재료,40:장신구,41:룬,50,60,70*/
			public int		display_order; 		/*상점 노출 순서*/
			public string	resource; 		/*고정 이미지 - 50만인 경우에만 사용하도록 한다*/
			public int		count; 		/*갯수*/
			public int		cost_coin; 		/*판매 가격 (코인)*/
			public int		cost_cash; 		/*판매 가격 (캐쉬)*/

			public RefShopInfo_Record()
			{
			}
		}
	}
}
