/*
 * Builds EventDesc objects for the analytics sender, with one static factory per game action,
 * grouped by screen. Each factory creates a fresh EventDesc and sets its state. Past the plain
 * screen events it also sets category, action and usually a label, formatted from reference
 * records or arguments into a path-like template. Many factories attach a JSON snapshot of the
 * user's guardian slots or the current character's inventory through GetGuardianSlotData and
 * GetInventoryData. Every factory runs inside a try block that logs any exception and still
 * returns the desc, so callers get an object that may be only partly filled.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace GarriNex.SandBox
{
	/// <summary>
	/// Plain screen-view events: each factory sets only State and leaves category, action, label
	/// and the maps empty.
	/// </summary>
	public class EventDescBuilder_Common
	{
		/// <summary>
		/// These paths go out verbatim as the state field; some also appear in other builders, such
		/// as /town/smithy and /town/inventory.
		/// </summary>
		public const string state_main					= "/main";
		public const string state_intro					= "/intro";
		public const string state_town					= "/town";
		public const string state_town_smithy			= "/town/smithy";
		public const string state_town_shop				= "/town/shop";
		public const string state_town_skill_training	= "/town/skill_training";
		public const string state_town_guardians		= "/town/guardians";
		public const string state_town_guardian_book	= "/town/guardian_book";
		public const string state_town_runes			= "/town/runes";
		public const string state_town_inventory		= "/town/inventory";
		public const string state_field					= "/field";
		public const string state_special				= "/special";
		public const string state_challenge				= "/challenge";
		public const string state_pvp					= "/pvp";
		
		/// <summary>
		/// Shared by every screen factory below, and follows the same log-and-continue pattern as
		/// the other builders.
		/// </summary>
		static EventDesc BuildSimpleEvent(string state)
		{
			var desc = new EventDesc ();
			
			try {
				desc.State 		= state;
			}
			catch (Exception e) {
				Debug.LogException (e);
			}
			
			return desc;
		}
		
		public static EventDesc Main() { return BuildSimpleEvent (state_main); }
		public static EventDesc Intro() { return BuildSimpleEvent (state_intro); }
		public static EventDesc Town() { return BuildSimpleEvent (state_town); }
		public static EventDesc TownSmithy() { return BuildSimpleEvent (state_town_smithy); }
		public static EventDesc TownShop() { return BuildSimpleEvent (state_town_shop); }
		public static EventDesc TownSkillTraining() { return BuildSimpleEvent (state_town_skill_training); }
		public static EventDesc TownGuardians() { return BuildSimpleEvent (state_town_guardians); }
		public static EventDesc TownGuardianBook() { return BuildSimpleEvent (state_town_guardian_book); }
		public static EventDesc TownRunes() { return BuildSimpleEvent (state_town_runes); }
		public static EventDesc TownInventory() { return BuildSimpleEvent (state_town_inventory); }
		public static EventDesc Field() { return BuildSimpleEvent (state_field); }
		public static EventDesc Special() { return BuildSimpleEvent (state_special); }
		public static EventDesc Challenge() { return BuildSimpleEvent (state_challenge); }
		public static EventDesc Pvp() { return BuildSimpleEvent (state_pvp); }
	}

	/// <summary>
	/// Guardian and rune events, all reported under the /town/guardian state.
	/// </summary>
	public class EventDescBuilder_Guardian
	{
		/// <summary>
		/// Used as the Rest key and also inside the JSON that GetGuardianSlotData builds, so the
		/// payload is wrapped as an object holding one guardians array.
		/// </summary>
		public const string guardian_json_key	= "guardians";
		
		public const string state_guardian 		= "/town/guardian";
		public const string ec_guardian 		= "guardian";
		public const string ec_rune		 		= "guardian/rune";
		public const string ea_evolve 			= "evolve";
		public const string ea_enhance 			= "enhance";
		public const string ea_upgrade 			= "upgrade";
		public const string ea_sell 			= "sell";
		public const string ea_rune_upgrade		= "rune_upgrade";
		public const string ea_rune_equip		= "rune_equip";
		/// <summary>
		/// The format codes zero-pad the numbers: grade 3, type 2, ref id 1234 and level 7 give
		/// /grade3/type2/guardian_ref_id001234/level07, and values wider than the padding print in
		/// full.
		/// </summary>
		public const string el_evolve 			= "/grade{0:0}/type{1:0}/guardian_ref_id{2:000000}/level{3:00}";
		public const string el_enchance 		= "/grade{0:0}/type{1:0}/guardian_ref_id{2:000000}/level{3:00}";
		public const string el_upgrade 			= "/grade{0:0}/type{1:0}/guardian_ref_id{2:000000}/level{3:00}";
		public const string el_sell 			= "/grade{0:0}/type{1:0}/guardian_ref_id{2:000000}/level{3:00}";
		/// <summary>
		/// Rune labels pad the ref id to five digits instead of six.
		/// </summary>
		public const string el_rune_upgrade 	= "/grade{0:0}/type{1:0}/rune_ref_id{2:00000}/level{3:00}";
		public const string el_rune_equip 		= "/grade{0:0}/type{1:0}/rune_ref_id{2:00000}/level{3:00}";
		
		public static EventDesc Evolve(Guardian g)
		{
			var desc = new EventDesc ();
			
			try {
				// The label takes grade, type and ref id from the record looked up by RefId, and
				// the level from the guardian instance. If the lookup throws or yields null, the
				// exception is caught below and the desc comes back with no fields set.
				RefGuardian.RefGuardian_Record ref_g = RefGuardian.GetGuardian(g.RefId);
				
				desc.State 			= state_guardian;
				desc.EventCategory 	= ec_guardian;
				desc.EventAction	= ea_evolve;
				desc.EventLabel 	= string.Format (el_evolve, ref_g.grade, ref_g.type, ref_g.ref_id, g.Level);
				desc.Rest.Add (guardian_json_key, GetGuardianSlotData());
			}
			catch (Exception e) {
				Debug.LogException (e);
			}
			
			return desc;
		}
		
		public static EventDesc Enchance(Guardian g)
		{
			var desc = new EventDesc ();
			
			try {
				RefGuardian.RefGuardian_Record ref_g = RefGuardian.GetGuardian(g.RefId);
				
				desc.State 			= state_guardian;
				desc.EventCategory 	= ec_guardian;
				desc.EventAction	= ea_enhance;
				desc.EventLabel 	= string.Format (el_enchance, ref_g.grade, ref_g.type, ref_g.ref_id, g.Level);
				// Enhancing attaches two snapshots, guardian slots and inventory, each under its
				// own key.
				desc.Rest.Add (guardian_json_key, GetGuardianSlotData());
				desc.Rest.Add (EventDescBuilder_Inventory.item_json_key, EventDescBuilder_Inventory.GetInventoryData());
			}
			catch (Exception e) {
				Debug.LogException (e);
			}
			
			return desc;
		}
		
		public static EventDesc Upgrade(Guardian g)
		{
			var desc = new EventDesc ();
			
			try {
				RefGuardian.RefGuardian_Record ref_g = RefGuardian.GetGuardian(g.RefId);
				
				desc.State 			= state_guardian;
				desc.EventCategory 	= ec_guardian;
				desc.EventAction	= ea_upgrade;
				desc.EventLabel 	= string.Format (el_upgrade, ref_g.grade, ref_g.type, ref_g.ref_id, g.Level);
				desc.Rest.Add (guardian_json_key, GetGuardianSlotData());
			}
			catch (Exception e) {
				Debug.LogException (e);
			}
			
			return desc;
		}

		public static EventDesc Sell(Guardian g)
		{
			var desc = new EventDesc ();
			
			try {
				RefGuardian.RefGuardian_Record ref_g = RefGuardian.GetGuardian(g.RefId);
				
				desc.State 			= state_guardian;
				desc.EventCategory 	= ec_guardian;
				desc.EventAction	= ea_sell;
				desc.EventLabel 	= string.Format (el_sell, ref_g.grade, ref_g.type, ref_g.ref_id, g.Level);
				// The slot snapshot is taken when this runs, so calling before or after the sale
				// decides whether the sold guardian appears in it.
				desc.Rest.Add (guardian_json_key, GetGuardianSlotData());
			}
			catch (Exception e) {
				Debug.LogException (e);
			}

			return desc;
		}
		
		public static EventDesc UpgradeRune(GameItem gi, long gold, int diff_level)
		{
			var desc = new EventDesc ();
			
			try {
				RefItems.RefItems_Record ref_rune_item = gi.GetRefItem();
				
				desc.State 			= state_guardian;
				desc.EventCategory 	= ec_rune;
				desc.EventAction	= ea_rune_upgrade;
				// For runes the type slot of the label holds available_class, and the level is the
				// item's EnchantedLevel.
				desc.EventLabel 	= string.Format (el_rune_upgrade, ref_rune_item.grade, ref_rune_item.available_class, ref_rune_item.ref_id, gi.EnchantedLevel);
				// gold and diff_level become the request keys cm4 and cm5 as plain decimal
				// strings; for example, gold 1500 is sent as cm4=1500.
				desc.CustomMetric.Add ("cm4", Convert.ToString (gold));
				desc.CustomMetric.Add ("cm5", Convert.ToString (diff_level));
				desc.Rest.Add (EventDescBuilder_Inventory.item_json_key, EventDescBuilder_Inventory.GetInventoryData());
			}
			catch (Exception e) {
				Debug.LogException (e);
			}
			
			return desc;
		}
		
		public static EventDesc EquipRune(GameItem gi)
		{
			var desc = new EventDesc ();
			
			try {
				RefItems.RefItems_Record ref_rune_item = gi.GetRefItem();
				
				desc.State 			= state_guardian;
				desc.EventCategory 	= ec_rune;
				desc.EventAction	= ea_rune_equip;
				desc.EventLabel 	= string.Format (el_rune_equip, ref_rune_item.grade, ref_rune_item.available_class, ref_rune_item.ref_id, gi.EnchantedLevel);
				desc.Rest.Add (EventDescBuilder_Inventory.item_json_key, EventDescBuilder_Inventory.GetInventoryData());
			}
			catch (Exception e) {
				Debug.LogException (e);
			}
			
			return desc;
		}

		/// <summary>
		/// Serialises the current user's guardian slots, taken from the sandbox singleton, into a
		/// JSON object with a single guardians array. A null anywhere in the call chain throws
		/// inside the calling builder's try block.
		/// </summary>
		public static string GetGuardianSlotData()
		{
			var list = GarriNexSandBox.instance.GetGameUserInfo ().GetUserGuardianSlot ().ToJsonArray ();
			var json = new TelteLor.MiniJSON.JsonDic ();
			json.Add(guardian_json_key, list);
			return json.ConvertToString ();
		}
	}

	/// <summary>
	/// Inventory events under /town/inventory, including the fusion result.
	/// </summary>
	public class EventDescBuilder_Inventory
	{
		public const string item_json_key		= "items";
		
		public const string state_inventory 	= "/town/inventory";
		public const string ec_inventory 		= "inventory";
		public const string ea_equip 			= "item_equip";
		public const string ea_unequip 			= "item_unequip";
		public const string ea_sell 			= "item_sell";
		public const string ea_fuse 			= "item_fuse_result";
		/// <summary>
		/// Labels hold the item's part, grade and enchant level, then the socketed gem's grade and
		/// level; for example /part2/grade4/level05/gem_grade3/gem_level01.
		/// </summary>
		public const string el_equip 			= "/part{0:0}/grade{1:0}/level{2:00}/gem_grade{3:0}/gem_level{4:00}";
		public const string el_unequip 			= "/part{0:0}/grade{1:0}/level{2:00}/gem_grade{3:0}/gem_level{4:00}";
		public const string el_sell 			= "/part{0:0}/grade{1:0}/level{2:00}/gem_grade{3:0}/gem_level{4:00}";
		/// <summary>
		/// Fusion reports the resulting guardian, so it uses the guardian label layout instead of
		/// the item one.
		/// </summary>
		public const string el_fuse				= "/grade{0:0}/type{1:0}/guardian_ref_id{2:000000}/level{3:00}";
		
		public static EventDesc Equip(GameItem gi)
		{
			var desc = new EventDesc ();
			
			try {
				RefItems.RefItems_Record ref_item = gi.GetRefItem();
				RefItems.RefItems_Record ref_gem_item = null;

				// A missing gem is allowed; both gem fields then report 0, and the label ends in
				// /gem_grade0/gem_level00.
				GameItem gem = gi.GetAttachmentItem (GameItemModel.ATTACHMENT_POS.GEM);
				if (gem != null) {
					ref_gem_item = gem.GetRefItem();
				}
				
				desc.State 			= state_inventory;
				desc.EventCategory 	= ec_inventory;
				desc.EventAction	= ea_equip;
				desc.EventLabel 	= string.Format (el_equip, ref_item.type, ref_item.grade, gi.EnchantedLevel, ref_gem_item != null ? ref_gem_item.grade : (byte)0, gem != null ? gem.EnchantedLevel : 0);
				desc.Rest.Add (item_json_key, GetInventoryData());
			}
			catch (Exception e) {
				Debug.LogException (e);
			}
			
			return desc;
		}
		
		public static EventDesc Unequip(GameItem gi)
		{
			var desc = new EventDesc ();
			
			try {
				RefItems.RefItems_Record ref_item = gi.GetRefItem();
				RefItems.RefItems_Record ref_gem_item = null;

				GameItem gem = gi.GetAttachmentItem (GameItemModel.ATTACHMENT_POS.GEM);
				if (gem != null) {
					ref_gem_item = gem.GetRefItem();
				}
				
				desc.State 			= state_inventory;
				desc.EventCategory 	= ec_inventory;
				desc.EventAction	= ea_unequip;
				desc.EventLabel 	= string.Format (el_unequip, ref_item.type, ref_item.grade, gi.EnchantedLevel, ref_gem_item != null ? ref_gem_item.grade : (byte)0, gem != null ? gem.EnchantedLevel : 0);
				desc.Rest.Add (item_json_key, GetInventoryData());
			}
			catch (Exception e) {
				Debug.LogException (e);
			}
			
			return desc;
		}
		
		public static EventDesc Sell(GameItem gi)
		{
			var desc = new EventDesc ();
			
			try {
				RefItems.RefItems_Record ref_item = gi.GetRefItem();
				RefItems.RefItems_Record ref_gem_item = null;

				GameItem gem = gi.GetAttachmentItem (GameItemModel.ATTACHMENT_POS.GEM);
				if (gem != null) {
					ref_gem_item = gem.GetRefItem();
				}
				
				desc.State 			= state_inventory;
				desc.EventCategory 	= ec_inventory;
				desc.EventAction	= ea_sell;
				desc.EventLabel 	= string.Format (el_sell, ref_item.type, ref_item.grade, gi.EnchantedLevel, ref_gem_item != null ? ref_gem_item.grade : (byte)0, gem != null ? gem.EnchantedLevel : 0);
				desc.Rest.Add (item_json_key, GetInventoryData());
			}
			catch (Exception e) {
				Debug.LogException (e);
			}
			
			return desc;
		}
		
		public static EventDesc Fuse(Guardian g)
		{
			var desc = new EventDesc ();
			
			try {
				RefGuardian.RefGuardian_Record ref_g = RefGuardian.GetGuardian(g.RefId);
				
				desc.State 			= state_inventory;
				desc.EventCategory 	= ec_inventory;
				desc.EventAction	= ea_fuse;
				desc.EventLabel 	= string.Format (el_fuse, ref_g.grade, ref_g.type, ref_g.ref_id, g.Level);
				// Only the guardian is described, but both snapshots are attached: inventory, and
				// guardian slots under the guardian builder's key.
				desc.Rest.Add (item_json_key, GetInventoryData());
				desc.Rest.Add (EventDescBuilder_Guardian.guardian_json_key, EventDescBuilder_Guardian.GetGuardianSlotData());
			}
			catch (Exception e) {
				Debug.LogException (e);
			}
			
			return desc;
		}

		/// <summary>
		/// Same shape as GetGuardianSlotData, but for the current character's inventory, wrapped as
		/// an object with one items array. Builders in three classes call it.
		/// </summary>
		public static string GetInventoryData()
		{
			var list = GarriNexSandBox.instance.GetGameUserInfo ().GetCurCharacter().GetInventory().ToJsonArray ();
			var json = new TelteLor.MiniJSON.JsonDic ();
			json.Add(item_json_key, list);
			return json.ConvertToString ();
		}
	}
	
	/// <summary>
	/// Smithy actions on equipment and gems, all under /town/smithy. The action name upgrade also
	/// appears in the guardian builder, and only the smithy category tells them apart.
	/// </summary>
	public class EventDescBuilder_Item
	{
		public const string state_smithy		= "/town/smithy";
		public const string ec_smithy			= "smithy";
		public const string ea_item_enchant			= "upgrade";
		public const string ea_socket_enchant		= "upgrade_gem";
		public const string ea_socket_equip			= "replace_gem";
		public const string ea_item_start_disassemble	= "disassemble";
		public const string ea_item_result_disassemble	= "disassemble_result";
		public const string el_item_enchant			= "/part{0:0}/grade{1:0}/level{2:00}";
		/// <summary>
		/// Gem labels use the gem's sub_type as the part; sub_type 1, grade 2, level 3 and ref id
		/// 42 give /gem_part1/gem_grade2/gem_level03/gem_ref_id00042.
		/// </summary>
		public const string el_socket_enchant		= "/gem_part{0:0}/gem_grade{1:0}/gem_level{2:00}/gem_ref_id{3:00000}";
		public const string el_socket_equip			= "/part{0:0}/grade{1:0}/level{2:00}/gem_ref_id{3:00000}/gem_level{4:00}";
		public const string el_item_start_disassemble	= "/part{0:0}/grade{1:0}/level{2:00}";
		public const string el_item_result_disassemble	= "/gem_part{0:0}/gem_grade{1:0}/gem_level{2:00}";
		
		public static EventDesc EnchantItem(GameItem gi, long gold, int diff_level)
		{
			var desc = new EventDesc ();
			
			try {
				// This factory looks the record up through RefItems.GetRefItem by RefId, while the
				// others ask the item for its record.
				RefItems.RefItems_Record ref_equip = RefItems.GetRefItem(gi.RefId);
				
				desc.State 			= state_smithy;
				desc.EventCategory 	= ec_smithy;
				desc.EventAction	= ea_item_enchant;
				desc.EventLabel 	= string.Format (el_item_enchant, ref_equip.type, ref_equip.grade, gi.EnchantedLevel);
				desc.CustomMetric.Add ("cm4", Convert.ToString (gold));
				desc.CustomMetric.Add ("cm5", Convert.ToString (diff_level));
				desc.Rest.Add (EventDescBuilder_Inventory.item_json_key, EventDescBuilder_Inventory.GetInventoryData());
			}
			catch (Exception e) {
				Debug.LogException (e);
			}
			
			return desc;
		}

		public static EventDesc EnchantSocket(GameItem gi, long gold, int diff_level)
		{
			var desc = new EventDesc ();

			try {
				RefItems.RefItems_Record ref_gem = gi.GetRefItem();

				desc.State 			= state_smithy;
				desc.EventCategory 	= ec_smithy;
				desc.EventAction	= ea_socket_enchant;
				// Here gi is the gem itself, so its own ref id and level fill the label.
				desc.EventLabel 	= string.Format(el_socket_enchant, ref_gem.sub_type, ref_gem.grade, gi.EnchantedLevel, gi.RefId);
				desc.CustomMetric.Add ("cm4", Convert.ToString (gold));
				desc.CustomMetric.Add ("cm5", Convert.ToString (diff_level));
				desc.Rest.Add (EventDescBuilder_Inventory.item_json_key, EventDescBuilder_Inventory.GetInventoryData());
			}
			catch (Exception e) {
				Debug.LogException (e);
			}

			return desc;
		}

		public static EventDesc EquipSocket(GameItem gi_equip, GameItem gi_socket)
		{
			var desc = new EventDesc ();

			try {
				RefItems.RefItems_Record ref_item = gi_equip.GetRefItem();
				RefItems.RefItems_Record ref_gem_item = gi_socket.GetRefItem();

				desc.State 			= state_smithy;
				desc.EventCategory 	= ec_smithy;
				desc.EventAction	= ea_socket_equip;
				// The label joins the equipment's part, grade and level with the socket item's ref
				// id and level.
				desc.EventLabel 	= string.Format(el_socket_equip, ref_item.type, ref_item.grade, gi_equip.EnchantedLevel, gi_socket.RefId, gi_socket.EnchantedLevel);
				desc.Rest.Add (EventDescBuilder_Inventory.item_json_key, EventDescBuilder_Inventory.GetInventoryData());
			}
			catch (Exception e) {
				Debug.LogException (e);
			}

			return desc;
		}

		public static EventDesc DisassembleItemStart(GameItem gi_equip)
		{
			var desc = new EventDesc ();

			try {
				RefItems.RefItems_Record ref_equip = gi_equip.GetRefItem();

				desc.State 			= state_smithy;
				desc.EventCategory 	= ec_smithy;
				desc.EventAction	= ea_item_start_disassemble;
				// Only the starting item is described, and no inventory snapshot is attached to
				// this event.
				desc.EventLabel 	= string.Format(el_item_start_disassemble, ref_equip.type, ref_equip.grade, gi_equip.EnchantedLevel);
			}
			catch (Exception e) {
				Debug.LogException (e);
			}

			return desc;}

		public static EventDesc DisassembleItemResult(GameItem gi_socket)
		{
			var desc = new EventDesc ();
			
			try {
				RefItems.RefItems_Record ref_gem_item = gi_socket.GetRefItem();
				
				desc.State 			= state_smithy;
				desc.EventCategory 	= ec_smithy;
				desc.EventAction	= ea_item_result_disassemble;
				// The socket item's sub_type, grade and level fill the label, and an inventory
				// snapshot goes with it.
				desc.EventLabel 	= string.Format(el_item_result_disassemble, ref_gem_item.sub_type, ref_gem_item.grade, gi_socket.EnchantedLevel);
				desc.Rest.Add (EventDescBuilder_Inventory.item_json_key, EventDescBuilder_Inventory.GetInventoryData());
			}
			catch (Exception e) {
				Debug.LogException (e);
			}
			
			return desc;
		}
	}
	
	
	/// <summary>
	/// Skill events under /town/skill, which carry no snapshots.
	/// </summary>
	public class EventDescBuilder_Skill
	{
		public const string state_skill			= "/town/skill";
		public const string ec_skill			= "skill";
		public const string ea_reset			= "reset";
		public const string ea_learn			= "learn";
		public const string el_learn			= "/skill_ref_id{0:000000}/level{1:00}";
		
		public static EventDesc Reset()
		{
			var desc = new EventDesc ();
			
			try {
				desc.State 			= state_skill;
				desc.EventCategory 	= ec_skill;
				// No label is set, so the sender leaves el out along with the other empty fields.
				desc.EventAction	= ea_reset;
			}
			catch (Exception e) {
				Debug.LogException (e);
			}
			
			return desc;
		}
		
		public static EventDesc Learn(int skill_ref_id, short level)
		{
			var desc = new EventDesc ();
			
			try {
				desc.State 			= state_skill;
				desc.EventCategory 	= ec_skill;
				desc.EventAction	= ea_learn;
				// For example, skill 123 at level 4 gives /skill_ref_id000123/level04.
				desc.EventLabel 	= string.Format (el_learn, skill_ref_id, level);
			}
			catch (Exception e) {
				Debug.LogException (e);
			}
			
			return desc;
		}
	}
}
