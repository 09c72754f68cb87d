/*
 * Models one inventory item: it holds server-supplied state such as unique id, count, experience
 * and enchant progress, and it loads the matching item-table record whenever the reference id is
 * set. The item is filled through one of three Parse overloads: from a server JSON dictionary,
 * from a bare reference id and count, or by copying another item. The Parse overloads derive base
 * stats from the table record, and the JSON overload also adds a separate enchant bonus for each
 * stat. Nearly every setter bumps the inherited revision counter. Most query methods read the
 * cached record, so RefId must be set first. Attached socket items are other GameItem instances
 * kept per slot, and option queries recurse into them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using TelteLor;
using TelteLor.Scene;
using TelteLor.UI;
using MiniJSON = TelteLor.MiniJSON;

namespace GarriNex.SandBox
{
    /// <summary>
    /// Wraps a table record plus per-instance state. Values stored in sec_ fields go through
    /// implicit conversions in both directions, so the public properties read and write plain
    /// numbers.
    /// </summary>
    public class GameItem : BoxedObject
    {
        /// <summary>
        /// Keyed by each option's option_index. Stays null until the JSON parse finds an options
        /// array or CheckGoblinShopOptionInfo creates it, so every reader null-checks it.
        /// </summary>
        private Dictionary<int, GameItemOption> _item_options = null;
        
        /// <summary>
        /// Zero marks an item without a server identity. Parse(int, int) always assigns it, and
        /// ParseAttachmentItem skips entries whose uid is zero.
        /// </summary>
        private sec_long            _item_uid = 0;

        
        private sec_int             _ref_id = 0;
        private sec_int             _count = 0;

        /// <summary>
        /// Stored as a long, but the JSON parse reads it with GetInt, so values above int range are
        /// not carried over from the server dictionary.
        /// </summary>
        private sec_long            _exp = 0;
        private sec_int             _enchanted_count = 0; 
        private sec_int             _max_enchantable_level = 0;
        private sec_int             _enchanted_level = 0;

        /// <summary>
        /// Base stats copied from the table's "_max" columns by the Parse overloads.
        /// GetDefaultParam adds each one to its enchant bonus counterpart below.
        /// </summary>
        private sec_int             _min_attack = 0;
        private sec_int             _max_attack = 0;
        private sec_int             _defense = 0;
        private sec_int             _hp = 0;
        private sec_double          _dodge_rate = 0;
        private sec_double          _critical_rate = 0;
        private sec_double          _critical_damage_rate = 0;
        private sec_double          _double_turn_rate = 0;
        private sec_int             _guardian_attack = 0;
        private sec_int             _guardian_shield = 0;

        /// <summary>
        /// Enchant bonus parts, computed only by the JSON parse from RefEnchantAdditionalData rates
        /// times EnchantedLevel. The rate and double-turn bonus fields are never computed in this
        /// class, and none of these fields is reset when the rate record is missing.
        /// </summary>
        private sec_int             _min_attack3 = 0;
        private sec_int             _max_attack3 = 0;
        private sec_int             _defense3 = 0;
        private sec_int             _hp3= 0;
        private sec_double          _dodge_rate3 = 0;
        private sec_double          _critical_rate3 = 0;
        private sec_double          _critical_damage_rate3 = 0;
        private sec_double          _double_turn_rate3 = 0;
        private sec_int             _guardian_attack3 = 0;
        private sec_int             _guardian_shield3 = 0;

        private bool                _ref_item_only;
        private int                 _display_id;

        /// <summary>
        /// Maps socket slot id to the attached item. A null value marks a slot that exists but is
        /// empty. The JSON parse fills it, and AddAttachmentItem and RemoveAttachmentItem change
        /// it.
        /// </summary>
        private Dictionary<short, GameItem>     _attachment_slot = new Dictionary<short, GameItem>();
        /// <summary>
        /// Set to true for items built from the server's "_items" list during attachment parsing.
        /// Its setter, unlike the stat setters, does not bump revision.
        /// </summary>
        private bool _confirmed_item;

        /// <summary>
        /// Table record loaded by the RefId setter. Almost every getter dereferences it without a
        /// check, so those calls throw until a valid RefId has been assigned.
        /// </summary>
        private RefItems.RefItems_Record _ref_item_data;
        private RefGoblinShopProduct.RefGoblinShopProduct_Record _ref_goblin_shop_data;

        /// <summary>
        /// Only assigned when the "item_time" patch is active and the JSON carries "_items_time".
        /// Otherwise it keeps whatever an earlier parse left, or stays null.
        /// </summary>
        private GameItemTime _game_item_time;

        /// <summary>
        /// Fallback texture name, returned whenever an item has no record, its icon field is the
        /// "none" sentinel, or its class has no icon.
        /// </summary>
        public static string no_icon = "no_icon";

        public int RefId
        {
            get { return _ref_id;}
            // The lookup runs on every assignment, so setting RefId is what loads the table
            // record. The out argument is always written, so a failed lookup also replaces any
            // earlier record. On failure the error is logged and revision stays unchanged.
            set {
                _ref_id = value;
                RefItems items = (RefItems)RefData.GetInstance().GetRefTableData("ref_items");
                if (false == items._table_data.TryGetValue(_ref_id, out _ref_item_data)) {
                    Debug.LogError("reference data is invalid! : ref_id - " + _ref_id + ", item_uid - " + ItemUid);
                    return;
                }
                ++revision;
            }
        }

        public long ItemUid { 
            get { return _item_uid; }
            set {
                _item_uid = value;
                ++revision;
            }
        }

      
        public int Count
        {
            get {return _count;}
            set {
                _count = value;
                ++revision;
            }
        }

        public long Exp {
            get { return _exp; }
            set {
                _exp = value;
                ++revision;
            }
        }

        public int EnchantedLevel
        {
            get { return _enchanted_level;}
            set {
                _enchanted_level = value;
                ++revision;
            }
        }

        public int EnchantedCount
        {
            get { return _enchanted_count;}
            set {
                _enchanted_count = value;
                ++revision;
            }
        }

        public int MaxEnchantableLevel
        {
            get { return _max_enchantable_level; }
            set
            {
                _max_enchantable_level = value;
                ++revision;
            }
        }

        public int MinAttack
        {
            get { return _min_attack; }
            set
            {
                _min_attack = value;
                ++revision;
            }
        }

        public int MaxAttack
        {
            get { return _max_attack; }
            set
            {
                _max_attack = value;
                ++revision;
            }
        }

        public int Defense
        {
            get { return _defense; }
            set
            {
                _defense = value;
                ++revision;
            }
        }

        public int Hp
        {
            get { return _hp; }
            set
            {
                _hp = value;
                ++revision;
            }
        }

        public double DodgeRate
        {
            get { return _dodge_rate; }
            set
            {
                _dodge_rate = value;
                ++revision;
            }
        }

        public double CriticalRate
        {
            get { return _critical_rate; }
            set
            {
                _critical_rate = value;
                ++revision;
            }
        }

        public double CriticalDamageRate
        {
            get { return _critical_damage_rate; }
            set
            {
                _critical_damage_rate = value;
                ++revision;
            }
        }

        public double DoubleTurnRate
        {
            get { return _double_turn_rate; }
            set
            {
                _double_turn_rate = value;
                ++revision;
            }
        }

        public int GuardianAttack
        {
            get { return _guardian_attack; }
            set
            {
                _guardian_attack = value;
                ++revision;
            }
        }

        public int GuardianShield
        {
            get { return _guardian_shield; }
            set
            {
                _guardian_shield = value;
                ++revision;
            }
        }

        public int MinAttack3
        {
            get { return _min_attack3; }
            set
            {
                _min_attack3 = value;
                ++revision;
            }
        }

        public int MaxAttack3
        {
            get { return _max_attack3; }
            set
            {
                _max_attack3 = value;
                ++revision;
            }
        }

        public int Defense3
        {
            get { return _defense3; }
            set
            {
                _defense3 = value;
                ++revision;
            }
        }

        public int Hp3
        {
            get { return _hp3; }
            set
            {
                _hp3 = value;
                ++revision;
            }
        }

        public double DodgeRate3
        {
            get { return _dodge_rate3; }
            set
            {
                _dodge_rate3 = value;
                ++revision;
            }
        }

        public double CriticalRate3
        {
            get { return _critical_rate3; }
            set
            {
                _critical_rate3 = value;
                ++revision;
            }
        }

        public double CriticalDamageRate3
        {
            get { return _critical_damage_rate3; }
            set
            {
                _critical_damage_rate3 = value;
                ++revision;
            }
        }

        public double DoubleTurnRate3
        {
            get { return _double_turn_rate3; }
            set
            {
                _double_turn_rate3 = value;
                ++revision;
            }
        }

        public int GuardianAttack3
        {
            get { return _guardian_attack3; }
            set
            {
                _guardian_attack3 = value;
                ++revision;
            }
        }

        public int GuardianShield3
        {
            get { return _guardian_shield3; }
            set
            {
                _guardian_shield3 = value;
                ++revision;
            }
        }

        public bool RefItemOnly
        {
            get { return _ref_item_only; }
            set
            {
                _ref_item_only = value;
                ++revision;
            }
        }

        public int DisplayId
        {
            get { return _display_id; }
            set
            {
                _display_id = value;
                ++revision;
            }
        }

        /// <summary>
        /// Plain flag with no revision bump, so observers of revision won't see it change.
        /// </summary>
        public bool ConfirmedItem
        {
            get { return _confirmed_item; }
            set
            {
                _confirmed_item = value;
            }
        }

        /// <summary>
        /// The setter stores the given reference as is. After Parse(GameItem, int) two items share
        /// one dictionary, so an option added or cleared through one shows up in both.
        /// </summary>
        public Dictionary<int, GameItemOption> ItemOptions
        {
            get { return _item_options; }
            set
            {
                _item_options = value;
            }
        }

        public RefGoblinShopProduct.RefGoblinShopProduct_Record ShopProductData
        {
            get { return _ref_goblin_shop_data; }
            set
            {
                _ref_goblin_shop_data = value;
            }
        }

        /// <summary>
        /// Builds an item from the table alone. The uid is zero, and only max attack, HP and the
        /// guardian attack and shield stats are taken from the record. Other stats, enchant state
        /// and the bonus fields keep their previous values.
        /// </summary>
        public void Parse(int ref_id, int count)
        {
            ItemUid = 0;

            RefId = ref_id;
            Count = count;

            // Reloads the record through RefItems.GetRefItem, which replaces the record the RefId
            // setter just looked up.
            _ref_item_data = RefItems.GetRefItem(ref_id);

            MaxAttack = _ref_item_data.max_attack_max;
            Hp = _ref_item_data.hp_max;
            GuardianAttack = _ref_item_data.guardian_attack;
            GuardianShield = _ref_item_data.guardian_shield;

            // The composite key joins season and grade with a colon; season 3 and grade 4 give
            // "3:4". If no row matches, MaxEnchantableLevel keeps its previous value.
            string season_grade = _ref_item_data.season_id.ToString() + ":" + _ref_item_data.grade.ToString();
            RefMaxEnchantableLevel.RefMaxEnchantableLevel_Record ref_record;
            if (RefMaxEnchantableLevel.GetInstance()._table_data.TryGetValue(season_grade, out ref_record))
            {
                MaxEnchantableLevel = ref_record.max_enchantable_level;
            }

            ++revision;
        }

        /// <summary>
        /// Main server path. It reads the identity and enchant fields, rebuilds options and socket
        /// attachments, optionally reads timing data, then derives base stats and enchant bonuses.
        /// The order matters: RefId must load the record before the stat block reads it, and
        /// EnchantedLevel must be set before the bonuses are multiplied by it.
        /// </summary>
        public void Parse(MiniJSON.JsonDic dic)
        {
            if (dic == null)
            {
                Debug.LogError("item dic is null");
                return;
            }

            ItemUid = dic.GetLong("item_uid");
            RefId = dic.GetInt("ref_id");
            Count = dic.GetInt("count");
            Exp = dic.GetInt("exp");
            EnchantedLevel = dic.GetInt("enchanted_level");
            EnchantedCount = dic.GetInt("enchanted_count");
            MaxEnchantableLevel = dic.GetInt("max_enchantable_level");

            // When the options array is absent, the existing options are kept untouched. When it
            // is present, they are cleared and rebuilt.
            List<object> item_options = dic.GetArray("_items_option");
            if (item_options != null)
            {
                if (_item_options == null)
                {
                    _item_options = new Dictionary<int, GameItemOption>();
                }
                else
                {
                    _item_options.Clear();
                }
                foreach (object i in item_options)
                {
                    GameItemOption one_option = new GameItemOption();
                    one_option.Parse((MiniJSON.JsonDic)i);
                    // Dictionary.Add throws ArgumentException if two options share an
                    // option_index, which aborts the rest of the parse.
                    _item_options.Add((int)one_option.option_index, one_option);
                }
            }

            // Each attached item is parsed recursively with this same method from its own
            // dictionary, so attachments get their own stats and options.
            ParseAttachmentItem(dic);

            if (true == VersionConfig.IsPatchApplied("item_time"))
            {
                MiniJSON.JsonDic items_time = dic.GetDic("_items_time");
                if (null != items_time)
                {
                    _game_item_time = new GameItemTime();
                    _game_item_time.Parse(items_time);
                }

            }

            // Stats always come from the record's maximum columns, never from the JSON. Every
            // parse therefore resets them to table values for the current ref id.
            MinAttack = _ref_item_data.min_attack_max;
            MaxAttack = _ref_item_data.max_attack_max;
            Defense = _ref_item_data.defense_max;
            Hp = _ref_item_data.hp_max;
            DodgeRate = _ref_item_data.dodge_rate_max;
            CriticalRate = _ref_item_data.critical_rate_max;
            CriticalDamageRate = _ref_item_data.critical_damage_rate_max;
            DoubleTurnRate = _ref_item_data.double_turn_rate_max;
            GuardianAttack = _ref_item_data.guardian_attack;
            GuardianShield = _ref_item_data.guardian_shield;

            // Bonus = rate × EnchantedLevel, truncated toward zero by the int cast, and only for
            // stats whose base is positive. Example: rate 12.5 at level 4 gives 50, and rate 2.5
            // at level 3 gives 7. A zero base attack gives a zero attack bonus.
            RefEnchantAdditionalData.RefEnchantAdditionalData_Record ref_data = RefEnchantAdditionalData.GetInstance().Get(_ref_item_data);
            if (null != ref_data)
            {
                MinAttack3 = (int)(0 < MinAttack ? ref_data.increase_rate_attack_max * EnchantedLevel : 0);
                MaxAttack3 = (int)(0 < MaxAttack ? ref_data.increase_rate_attack_max * EnchantedLevel : 0);
                Defense3 = (int)(0 < Defense ? ref_data.increase_rate_defense * EnchantedLevel : 0);
                Hp3 = (int)(0 < Hp ? ref_data.increase_rate_hp * EnchantedLevel : 0);
                GuardianAttack3 = (int)(0 < GuardianAttack ? ref_data.increase_rate_guardian_attack * EnchantedLevel : 0);
                GuardianShield3 = (int)(0 < GuardianShield ? ref_data.increase_rate_guardian_shield * EnchantedLevel : 0);
            }

            ++revision;
        }

        /// <summary>
        /// Copies identity and count from another item and reloads the table record from its ref
        /// id. The options dictionary is shared rather than copied. Exp, enchant level and the
        /// bonus fields are not taken from the source.
        /// </summary>
        public void Parse(GameItem gi, int count)
        {
            ItemUid = gi.ItemUid;

            Count = count;
            RefId = gi.RefId;
            ItemOptions = gi.ItemOptions;

            MaxAttack = _ref_item_data.max_attack_max;
            Hp = _ref_item_data.hp_max;
            GuardianAttack = _ref_item_data.guardian_attack;
            GuardianShield = _ref_item_data.guardian_shield;

            string season_grade = _ref_item_data.season_id.ToString() + ":" + _ref_item_data.grade.ToString();
            RefMaxEnchantableLevel.RefMaxEnchantableLevel_Record ref_record;
            if (RefMaxEnchantableLevel.GetInstance()._table_data.TryGetValue(season_grade, out ref_record))
            {
                MaxEnchantableLevel = ref_record.max_enchantable_level;
            }

            ++revision;
        }

        /// <summary>
        /// Needs both "_items" (the candidate attachments) and "_items_attachment" (slot
        /// assignments). If either is missing, the slots are left as they were.
        /// </summary>
        private void ParseAttachmentItem(MiniJSON.JsonDic dic)
        {
            List<object> items_attachment = dic.GetArray("_items_attachment");
            List<object> items = dic.GetArray("_items");
            if (items_attachment != null && items != null)
            {
                // Index of the attachable items by uid, so each slot entry can be resolved in
                // constant time. A duplicate uid in "_items" makes Add throw.
                Dictionary<long /*item_uid*/, GameItem> uid2item = new Dictionary<long, GameItem>();
                foreach (object o in items)
                {
                    MiniJSON.JsonDic jitem = (MiniJSON.JsonDic)o;
                    long item_uid = jitem.GetLong("item_uid");
                    if (0 == item_uid)
                    {
                        continue;
                    }
                    GameItem gi = new GameItem();
                    gi.Parse(jitem);
                    gi.ConfirmedItem = true;
                    uid2item.Add(gi.ItemUid, gi);
                }

                foreach (object o in items_attachment)
                {
                    MiniJSON.JsonDic item_slot = (MiniJSON.JsonDic)o;
                    // slot_id is truncated to short by the cast. Since AddAttachmentItem replaces
                    // entries, a repeated slot id keeps its last entry.
                    short slot_id = (short)item_slot.GetInt("slot_id");
                    long attachment_item_uid = item_slot.GetLong("attachment_item_uid");
                    GameItem attachment_item = null;

                    // A zero uid means the slot is empty and is stored with a null item. A nonzero
                    // uid missing from the index is logged and the slot is skipped entirely.
                    if (0 != attachment_item_uid && false == uid2item.TryGetValue(attachment_item_uid, out attachment_item))
                    {
                        Debug.LogError("can't find item!! item_uid : " + attachment_item_uid);
                        continue;
                    }

                    AddAttachmentItem(slot_id, attachment_item);
                }
            }
        }

        /// <summary>
        /// Synthesizes options for a shop preview from table data, using a hand-built JSON
        /// dictionary that GameItemOption.Parse reads like server data. The fixed-option records
        /// for the group and slot take priority. The rune main option is only used when the record
        /// lookup returns null.
        /// </summary>
        public void CheckGoblinShopOptionInfo( int group_id, short slot_index )
        {
            List<RefItemsFixedOption.RefItemsFixedOption_Record> records = RefItemsFixedOption.GetInstance().GetGoblinShopItemData(group_id, slot_index);
            if (null != records)
            {
                foreach (RefItemsFixedOption.RefItemsFixedOption_Record r in records)
                {
                    if (r.item_ref_id == RefId)
                    {
                        if (null == _item_options)
                        {
                            _item_options = new Dictionary<int, GameItemOption>();

                        }
                        GameItemOption one_option = new GameItemOption();
                        // Numbers are stored as doubles to match the numeric form that the JSON
                        // dictionaries in this class carry. The uid and change count are zero
                        // because a preview has no server instance.
                        MiniJSON.JsonDic dic = new MiniJSON.JsonDic();
                        dic.Add("item_uid", (double)0);
                        dic.Add("option_index", (double)r.option_index);
                        dic.Add("option_type", (double)r.option_type);
                        dic.Add("option_value", (double)r.option_value);
                        dic.Add("change_count", (double)0);
                        // Enchant-type options start inactive (status 0) and every other type
                        // starts active (status 1), which decides whether GetItemOptions counts
                        // them.
                        if (r.option_type == (int)BattleItemOption.Type.Enchant)
                        {
                            dic.Add("activation_status", (double)0);
                        }
                        else
                        {
                            dic.Add("activation_status", (double)1);
                        }
                        one_option.Parse(dic);
                        // Add throws on a repeated option_index, so calling this twice on an item
                        // whose options were not cleared fails on the first duplicate.
                        _item_options.Add((int)one_option.option_index, one_option);
                    }
                }
            }
            else if (GetItemType() == (int)ItemType.RUNE)
            {       
                // Rune main options always use index 1 and are built with the same activation rule
                // as the fixed options above.
                RefRuneAssignMainOption.RefRuneAssignMainOption_Record main_opt = RefRuneAssignMainOption.GetInstance().Get(RefId);
                if (null != main_opt)
                {
                    if (null == _item_options)
                    {
                        _item_options = new Dictionary<int, GameItemOption>();

                    }
                    GameItemOption one_option = new GameItemOption();
                    MiniJSON.JsonDic dic = new MiniJSON.JsonDic();
                    dic.Add("item_uid", (double)0);
                    dic.Add("option_index", (double)1);
                    dic.Add("option_type", (double)main_opt.option_type);
                    dic.Add("option_value", (double)main_opt.option_value);
                    dic.Add("change_count", (double)0);
                    if (main_opt.option_type == (int)BattleItemOption.Type.Enchant)
                    {
                        dic.Add("activation_status", (double)0);
                    }
                    else
                    {
                        dic.Add("activation_status", (double)1);
                    }
                    one_option.Parse(dic);
                    _item_options.Add((int)one_option.option_index, one_option);
                }
            }
        }

        // 최소한 한개 이상의 옵션이 열려 있다면 true를 반환
        public bool IsOpenSocketSlot()
        {
            // Counts slot keys, not attached items. A slot emptied by RemoveAttachmentItem still
            // holds a null entry, so it keeps this returning true.
            if (null != _attachment_slot && 0 < _attachment_slot.Count)
            {
                return true;    
            }
            return false;
        }

        public RefItems.RefItems_Record GetRefItem()
        {
            return _ref_item_data;
        }

        /// <summary>
        /// Static form of GetIconTexturePath for callers that have only a record. A null record or
        /// the "none" sentinel both give no_icon.
        /// </summary>
        public static string GetIconTexture(RefItems.RefItems_Record _ref_item_data)
        {
            if (null == _ref_item_data || _ref_item_data.item_icon == "none")
            {
                return no_icon;
            }
            return _ref_item_data.item_icon;
        }

        /// <summary>
        /// Maps the record's available_class to an icon name. Any class outside the four handled
        /// ones falls back to no_icon.
        /// </summary>
        public static string GetEquipClassTexture(RefItems.RefItems_Record _ref_item_data)
        {
            if (null == _ref_item_data)
            {
                return no_icon;
            }

            string icon_class = no_icon;
            switch (_ref_item_data.available_class)
            {
                case (int)ItemClass.ALL:
                    icon_class = "icon_all";
                    break;
                case (int)ItemClass.WARRIOR:
                    icon_class = "icon_warrior";
                    break;
                case (int)ItemClass.SORCERESS:
                    icon_class = "icon_sorceress";
                    break;
                case (int)ItemClass.ARCHER:
                    icon_class = "icon_archer";
                    break;
                default:
                    break;
            }

            return icon_class;
        }

        /// <summary>
        /// ItemClass.ALL is not handled here, so all-class items get an empty string, as do unknown
        /// values.
        /// </summary>
        public static string GetEquipClassName(byte item_class)
        {
            switch (item_class)
            {
                case (int)ItemClass.WARRIOR:
                    return MultiLangTable.GetString("CHA_CREATE_WARRIOR");
                case (int)ItemClass.ARCHER:
                    return MultiLangTable.GetString("CHA_CREATE_ARCHER");
                case (int)ItemClass.SORCERESS:
                    return MultiLangTable.GetString("CHA_CREATE_SORCERESS");
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// WEAPON_LEFT uses the sub-armor label. Types not listed, including the other armor slots,
        /// get an empty string.
        /// </summary>
        public static string GetEquipCategoryName(short item_type)
        {
            switch (item_type)
            {
                case (int)ItemType.WEAPON:
                    return MultiLangTable.GetString("ITEM_CATEGORY_WEAPON");
                case (int)ItemType.WEAPON_LEFT:
                    return MultiLangTable.GetString("ITEM_CATEGORY_ARMOR_SUB");
                case (int)ItemType.ARMOR_HEAD:
                    return MultiLangTable.GetString("ITEM_CATEGORY_ARMOR_HEAD");
                case (int)ItemType.ARMOR_BODY:
                    return MultiLangTable.GetString("ITEM_CATEGORY_ARMOR_BODY");
                case (int)ItemType.ACCESSORY:
                    return MultiLangTable.GetString("ITEM_CATEGORY_ACCESSORY_1");
                case (int)ItemType.RING:
                    return MultiLangTable.GetString("ITEM_CATEGORY_ACCESSORY_2");
                default:
                    return string.Empty;
            }
        }

        public string GetIconTexturePath()
        {
            if (null == _ref_item_data || _ref_item_data.item_icon == "none")
            {
                return no_icon;
            }
            return _ref_item_data.item_icon;
        }

        public string GetEquipClassTexture()
        {
            return GetEquipClassTexture(_ref_item_data);
        }

        /// <summary>
        /// The grade indexes the array directly. Grade 0 gives an empty name, 1 to 4 give the board
        /// names, and any other value throws IndexOutOfRangeException.
        /// </summary>
        public static string GetGradeTexture_Board(int grade)
        {
            string[] dic_grade = {
                "", 
                "item_board_normal",
		        "item_board_rare",
		        "item_board_unique",
		        "item_board_legend"
            };
            return dic_grade[grade];
        }

        /// <summary>
        /// Same indexing rule as GetGradeTexture_Board(int): grades 0 to 4 are valid and anything
        /// else throws.
        /// </summary>
        public static string GetGradeTexture_Light(int grade)
        {
            string[] dic_grade = {
                "", 
                "item_light_board_normal",
		        "item_light_board_rare",
		        "item_light_board_unique",
		        "item_light_board_legend"
            };
            return dic_grade[grade];
        }

        /// <summary>
        /// Runes always show the normal board whatever their grade. When the "guardian_evolve"
        /// patch is active, evolution ingredients do too. Every other item uses its grade board.
        /// </summary>
        public string GetGradeTexture_Board()
        {
            if( true == VersionConfig.IsPatchApplied("guardian_evolve") )
            {
                if (_ref_item_data.type == (short)ItemType.RUNE || _ref_item_data.type == (short)ItemType.EVOLUTION_INGREDIENT  )
                {
                    return "item_board_normal";
                }
            }
            else
            {
                if( _ref_item_data.type == (short)ItemType.RUNE )
                {
                    return "item_board_normal";
                }
            }

            return GetGradeTexture_Board(_ref_item_data.grade);
        }

        /// <summary>
        /// Uses the same patch-dependent override as GetGradeTexture_Board, but returns the light
        /// board variant.
        /// </summary>
        public string GetGradeTexture_Light()
        {
            if (true == VersionConfig.IsPatchApplied("guardian_evolve"))
            {
                if (_ref_item_data.type == (short)ItemType.RUNE || _ref_item_data.type == (short)ItemType.EVOLUTION_INGREDIENT)
                {
                    return "item_light_board_normal";
                }
            }
            else
            {
                if (_ref_item_data.type == (short)ItemType.RUNE)
                {
                    return "item_light_board_normal";
                }
            }

            return GetGradeTexture_Light(_ref_item_data.grade);
        }

        public int GetGrade()
        {
            return _ref_item_data.grade;
        }

        public int GetQuality()
        {
            return _ref_item_data.quality;
        }

        public int GetProperty()
        {
            return _ref_item_data.property;
        }

        public int GetPropertyValue()
        {
            return _ref_item_data.property_value;
        }

        /// <summary>
        /// Dereferences the item and its record, so it needs a non-null item whose RefId has been
        /// set.
        /// </summary>
        public static bool IsCommonEquip(GameItem item)
        {
            switch (item.GetItemType())
            {
                case (int)ItemType.WEAPON:
                case (int)ItemType.WEAPON_LEFT:
                case (int)ItemType.ARMOR_LEFT:
                case (int)ItemType.ARMOR_RIGHT:
                case (int)ItemType.ARMOR_HEAD:
                case (int)ItemType.ARMOR_BODY:
                case (int)ItemType.ARMOR_SHOES:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Rings and accessories form the accessory group, which is disjoint from the IsCommonEquip
        /// set.
        /// </summary>
        public static bool IsAccessoryEquip(GameItem item)
        {
            switch (item.GetItemType())
            {
                case (int)ItemType.RING:
                case (int)ItemType.ACCESSORY:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Chooses which description layout applies to an item type. Equipment types share one
        /// layout. CHEST gets its own layout only while the "open_chest_without_key" patch is off,
        /// and unknown types fall back to the generic item layout.
        /// </summary>
        public static int GetDescType(int t)
        {
            int n_type = E_INVEN_ITEMDESC.I_ITEM_TYPE;
            switch (t)
            {
                case (int)ItemType.WEAPON:
                case (int)ItemType.WEAPON_LEFT:
                case (int)ItemType.ARMOR_LEFT:
                case (int)ItemType.ARMOR_RIGHT:
                case (int)ItemType.ARMOR_HEAD:
                case (int)ItemType.ARMOR_BODY:
                case (int)ItemType.ARMOR_SHOES:
                case (int)ItemType.ACCESSORY:
                case (int)ItemType.RING:
                    n_type = E_INVEN_ITEMDESC.I_EQUIPMENT_TYPE;
                    break;
                case (int)ItemType.CHEST:
                    if (false == VersionConfig.IsPatchApplied("open_chest_without_key"))
                    {
                        n_type = E_INVEN_ITEMDESC.I_CHEST_TYPE;
                    }
                    else
                    {
                        n_type = E_INVEN_ITEMDESC.I_ITEM_TYPE;
                    }
                    break;

                case (int)ItemType.CONSUM:
                case (int)ItemType.TIME_SERVICE_ITEM:
                case (int)ItemType.CHANGE_HERO_NAME:
                case (int)ItemType.RESET_SKILL_POINT:
                case (int)ItemType.EXP_POTION:
                case (int)ItemType.EXTEND_MAP_TRY_COUNT:
                    n_type = E_INVEN_ITEMDESC.I_CONSUM_TYPE;
                    break;
                case (int)ItemType.CHANGE_CLASS:
                case (int)ItemType.TELEPORT:
                case (int)ItemType.UNDO_BUY_FROM_TRADER:
                case (int)ItemType.REGISTER_GUARDIAN:
                case (int)ItemType.EXPAND_STASH_SIZE:
                case (int)ItemType.EXPAND_VAULT_SIZE:
                case (int)ItemType.ACTIVE_SUB_WEAPON:
                case (int)ItemType.SPECIAL_RUNE:
                    n_type = E_INVEN_ITEMDESC.I_ITEM_TYPE;
                    break;
                case (int)ItemType.GUARDIAN:
                case (int)ItemType.GUARDIAN_ENCHANT_RATE:
                case (int)ItemType.GUARDIAN_SUMMON_RATE:
                case (int)ItemType.GUARDIAN_FEED:
                case (int)ItemType.GUARDIAN_EVOLUTION:
                    n_type = E_INVEN_ITEMDESC.I_GUARDIAN_SUMMON_STONE;
                    break;
                case (int)ItemType.RUNE:
                    n_type = E_INVEN_ITEMDESC.I_RUNE;
                    break;
                case (int)ItemType.EVOLUTION_INGREDIENT:
                case (int)ItemType.EVOLUTION_MATERIAL:
                    n_type = E_INVEN_ITEMDESC.I_EVOLUTION_INGREDIENT;
                    break;
                case (int)ItemType.GUARDIAN_EVOLVE:
                case (int)ItemType.GUARDIAN_SACRIFICE_SOUL:
                    n_type = E_INVEN_ITEMDESC.I_GUARDIAN_EVOLVE;
                    break;

                default:
                    n_type = E_INVEN_ITEMDESC.I_ITEM_TYPE;
                    break;
            }
            return n_type;
        }

        public int GetDescType()
        {
            return GetDescType(_ref_item_data.type);
        }

        public bool IsWepaon()
        {
            return _ref_item_data.type == (int)ItemType.WEAPON;
        }

        /// <summary>
        /// True when the table allows more than one per stack or this instance already holds
        /// several. For example, stackable_amount 1 with Count 3 is still stackable.
        /// </summary>
        public bool IsStackable()
        {
            return 1 < _ref_item_data.stackable_amount || 1 < Count;
        }

        public bool IsHPPotion()
        {
            return _ref_item_data.type == (int)ItemType.CONSUM &&
                (_ref_item_data.property == (int)ConsumType.HP_POTION ||
                _ref_item_data.property == (int)ConsumType.HP_POTION_PERCENT);
        }

        public bool IsEnergyPotion()
        {
            return _ref_item_data.type == (int)ItemType.CONSUM && _ref_item_data.property == (int)ConsumType.ENERGY_POTION;
        }

        public bool IsRpPotion()
        {
            return _ref_item_data.type == (int)ItemType.CONSUM && _ref_item_data.property == (int)ConsumType.RP_POTION;
        }

        public bool IsRevivePotion()
        {
            return _ref_item_data.type == (int)ItemType.CONSUM && _ref_item_data.property == (int)ConsumType.REVIVE_POTION;
        }

        /// <summary>
        /// Covers every guardian stone type that GetDescType maps to I_GUARDIAN_SUMMON_STONE.
        /// </summary>
        public bool IsGuardianSummonStone()
        {
            return _ref_item_data.type == (int)ItemType.GUARDIAN || 
                _ref_item_data.type == (int)ItemType.GUARDIAN_ENCHANT_RATE || 
                _ref_item_data.type == (int)ItemType.GUARDIAN_FEED || 
                _ref_item_data.type == (int)ItemType.GUARDIAN_EVOLUTION || 
                _ref_item_data.type == (int)ItemType.GUARDIAN_SUMMON_RATE;
        }
        
        public bool IsTimeServiceItem()
        {
            return _ref_item_data.type == (int)ItemType.TIME_SERVICE_ITEM;
        }

        public bool IsChangeHeroNameItem()
        {
            return _ref_item_data.type == (int)ItemType.CHANGE_HERO_NAME;
        }

        public bool IsResetSkillPointItem()
        {
            return _ref_item_data.type == (int)ItemType.RESET_SKILL_POINT;
        }

        public bool IsExpPotion()
        {
            return _ref_item_data.type == (int)ItemType.EXP_POTION;
        }

        public bool IsExtendMapTryCountItem()
        {
            return _ref_item_data.type == (int)ItemType.EXTEND_MAP_TRY_COUNT;
        }

        public int GetStackableAmount()
        {
            return _ref_item_data.stackable_amount;
        }

        public int GetSeasonId()
        {
            return _ref_item_data.season_id;
        }

        public string GetName()
        {
            return RefGameText.GetName(_ref_item_data.ref_id);
        }

        public string GetName_en()
        {
            return RefGameText.GetName_en(_ref_item_data.ref_id);
        }

        public string GetDesc()
        {
            return RefGameText.GetDesc(_ref_item_data.ref_id);
        }

        /// <summary>
        /// Same indexing rule as the grade textures: valid grades are 0 to 4 and anything else
        /// throws. The chosen key is then resolved through MultiLangTable.
        /// </summary>
        public static string GetItemGradeName(int grade)
        {
            string[] item_grade = {
                "",
                "INVENTORY_ITEM_INFO_NORMAL",
                "INVENTORY_ITEM_INFO_RARE",
                "INVENTORY_ITEM_INFO_UNIQUE",
                "INVENTORY_ITEM_INFO_LEGEND"
            };
            return MultiLangTable.GetString(item_grade[grade]);
        }

        /// <summary>
        /// Valid qualities are 0 to 6. Indexes 0 and 6 both map to an empty key, and anything else
        /// throws IndexOutOfRangeException.
        /// </summary>
        public static string GetItemQualityName(int quality)
        {
            string[] item_quality = {
                "", 
                "INVENTORY_ITEM_QUALITY_1", 
                "INVENTORY_ITEM_QUALITY_2",
                "INVENTORY_ITEM_QUALITY_3", 
                "INVENTORY_ITEM_QUALITY_4",
                "INVENTORY_ITEM_QUALITY_5",
                ""
            };

            return MultiLangTable.GetString(item_quality[quality]);
        }

        public string GetItemGradeName()
        {
            return GetItemGradeName(_ref_item_data.grade);
        }

        public string GetItemQualityName()
        {
            return GetItemQualityName(_ref_item_data.quality);
        }

        public int GetItemGarrinexType()
        {
            return _ref_item_data.garrinex_type;
        }

        public string GetItemGarrinexDataKey(int level_offset)
        {
            // The level is capped at the max enchantable level, so with level 8, an offset of 1
            // and a cap of 8, the key is "<garrinex_type>:8". It can go below zero if the offset is
            // negative.
            int enchant_level = Math.Min(EnchantedLevel + level_offset, MaxEnchantableLevel);
            return _ref_item_data.garrinex_type + ":" + enchant_level;
        }

        /// <summary>
        /// Both arrays need at least three elements. Three rows are cleared first, then filled by
        /// item type with combined base plus enchant values formatted with "N0" group separators
        /// under the current culture. Types not listed leave all three rows empty.
        /// </summary>
        public void GetDefaultParam(string[] param_type, string[] param_value)
        {
            for (int i = 0; i < 3; ++i)
            {
                param_type[i] = string.Empty;
                param_value[i] = string.Empty;
            }

            switch (_ref_item_data.type)
            {
                case (int)ItemType.WEAPON:
                    param_type[0] = MultiLangTable.GetString("INVENTORY_ITEM_INFO_ATTACK");
                    param_value[0] = (_max_attack + _max_attack3).ToString("N0");
                    break;

                case (int)ItemType.WEAPON_LEFT:
                    param_type[0] = MultiLangTable.GetString("INVENTORY_ITEM_INFO_ATTACK");
                    param_value[0] = (_max_attack + _max_attack3).ToString("N0");
                    param_type[1] = MultiLangTable.GetString("INVENTORY_ITEM_INFO_SHIELD");
                    param_value[1] = (_guardian_shield + _guardian_shield3).ToString("N0");
                    break;

                case (int)ItemType.ARMOR_HEAD:
                    param_type[0] = MultiLangTable.GetString("INVENTORY_ITEM_INFO_HP");
                    param_value[0] = (_hp + _hp3).ToString("N0");
                    param_type[1] = MultiLangTable.GetString("INVENTORY_ITEM_INFO_FORCE");
                    param_value[1] = (_guardian_attack + _guardian_attack3).ToString("N0");
                    break;

                case (int)ItemType.ARMOR_BODY:
                    param_type[0] = MultiLangTable.GetString("INVENTORY_ITEM_INFO_HP");
                    param_value[0] = (_hp + _hp3).ToString("N0");
                    break;

                // Accessory rows are packed with no gaps. Only positive totals appear, in the
                // order shield, HP, force. For example, shield 0, HP 500 and force 80 fill rows 0
                // and 1 and leave row 2 empty.
                case (int)ItemType.ACCESSORY:        // 목걸이
                    byte accessory_row = 0;
                    if (0 < _guardian_shield + _guardian_shield3)
                    {
                        param_type[accessory_row] = MultiLangTable.GetString("INVENTORY_ITEM_INFO_SHIELD");
                        param_value[accessory_row] = (_guardian_shield + _guardian_shield3).ToString("N0");
                        ++accessory_row;
                    }
                    if (0 < _hp + _hp3)
                    {
                        param_type[accessory_row] = MultiLangTable.GetString("INVENTORY_ITEM_INFO_HP");
                        param_value[accessory_row] = (_hp + _hp3).ToString("N0");
                        ++accessory_row;
                    }
                    if (0 < _guardian_attack + _guardian_attack3)
                    {
                        param_type[accessory_row] = MultiLangTable.GetString("INVENTORY_ITEM_INFO_FORCE");
                        param_value[accessory_row] = (_guardian_attack + _guardian_attack3).ToString("N0");
                        ++accessory_row;
                    }
                    break;
                // Uses the same packing as the accessory case, but the third stat is attack
                // instead of force.
                case (int)ItemType.RING:        // 반지
                    byte ring_row = 0;
                    if (0 < _guardian_shield + _guardian_shield3)
                    {
                        param_type[ring_row] = MultiLangTable.GetString("INVENTORY_ITEM_INFO_SHIELD");
                        param_value[ring_row] = (_guardian_shield + _guardian_shield3).ToString("N0");
                        ++ring_row;
                    }
                    if (0 < _hp + _hp3)
                    {
                        param_type[ring_row] = MultiLangTable.GetString("INVENTORY_ITEM_INFO_HP");
                        param_value[ring_row] = (_hp + _hp3).ToString("N0");
                        ++ring_row;
                    }
                    if (0 < _max_attack + _max_attack3)
                    {
                        param_type[ring_row] = MultiLangTable.GetString("INVENTORY_ITEM_INFO_ATTACK");
                        param_value[ring_row] = (_max_attack + _max_attack3).ToString("N0");
                        ++ring_row;
                    }
                    break;
            }
        }

        // 강화 수치를 포함하지 않는 본래 능력치
        public void GetDefaultParamDetail(string[] param_type, string[] param_value, string[] param_value_enchant )
        {
            for (int i = 0; i < 3; ++i)
            {
                param_type[i] = string.Empty;
                param_value[i] = string.Empty;
                param_value_enchant[i] = string.Empty;
            }

            switch (_ref_item_data.type)
            {
                case (int)ItemType.WEAPON:
                    param_type[0] = MultiLangTable.GetString("INVENTORY_ITEM_INFO_ATTACK");
                    param_value[0] = _max_attack.ToString("N0");
                    if (0 < _max_attack3)
                    {
                        param_value_enchant[0] = _max_attack3.ToString("N0");
                    }
                    else
                    {
                        param_value_enchant[0] = string.Empty;
                    }
                    break;

                case (int)ItemType.WEAPON_LEFT:
                    param_type[0] = MultiLangTable.GetString("INVENTORY_ITEM_INFO_ATTACK");
                    param_value[0] = _max_attack.ToString("N0");
                    if (0 < _max_attack3)
                    {
                        param_value_enchant[0] = _max_attack3.ToString("N0");
                    }
                    else
                    {
                        param_value_enchant[0] = string.Empty;
                    }
                    param_type[1] = MultiLangTable.GetString("INVENTORY_ITEM_INFO_SHIELD");
                    param_value[1] = _guardian_shield.ToString("N0");
                    if (0 < _guardian_shield3)
                    {
                        param_value_enchant[1] = _guardian_shield3.ToString("N0");
                    }
                    else
                    {
                        param_value_enchant[1] = string.Empty;
                    }
                    break;

                case (int)ItemType.ARMOR_HEAD:
                    param_type[0] = MultiLangTable.GetString("INVENTORY_ITEM_INFO_HP");
                    param_value[0] = _hp.ToString("N0");
                    if (0 < _hp3)
                    {
                        param_value_enchant[0] = _hp3.ToString("N0");
                    }
                    else
                    {
                        param_value_enchant[0] = string.Empty;
                    }
                    param_type[1] = MultiLangTable.GetString("INVENTORY_ITEM_INFO_FORCE");
                    param_value[1] = _guardian_attack.ToString("N0");
                    if (0 < _guardian_attack3)
                    {
                        param_value_enchant[1] = _guardian_attack3.ToString("N0");
                    }
                    else
                    {
                        param_value_enchant[1] = string.Empty;
                    }
                    break;

                case (int)ItemType.ARMOR_BODY:
                    param_type[0] = MultiLangTable.GetString("INVENTORY_ITEM_INFO_HP");
                    param_value[0] = _hp.ToString("N0");
                    if (0 < _hp3)
                    {
                        param_value_enchant[0] = _hp3.ToString("N0");
                    }
                    else
                    {
                        param_value_enchant[0] = string.Empty;
                    }
                    break;

                case (int)ItemType.ACCESSORY:        // 목걸이
                    byte accessory_row = 0;
                    // The row is included when the combined total is positive, so a zero base with
                    // a positive bonus still shows a row with base "0" plus the bonus.
                    if (0 < _guardian_shield + _guardian_shield3)
                    {
                        param_type[accessory_row] = MultiLangTable.GetString("INVENTORY_ITEM_INFO_SHIELD");
                        param_value[accessory_row] = _guardian_shield.ToString("N0");
                        if (0 < _guardian_shield3)
                        {
                            param_value_enchant[accessory_row] = _guardian_shield3.ToString("N0");
                        }
                        else
                        {
                            param_value_enchant[accessory_row] = string.Empty;
                        }
                        ++accessory_row;
                    }
                    if (0 < _hp + _hp3)
                    {
                        param_type[accessory_row] = MultiLangTable.GetString("INVENTORY_ITEM_INFO_HP");
                        param_value[accessory_row] = _hp.ToString("N0");
                        if (0 < _hp3)
                        {
                            param_value_enchant[accessory_row] = _hp3.ToString("N0");
                        }
                        else
                        {
                            param_value_enchant[accessory_row] = string.Empty;
                        }
                        ++accessory_row;
                    }
                    if (0 < _guardian_attack + _guardian_attack3)
                    {
                        param_type[accessory_row] = MultiLangTable.GetString("INVENTORY_ITEM_INFO_FORCE");
                        param_value[accessory_row] = _guardian_attack.ToString("N0");
                        if (0 < _guardian_attack3)
                        {
                            param_value_enchant[accessory_row] = _guardian_attack3.ToString("N0");
                        }
                        else
                        {
                            param_value_enchant[accessory_row] = string.Empty;
                        }
                        ++accessory_row;
                    }
                    break;
                case (int)ItemType.RING:        // 반지
                    byte ring_row = 0;
                    if (0 < _guardian_shield + _guardian_shield3)
                    {
                        param_type[ring_row] = MultiLangTable.GetString("INVENTORY_ITEM_INFO_SHIELD");
                        param_value[ring_row] = _guardian_shield.ToString("N0");
                        if (0 < _guardian_shield3)
                        {
                            param_value_enchant[ring_row] = _guardian_shield3.ToString("N0");
                        }
                        else
                        {
                            param_value_enchant[ring_row] = string.Empty;
                        }
                        ++ring_row;
                    }
                    if (0 < _hp + _hp3)
                    {
                        param_type[ring_row] = MultiLangTable.GetString("INVENTORY_ITEM_INFO_HP");
                        param_value[ring_row] = _hp.ToString("N0");
                        if (0 < _hp3)
                        {
                            param_value_enchant[ring_row] = _hp3.ToString("N0");
                        }
                        else
                        {
                            param_value_enchant[ring_row] = string.Empty;
                        }
                        ++ring_row;
                    }
                    if (0 < _max_attack + _max_attack3)
                    {
                        param_type[ring_row] = MultiLangTable.GetString("INVENTORY_ITEM_INFO_ATTACK");
                        param_value[ring_row] = _max_attack.ToString("N0");
                        if (0 < _max_attack3)
                        {
                            param_value_enchant[ring_row] = _max_attack3.ToString("N0");
                        }
                        else
                        {
                            param_value_enchant[ring_row] = string.Empty;
                        }
                        ++ring_row;
                    }
                    break;
            }
        }

        /// <summary>
        /// Gives one headline number. Weapons, and left-hand weapons of the sorceress and archer
        /// classes, return total max attack. Everything else, including warrior left-hand items,
        /// returns total defense.
        /// </summary>
        public int GetDefaultParamValue()
        {
            if (_ref_item_data.type == (int)ItemType.WEAPON ||
                (_ref_item_data.available_class == (int)ItemClass.SORCERESS && _ref_item_data.type == (int)ItemType.WEAPON_LEFT) ||
                (_ref_item_data.available_class == (int)ItemClass.ARCHER && _ref_item_data.type == (int)ItemType.WEAPON_LEFT))
            {
                return _max_attack + _max_attack3;
            }
            else
            {
                return _defense + _defense3;
            }
        }

        /// <summary>
        /// Returns the raw level limit and, through the out parameter, a display line of the form
        /// "&lt;label&gt;: &lt;level&gt;".
        /// </summary>
        public short GetRequireLevel(out string req_level)
        {
            req_level = string.Format("{0}: {1}", MultiLangTable.GetString("INVENTORY_ITEM_INFO_REQ_LEVEL"),
                _ref_item_data.pc_level_limit);
            return _ref_item_data.pc_level_limit;
        }

        public short GetItemType()
        {
            return _ref_item_data.type;
        }

        public void GetAddtionalParam(out string opt_txt, out int count)
        {
            opt_txt = string.Empty;
            count = 0;
        }

        public void GetAddtionalParamEnchant(out string enchant_txt, out int count)
        {
            enchant_txt = string.Empty;
            count = 0;
        }

        public TextLabel.TextBlock[] GetAddtionalParam()
        {
            return null;
        }

        public int GetCoinBasedValue()
        {
            return _ref_item_data.coin_based_value;
        }

        /// <summary>
        /// Coroutine that loads and instantiates the visual rigs for up to five object names from
        /// the record. Empty names and the "none" sentinel are skipped. Iterator methods cannot
        /// take out parameters, so the result is written to rr.rig_list, and callers must read it
        /// only after the coroutine finishes.
        /// </summary>
        public IEnumerator LoadRigData(RigLoadResult rr)
        {
            List<RigData> rig_list = new List<RigData>();
            // A missing record still produces an empty list rather than a null one, so callers can
            // iterate rr.rig_list without a check.
            if (_ref_item_data == null)
            {
                rr.rig_list = rig_list;
                yield break;
            }

            List<string> rig_datas = new List<string>();
            if (!string.IsNullOrEmpty(_ref_item_data.item_obj1))
                rig_datas.Add(_ref_item_data.item_obj1);
            if (!string.IsNullOrEmpty(_ref_item_data.item_obj2))
                rig_datas.Add(_ref_item_data.item_obj2);
            if (!string.IsNullOrEmpty(_ref_item_data.item_obj3))
                rig_datas.Add(_ref_item_data.item_obj3);
            if (!string.IsNullOrEmpty(_ref_item_data.item_obj4))
                rig_datas.Add(_ref_item_data.item_obj4);
            if (!string.IsNullOrEmpty(_ref_item_data.item_obj5))
                rig_datas.Add(_ref_item_data.item_obj5);

            foreach (string s in rig_datas)
            {
                if (s == "none")
                    continue;

                AssetLoadResult sar = new AssetLoadResult();
                // The class-specific asset type picks where the asset loads from. A failed load
                // leaves obj_result null, and that name is skipped.
                yield return AssetManager.Load(s, typeof(GameObject), TelteLor.Scene.AssetManager.CharClassToAssetType(_ref_item_data.available_class), sar);
                if (null == sar.obj_result)
                {
                    continue;
                }

                GameObject obj_source = (GameObject)sar.obj_result;

                // A group prefab contributes a copy of each RigData it lists. A plain prefab is
                // instantiated whole and must carry RigData on its root, or it is logged and left
                // out of the list.
                RigDataGroup rig_data_group = obj_source.GetComponent<RigDataGroup>();
                if (null != rig_data_group)
                {
                    foreach (RigData rd in rig_data_group.rig_datas)
                    {
                        GameObject new_obj = (GameObject)GameObject.Instantiate(rd.gameObject);
                        Transform tr = new_obj.transform;
                        rig_list.Add(tr.GetComponent<RigData>());
                    }
                }
                else
                {
                    GameObject new_obj = (GameObject)GameObject.Instantiate(obj_source);
                    Transform tr = new_obj.transform;
                    RigData rig_data = tr.GetComponent<RigData>();
                    if (null == rig_data)
                    {
                        Debug.LogError("RigData is null)");
                        continue;
                    }
                    rig_list.Add(rig_data);
                }
            }

            rr.rig_list = rig_list;
        }

        /// <summary>
        /// A null record fails the check. Otherwise the character level must be at least the item's
        /// level limit, so level 10 against a limit of 10 passes.
        /// </summary>
        public bool CanEquip_ItemLevel( int char_level )
        {
            // char_level(캐릭터 레벨), pc_level_limit(아이템 레벨)
            // 캐릭터 레벨 >= 아이템 레벨
            if( null == _ref_item_data ) { return false; }
            if ( char_level < _ref_item_data.pc_level_limit) { return false; }
            return true;
        }

        /// <summary>
        /// Runes, active sub-weapons, special runes and evolution items fit every class. Other
        /// items need their available_class to match the given class type, or to be ItemClass.ALL.
        /// </summary>
        public bool CanEquip(int class_type)
        {
            if (_ref_item_data.type == (int)ItemType.RUNE ||
                _ref_item_data.type == (int)ItemType.ACTIVE_SUB_WEAPON)
            {
                return true;
            }
            if (_ref_item_data.type == (int)ItemType.EVOLUTION_INGREDIENT
                || _ref_item_data.type == (int)ItemType.EVOLUTION_MATERIAL)
            {
                return true;
            }
            if (_ref_item_data.type == (int)ItemType.EVOLUTION_MATERIAL || _ref_item_data.type == (int)ItemType.SPECIAL_RUNE)
            {
                return true;
            }

            if (_ref_item_data.available_class == (int)ItemClass.WARRIOR && class_type == (int)ClassType.WARRIOR)
            {
                return true;
            }
            if (_ref_item_data.available_class == (int)ItemClass.ARCHER && class_type == (int)ClassType.ARCHER)
            {
                return true;
            }
            if (_ref_item_data.available_class == (int)ItemClass.SORCERESS && class_type == (int)ClassType.SORCERESS)
            {
                return true;
            }
            if (_ref_item_data.available_class == (int)ItemClass.ALL)
            {
                return true;
            }

            return false;
        }

        private double AppraiseValue(double min_v, double max_v, double cur_v)
        {
            if ((max_v - min_v) == 0)
                return 0;
            return (cur_v - min_v) / (max_v - min_v);
        }

        private int GetOptionCount(int item_grade)
        {
            switch (item_grade)
            {
                case 1:
                    return 0;

                case 2:
                    return 1;

                case 3:
                    return 2;

                case 4:
                    return 3;
            }
            return 0;
        }

        public long GetPrice()
        {
            return _ref_item_data.coin_based_value;
        }
        /// <summary>
        /// Sums change_count over all options and caps the result at the season's maximum from
        /// RefSocketOptionChange. For example, counts 2 and 3 with a cap of 4 return 4. An item
        /// without options returns 0.
        /// </summary>
        public int GetItemOptionChangeCount()
        {
            int total_change_count = 0;
            if (null != _item_options)
            {
                foreach (var pair in _item_options)
                {
                    if (null != pair.Value)
                    {
                        total_change_count += (int)pair.Value.change_count;
                    }
                }
            }
            int max_change_count = RefSocketOptionChange.GetInstance().GetCostCount(GetSeasonId());
            if (total_change_count >= max_change_count)
            {
                total_change_count = max_change_count;
            }
            return total_change_count;
        }

        /// <summary>
        /// Returns null both when the item has no options and when the index is absent.
        /// </summary>
        public GameItemOption GetItemOption(int op_index)
        {
            GameItemOption item_opt = null;

            if (null != _item_options)
            {
                _item_options.TryGetValue(op_index, out item_opt);
            }

            return item_opt;
        }

        /// <summary>
        /// Collects active options of the given type, meaning status Complete or status 2, and
        /// wraps each with this item's EnchantedLevel. It then recurses into each attached item,
        /// which uses its own enchant level. Empty slots are skipped, so a socketed item's options
        /// add to its host's.
        /// </summary>
        public List<BattleItemOption> GetItemOptions(int type)
        {
            List<BattleItemOption> item_opts = new List<BattleItemOption>();

            if (null != _item_options)
            {
                foreach (var kv in _item_options)
                {
                    if (null != kv.Value)
                    {
                        if (  kv.Value.activation_status == GameItemOption.ActivationStatus.Complete || kv.Value.activation_status == 2 )
                        {
                            if ((int)kv.Value.option_type == type)
                            {
                                item_opts.Add(new BattleItemOption(type, EnchantedLevel, (int)kv.Value.option_value));
                            }
                        }
                    }
                }
            }

            if (null != _attachment_slot)
            {
                foreach (var kv in _attachment_slot)
                {
                    if (null != kv.Value)
                    {
                        List<BattleItemOption> att_opts = kv.Value.GetItemOptions(type);
                        item_opts.AddRange(att_opts);
                    }
                }
            }
            return item_opts;
        }

        /// <summary>
        /// The record's sub_type is cast to byte before lookup, so only values 0 to 3 give a name.
        /// </summary>
        public string GetRuneSlotString()
        {
            return GetRuneSlotNameString( (byte)_ref_item_data.sub_type );
        }

        /// <summary>
        /// Types outside 0 to 3 return an empty string.
        /// </summary>
        public static string GetRuneSlotNameString( byte type )
        {
            // RUNE_SOCKET_TYPE_0,
            // RUNE_SOCKET_TYPE_1,
            // RUNE_SOCKET_TYPE_2,
            // RUNE_SOCKET_TYPE_3,
            string ret = string.Empty;
            switch (type)
            {
                case 0:
                    ret = MultiLangTable.GetString("RUNE_SOCKET_TYPE_0");
                    break;
                case 1:
                    ret = MultiLangTable.GetString("RUNE_SOCKET_TYPE_1");
                    break;
                case 2:
                    ret = MultiLangTable.GetString("RUNE_SOCKET_TYPE_2");
                    break;
                case 3:
                    ret = MultiLangTable.GetString("RUNE_SOCKET_TYPE_3");
                    break;
                default:
                    ret = string.Empty;
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Builds a grade caption for specific stone ref ids. The first group formats the caller's
        /// text key with two numbers, the second group uses fixed star keys, and the third formats
        /// the select-stone key with one number. Any unlisted id returns an empty string.
        /// </summary>
        public static string GetGuardianStoneGrade(int ref_id, string ui_code_name)
        {
            string grade_str = string.Empty;

            switch (ref_id)
            {
                case 910: grade_str = string.Format(MultiLangTable.GetString(ui_code_name), 1, 2); break;
                case 911: grade_str = string.Format(MultiLangTable.GetString(ui_code_name), 1, 3); break;
                case 912: grade_str = string.Format(MultiLangTable.GetString(ui_code_name), 2, 4); break;
                case 902: grade_str = string.Format(MultiLangTable.GetString(ui_code_name), 2, 6); break;
                case 899: grade_str = string.Format(MultiLangTable.GetString(ui_code_name), 3, 6); break;
                case 904: grade_str = string.Format(MultiLangTable.GetString(ui_code_name), 4, 6); break;

                case 905: grade_str = MultiLangTable.GetString("GUARDIAN_GRADE_INFO_STAR_1"); break;
                case 906: grade_str = MultiLangTable.GetString("GUARDIAN_GRADE_INFO_STAR_2"); break;
                case 907: grade_str = MultiLangTable.GetString("GUARDIAN_GRADE_INFO_STAR_3"); break;
                case 908: grade_str = MultiLangTable.GetString("GUARDIAN_GRADE_INFO_STAR_4"); break;
                case 909: grade_str = MultiLangTable.GetString("GUARDIAN_GRADE_INFO_STAR_5"); break;
                case 903: grade_str = MultiLangTable.GetString("GUARDIAN_GRADE_INFO_STAR_6"); break;

                case 7004: grade_str = string.Format(MultiLangTable.GetString("GUARDIAN_GRADE_INFO_SELECT_STONE"), 4); break;
                case 7005: grade_str = string.Format(MultiLangTable.GetString("GUARDIAN_GRADE_INFO_SELECT_STONE"), 5); break;
                case 7006:
                case 7016: grade_str = string.Format(MultiLangTable.GetString("GUARDIAN_GRADE_INFO_SELECT_STONE"), 6); break;
            }

            return grade_str;
        }

        /// <summary>
        /// True only for the six ids that use a fixed star key in GetGuardianStoneGrade, and only
        /// when the grade equals the value paired with that id. For example, 907 with grade 3 is
        /// true and 907 with grade 4 is false.
        /// </summary>
        public static bool IsSingleGradeMatchedStone(int ref_id, int grade)
        {
            switch (ref_id)
            {
                case 905: return grade == 1;
                case 906: return grade == 2;
                case 907: return grade == 3;
                case 908: return grade == 4;
                case 909: return grade == 5;
                case 903: return grade == 6;
            }

            return false;
        }

        /*
         * 아이템이 소켓 슬롯에 장착됨
         */
        public void AddAttachmentItem( short slot_id, GameItem gi )
        {
            if (true == _attachment_slot.ContainsKey(slot_id))
            {
                _attachment_slot.Remove(slot_id);
            }
            _attachment_slot.Add(slot_id, gi);
            ++revision;
        }
        
        /*
         * 아이템이 소켓 슬롯에서 탈착 되어짐
         */
        public void RemoveAttachmentItem( short slot_id )
        {
            if (false == _attachment_slot.Remove(slot_id))
            {
                Debug.LogWarning("not exists item");
            }
            _attachment_slot.Add(slot_id, null);

            ++revision;
        }
        
        /// <summary>
        /// Returns null for an empty slot and for a missing one. Only a missing slot logs a
        /// warning.
        /// </summary>
        public GameItem GetAttachmentItem( short slot_id ) 
        {
            GameItem gi = null;
            if (false == _attachment_slot.TryGetValue(slot_id, out gi))
            {
                Debug.LogWarning("not attachment item - slot id : " + slot_id);
            }

            return gi;
        }

        /// <summary>
        /// Searches direct attachments only, not items attached to attachments, and returns the
        /// first uid match. Empty slots are skipped.
        /// </summary>
        public GameItem FindAttachedItemByUid( long item_uid )
        {
            foreach( GameItem gi in _attachment_slot.Values )
            {
                if (null != gi && gi.ItemUid == item_uid)
                {
                    return gi;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns -1 when no attached item has the uid. The first match in dictionary enumeration
        /// order wins.
        /// </summary>
        public short FindAttachedSlotIDByItemUid( long item_uid )
        {
            Dictionary<short, GameItem>.Enumerator i = this._attachment_slot.GetEnumerator();
            while (i.MoveNext())
            {
                if (null != i.Current.Value && item_uid == i.Current.Value.ItemUid)
                    return i.Current.Key;
            }

            return -1;
        }

        public GameItemTime GetItemTime()
        {
            return _game_item_time;
        }

        /// <summary>
        /// Serializes the identity, count and enchant fields, plus the options under "item_options"
        /// when any exist. Stats, attachments and item time are not written.
        /// </summary>
        public MiniJSON.JsonDic ToJson()
        {
            MiniJSON.JsonDic ret = new MiniJSON.JsonDic();

            ret.Add("item_uid", ItemUid);
            ret.Add("ref_id", RefId);
            ret.Add("count", Count);
            ret.Add("exp", Exp);
            ret.Add("enchanted_level", EnchantedLevel);
            ret.Add("enchanted_count", EnchantedCount);
            ret.Add("max_enchantable_level", MaxEnchantableLevel);

            if (null != ItemOptions )
            {
                List<object> item_options = new List<object>();

                foreach (GameItemOption jo in ItemOptions.Values)
                {
                    item_options.Add(jo.ToJson());
                }
                ret.Add("item_options", item_options);
            }

            return ret;
        }

        /// <summary>
        /// Result holder for the LoadRigData coroutine, because an iterator method cannot return
        /// its list through an out parameter.
        /// </summary>
        public class RigLoadResult
        {
            public List<RigData> rig_list;
        }

    }
}
