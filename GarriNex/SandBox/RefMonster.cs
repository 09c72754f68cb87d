/*
 * Holds the monster table, filling each monster record field by field from its JSON row. The
 * constructor stores the newest table in a static field. The static GetMonster looks monsters up
 * through that field, which is how RefMap records reach their boss data. Image helpers turn a
 * record's resource and attribute values into title and icon names.
 */
using System.Collections.Generic;
using TelteLor;
using TelteLor.MiniJSON;

namespace GarriNex.SandBox
{
	public class RefMonster : RefDataTable
	{
		public static class Type { public const int AnimalBoss_Summon = 0; }

		public class RefMonster_Record:RefDataRecord
		{
			public sec_int ref_id; //sec_int
			public sec_int group_id; //sec_int
			public sec_int type; //sec_int
			public sec_int class_type; //sec_int
			public sec_int size; //sec_int
			public sec_int level; //sec_int
			public sec_int attribute; //sec_int
			public sec_string resource_title_image; //sec_string
			public sec_string resource; //sec_string
			public sec_int shield; //sec_int
			public sec_int attack_min; //sec_int
			public sec_int attack_max; //sec_int
			/// <summary>
			/// The 100000 default applies only until Parse assigns the field.
			/// </summary>
			public sec_int encoded_stat=100000; //sec_int
			/// <summary>
			/// Exposes encoded_stat as a plain int, through sec_int's conversion to int.
			/// </summary>
			public int hp { get { return encoded_stat; } }
			public sec_double critical_rate; //sec_double
			public sec_double critical_damage_rate; //sec_double
			public sec_int defense; //sec_int
			public sec_double dodge_rate; //sec_double
			public sec_double double_turn_rate; //sec_double
			public sec_int skill_id1; //sec_int
			public sec_int weighted_value1; //sec_int
			public sec_int skill_id2; //sec_int
			public sec_int weighted_value2; //sec_int
			public sec_int skill_id3; //sec_int
			public sec_int weighted_value3; //sec_int
			public sec_int skill_id4; //sec_int
			public sec_int weighted_value4; //sec_int
			public sec_int skill_id5; //sec_int
			public sec_int weighted_value5; //sec_int

			/// <summary>
			/// group_id and class_type are read only when their keys exist, so rows without them
			/// leave the default. Every other field is read without checking for its key.
			/// </summary>
			public override void Parse (JsonDic ref_data_row)
			{
				this.ref_id=ref_data_row.GetInt("ref_id");
				if(ref_data_row.ContainsKey("group_id")) this.group_id=ref_data_row.GetInt("group_id");
				this.type=ref_data_row.GetInt("type");
				if(ref_data_row.ContainsKey("class_type")) this.class_type=ref_data_row.GetInt("class_type");

				this.size=ref_data_row.GetInt("size");
				this.level=ref_data_row.GetInt("level");
				this.attribute=ref_data_row.GetInt("attribute");
				this.resource_title_image=ref_data_row.GetString("resource_title_image");
				this.resource=ref_data_row.GetString("resource");
				this.shield=ref_data_row.GetInt("shield");
				this.attack_min=ref_data_row.GetInt("attack_min");
				this.attack_max=ref_data_row.GetInt("attack_max");
				// The JSON key for this field is produced at run time by EncryptUtil.FromXor.
				this.encoded_stat=ref_data_row.GetInt(EncryptUtil.FromXor("TFU="));
				this.critical_rate=ref_data_row.GetDouble("critical_rate");
				this.critical_damage_rate=ref_data_row.GetDouble("critical_damage_rate");
				this.defense=ref_data_row.GetInt("defense");
				this.dodge_rate=ref_data_row.GetDouble("dodge_rate");
				this.double_turn_rate=ref_data_row.GetDouble("double_turn_rate");
				this.skill_id1=ref_data_row.GetInt("skill_id1");
				this.weighted_value1=ref_data_row.GetInt("weighted_value1");
				this.skill_id2=ref_data_row.GetInt("skill_id2");
				this.weighted_value2=ref_data_row.GetInt("weighted_value2");
				this.skill_id3=ref_data_row.GetInt("skill_id3");
				this.weighted_value3=ref_data_row.GetInt("weighted_value3");
				this.skill_id4=ref_data_row.GetInt("skill_id4");
				this.weighted_value4=ref_data_row.GetInt("weighted_value4");
				this.skill_id5=ref_data_row.GetInt("skill_id5");
				this.weighted_value5=ref_data_row.GetInt("weighted_value5");
			}

			public string _GetTitleImagePath()
			{
				return this.resource_title_image;
			}

			public string _GetTitleImageName()
			{
				return this.resource_title_image;
			}

			/// <summary>
			/// Attributes 1 to 4 map to icon_monster_type01 through 04; for example, 3 gives
			/// icon_monster_type03. Values below 1 or above 4 fall back to the first icon.
			/// </summary>
			public string _GetAttrImageName()
			{
				string[] names=new string[]{"icon_monster_type01","icon_monster_type02","icon_monster_type03","icon_monster_type04" };
				if(this.attribute<1) return names[0];
				if(this.attribute>names.Length) return names[0];
				
				return names[this.attribute-1];
			}
		}

		public Dictionary<int, RefMonster_Record> _table_data=new Dictionary<int, RefMonster_Record>();
		public static RefMonster instance=null;
		/// <summary>
		/// Each construction replaces the static instance, so GetMonster always reads the most
		/// recently created table.
		/// </summary>
		public RefMonster()
		{
			instance=this;
		}

		/// <summary>
		/// Unlike GetMonster, this asks RefData for the ref_monster table on every call.
		/// </summary>
		public static RefMonster GetInstance()
		{
			return (RefMonster)RefData.GetInstance().GetRefTableData("ref_monster");
		}

		public override void StartParse()
		{
			_table_data.Clear();
		}

		/// <summary>
		/// The key must parse as an int. A duplicate key makes Dictionary.Add throw.
		/// </summary>
		public override RefDataRecord MakeNewRecord(string key)
		{
			RefMonster_Record record=new RefMonster_Record();
			_table_data.Add(int.Parse(key), record);
			return record;
		}

		/// <summary>
		/// Returns null both before any table exists and for an unknown id.
		/// </summary>
		public static RefMonster_Record GetMonster(int ref_id)
		{
			if(instance==null) return null;

			RefMonster_Record rec=null;
			if(instance._table_data.TryGetValue(ref_id, out rec)==false) return null;
			return rec;
		}

	}
}
