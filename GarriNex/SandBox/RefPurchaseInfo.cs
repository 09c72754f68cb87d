/*
 * Holds in-app purchase entries and resolves a product id to the entry for the running build and
 * store. FindItem matches three fields: build_package_name against AppControl.instance.gameID,
 * platform against the string from GetPlatform, and product_ref_id. GetItemCode, GetPriceString
 * and GetPrice each call FindItem and fall back to a fixed value when nothing matches. GetInstance
 * caches the registry lookup after the first call.
 */
using TelteLor;
using System.Collections.Generic;
using UnityEngine;

namespace GarriNex.SandBox {
	public class RefPurchaseInfo : RefDataTable {
		public static RefPurchaseInfo instance = null;

		public class RefPurchaseInfo_Record : RefDataRecord {
			public int ref_id;
			public string name;
			public string build_package_name;
			public string platform;      // 플랫폼
      public string purchase_key;  // 결제요청 식별자
			public int product_ref_id;
			public double price;
		}

		public Dictionary<string, RefPurchaseInfo_Record> _table_data = new Dictionary<string, RefPurchaseInfo_Record>();

		public RefPurchaseInfo() {
		}

		public override void StartParse() {
			this._table_data.Clear();
		}

		public override RefDataRecord MakeNewRecord(string key) {
			RefPurchaseInfo_Record refRecord = new RefPurchaseInfo_Record();
			this._table_data.Add(key, refRecord);
			return refRecord;
		}

		public static RefPurchaseInfo GetInstance() {
			if (instance == null) {
				instance = (RefPurchaseInfo)RefData.GetInstance().GetRefTableData("ref_purchase_info");
			}

			return instance;
		}

		public RefPurchaseInfo_Record FindItem(int product_ref_id) {
			string platform = this.GetPlatform();
			string buildid = AppControl.instance.gameID;

			// Linear scan on every call. The first matching entry is returned, so any later
			// duplicates are never seen.
			foreach(KeyValuePair<string, RefPurchaseInfo_Record> pair in this._table_data) {
				if (pair.Value.build_package_name == buildid &&
					pair.Value.platform == platform &&
					pair.Value.product_ref_id == product_ref_id)
				{
					return pair.Value;
				}
			}

			// Logged on each failed lookup, so every getter call for an unknown product writes an
			// error.
			Debug.LogError("can't find purchase item : " + buildid + " : " + platform + " : " + product_ref_id);
			return null;
		}

		public string GetPlatform() {
			string result = "none";

			// AppStore maps to "apple", PlayGoogle to "google" and TStore to "tstore"; any other
			// market type also gives "apple". These strings must match the platform column
			// exactly.
			switch(AppControl.instance.GetMarketType()) {
			case MarketType.AppStore:
				result = "apple";
				break;
			case MarketType.PlayGoogle:
				result = "google";
				break;
			case MarketType.TStore:
				result = "tstore";
				break;

			default:
				result = "apple";
				break;
			}

			return result;
		}

		public string GetItemCode(int product_ref_id) {
			RefPurchaseInfo_Record record = this.FindItem(product_ref_id);
			if (record == null) {
				// Store key for the product, or "none" when FindItem finds nothing.
				return "none";
			}

			return record.purchase_key;
		}

		public string GetPriceString(int product_ref_id) {
			// Returned unchanged when the product is not found.
			string result = "$0.99";

			RefPurchaseInfo_Record record = this.FindItem(product_ref_id);
			if (record != null) {
				switch(AppControl.instance.GetMarketType()) {
				case MarketType.AppStore:
					// F2 always shows two decimals, so 0.99 gives "$ 0.99".
					result = string.Format("$ {0}", record.price.ToString("F2"));
					break;
				case MarketType.PlayGoogle:
					// N0 rounds to a whole number and adds group separators from the current
					// culture; 1200 gives "₩1,200" where that separator is a comma.
					result = string.Format("₩{0}", record.price.ToString("N0"));
					break;
				case MarketType.TStore:
					result = string.Format("₩{0}", record.price.ToString("N0"));
					break;

				default:
					result = string.Format("$ {0}", record.price.ToString("F2"));
					break;
				}
			}

			return result;
		}

		public double GetPrice(int product_ref_id) {
			RefPurchaseInfo_Record record = this.FindItem(product_ref_id);
			if (record == null) {
				// 0 on a miss, which callers cannot tell apart from a real price of 0.
				return 0;
			}

			return record.price;
		}
	}
}
