/*
 * Holds per-level player stats, one record per row key, with each record filling its own fields
 * from a JSON row in Parse. The constructor stores the object in the static instance field, and
 * GetInstance returns that field. So GetInstance gives null until a RefPcLevel has been built, and
 * afterwards the most recently built one.
 */
using TelteLor;
using System.Collections.Generic;
using UnityEngine;
using TelteLor.MiniJSON;

namespace GarriNex.SandBox {
	public class RefPcLevel : RefDataTable {
		public static RefPcLevel instance = null;

		public class RefPcLevel_Record : RefDataRecord {
			public short level;
			public int exp;
			public int class_type;
			public int min_attack;
			public int max_attack;
			public int hp;
			public double critical_rate;
			public double critical_damage_rate;
			public int defense;
			public double dodge_rate;
			public int max_energy;
			public int max_rp;
			public int passive_skill_point;
			public double victim_level_var;
			public int gain_gold;
			public int guardian_cost;

			/// <summary>
			/// Reads each column by name from the row. level is narrowed to short, so values
			/// outside -32768..32767 wrap in the default unchecked context. The hp column name
			/// comes from EncryptUtil.FromXor instead of a literal.
			/// </summary>
			public override void Parse(JsonDic ref_data_row) {
				this.level = (short)ref_data_row.GetInt("level");
				this.exp = ref_data_row.GetInt("exp");
				this.class_type = ref_data_row.GetInt("class_type");
				this.min_attack = ref_data_row.GetInt("min_attack");
				this.max_attack = ref_data_row.GetInt("max_attack");
				this.hp = ref_data_row.GetInt(EncryptUtil.FromXor("TFU="));
				this.critical_rate = ref_data_row.GetDouble("critical_rate");
				this.critical_damage_rate = ref_data_row.GetDouble("critical_damage_rate");
				this.defense = ref_data_row.GetInt("defense");
				this.dodge_rate = ref_data_row.GetDouble("dodge_rate");
				this.max_energy = ref_data_row.GetInt("max_energy");
				this.max_rp = ref_data_row.GetInt("max_rp");
				this.passive_skill_point = ref_data_row.GetInt("passive_skill_point");
				this.victim_level_var = ref_data_row.GetDouble("victim_level_var");
				this.gain_gold = ref_data_row.GetInt("gain_gold");
				this.guardian_cost = ref_data_row.GetInt("guardian_cost");
			}
		}

		/// <summary>
		/// Keyed by the raw row key string; nothing here parses it or indexes by level.
		/// </summary>
		public Dictionary<string, RefPcLevel_Record> _table_data = new Dictionary<string, RefPcLevel_Record>();

		public RefPcLevel() {
			RefPcLevel.instance = this;
		}

		public override void StartParse() {
			this._table_data.Clear();
		}

		public override RefDataRecord MakeNewRecord(string key) {
			RefPcLevel_Record refRecord = new RefPcLevel_Record();
			// Throws on a duplicate key; StartParse clears the dictionary so a reload does not hit
			// that.
			this._table_data.Add(key, refRecord);
			return refRecord;
		}

		public static RefPcLevel GetInstance() {
			return instance;
		}
	}
}
