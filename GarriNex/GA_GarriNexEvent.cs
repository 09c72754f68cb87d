/*
 * Turns game actions into named events for the GA analytics API: each static method builds a
 * colon-separated event name from its arguments and sends it through GA.API.Design.NewEvent, or
 * through GA.API.Business.NewEvent for purchases. Most methods stand alone and only pick a name
 * template with a switch. Two parts keep state between calls: the acquisition funnel stores its
 * furthest step in PlayerPrefs so each step is reported once per stored value, and the access
 * timer keeps a static start time that Start_AccessTime sets and End_AccessTime reads and then
 * resets.
 */
using UnityEngine;
using GarriNex.SandBox;


namespace GarriNex {
    /// <summary>
    /// Every method is static, so callers use the class name. Nothing depends on an instance in the
    /// scene, and the empty Start and Update do nothing.
    /// </summary>
    public class GA_GarriNexEvent : MonoBehaviour {
	/// <summary>
	/// Holds the Time.realtimeSinceStartup value from the last Start_AccessTime or End_AccessTime
	/// call. All callers share it, so overlapping timings overwrite each other. If no start call
	/// came first, it is 0 and durations count from application start.
	/// </summary>
	static float begin_time;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}


	/// <summary>
	/// Returns true only when the step key is strictly greater than the stored furthest key. The
	/// stored value defaults to 0, so on a fresh install any key above 0 passes and a key of 0
	/// never does. Example: with 305 stored, 306 passes, while 305 and 300 are rejected.
	/// </summary>
	public static bool Check_AcqFunnelStep(int step) {
		int saved = PlayerPrefs.GetInt("GA_AcqFunnelStep", 0);

		if (saved >= step)
			return false;
		else
			return true;
	}
	/// <summary>
	/// Overwrites the stored key without comparing. Callers check first so that the stored value
	/// only grows. PlayerPrefs keeps it across sessions, so a step already reported is not sent
	/// again after a restart.
	/// </summary>
	public static void Save_AcqFunnelStep(int step) {
		PlayerPrefs.SetInt("GA_AcqFunnelStep", step);
	}

	/// <summary>
	/// The key for a main step is its enum value times 100, so step 3 gives 300. The name pads the
	/// number to two digits before the enum name, so step 3 gives "AcqFunnel:03" followed by the
	/// name. Once any sub-step of this step or any later step has been saved, this call sends
	/// nothing.
	/// </summary>
	public static void WriteEvent_AcqFunnel(FunnelStep step) {
		if (Check_AcqFunnelStep((int)step*100) == false)
			return;
		Save_AcqFunnelStep((int)step*100);

		GA.API.Design.NewEvent("AcqFunnel:" + ((int)step).ToString("D2")+ step.ToString());
	}
	/// <summary>
	/// The key is step times 100 plus sub_step, so step 3 with sub_step 5 gives 305 and the name
	/// "AcqFunnel:03&lt;step&gt;:05&lt;sub_name&gt;". sub_step must stay within 1 to 99 to keep its
	/// place in the order. A sub_step of 0 gives the same key as the plain step, and 100 gives the
	/// same key as the next step's base.
	/// </summary>
	public static void WriteEvent_AcqFunnel(FunnelStep step, int sub_step, string sub_name) {
		if (Check_AcqFunnelStep((int)step*100+sub_step) == false)
			return;
		Save_AcqFunnelStep((int)step*100+sub_step);

		GA.API.Design.NewEvent("AcqFunnel:" + ((int)step).ToString("D2")+ step.ToString() +":"+ sub_step.ToString("D2") + sub_name);
	}


	/// <summary>
	/// Call this before the first End_AccessTime of a sequence. realtimeSinceStartup keeps running
	/// when Time.timeScale changes, so paused or slowed gameplay does not shorten the measured
	/// time.
	/// </summary>
	public static void Start_AccessTime() {
		begin_time = Time.realtimeSinceStartup;
	}

	/// <summary>
	/// Sends the seconds since the last start or end call, then restarts the clock. Consecutive
	/// calls therefore measure back-to-back intervals. Example: start at 2.0 s, end "Login" at 5.5
	/// s, end "Lobby" at 6.0 s sends 3.5 and then 0.5.
	/// </summary>
	public static void End_AccessTime(string step) {
		WriteEvent_Access(step, Time.realtimeSinceStartup - begin_time);
		Start_AccessTime();	// restart timing for the next step
	}

	/// <summary>
	/// Sends the duration as the event value under the name "Access:" plus the step.
	/// </summary>
	public static void WriteEvent_Access(string step, float time) {
		GA.API.Design.NewEvent("Access:"+step, time);
	}

	/// <summary>
	/// Reports a purchase using the price that RefPurchaseInfo stores for product_ref_id. USD
	/// prices are multiplied by 100 before the int cast, so the amount goes out in cents. Example:
	/// 2.5 becomes 250. KRW prices are cast without scaling. A market type with no case here sends
	/// no event.
	/// </summary>
	public static void WriteEvent_Business(string item_code, int product_ref_id) {
		// The market type and the global flag decide which currency applies to the same stored
		// price.
		switch (AppControl.instance.GetMarketType()) {
			case MarketType.AppStore:
				GA.API.Business.NewEvent(item_code, "USD", (int)(GarriNex.SandBox.RefPurchaseInfo.GetInstance().GetPrice(product_ref_id) * 100));
				break;
			case MarketType.PlayGoogle:
				if (AppControl.instance.IsGlobalVersion() == false) { // local (won)
					GA.API.Business.NewEvent(item_code, "KRW", (int)GarriNex.SandBox.RefPurchaseInfo.GetInstance().GetPrice(product_ref_id));
				}else{		// global (dollar)
					GA.API.Business.NewEvent(item_code, "USD", (int)(GarriNex.SandBox.RefPurchaseInfo.GetInstance().GetPrice(product_ref_id) * 100));
				}
				break;
			case MarketType.TStore:
				GA.API.Business.NewEvent(item_code, "KRW", (int)GarriNex.SandBox.RefPurchaseInfo.GetInstance().GetPrice(product_ref_id));
				break;
		}
	}




	// START                BATTLE TYPE


	public static void WriteEvent_StageUsage(BattleType battle_type, int season, int area, int stage, int player_level) {
		// Stays as the event name when battle_type matches none of the cases.
		string design_name = "StageUsage:Unknown..";
		switch (battle_type) {
			// Regular stages include season, area and stage. Area and stage are padded to three
			// digits and season is not, so season 2, area 4, stage 15 gives
			// "Season2:Area004:Stage015". The Event cases keep only the stage number, and Raid and
			// Challenge keep no numbers.
			case BattleType.Regular: 		design_name = string.Format("StageUsage:Regular:Season{0}:Area{1}:Stage{2}", season, area.ToString("D3"), stage.ToString("D3"));		break;
			case BattleType.EventGold:		design_name = string.Format("StageUsage:Event(Gold):Stage{0}", stage.ToString("D3"));		break;
			case BattleType.EventItemBox:	design_name = string.Format("StageUsage:Event(SoulStone):Stage{0}", stage.ToString("D3"));		break;
			case BattleType.EventXP:		design_name = string.Format("StageUsage:Event(XP):Stage{0}", stage.ToString("D3"));		break;
			case BattleType.EventTrain:		design_name = string.Format("StageUsage:Event(Train):Stage{0}", stage.ToString("D3"));		break;
			case BattleType.EventAccessory1:		design_name = string.Format("StageUsage:Event(Accessory1):Stage{0}", stage.ToString("D3"));		break;
			case BattleType.EventAccessory2:		design_name = string.Format("StageUsage:Event(Accessory2):Stage{0}", stage.ToString("D3"));		break;
			case BattleType.EventMoon:		design_name = string.Format("StageUsage:Event(Moon):Stage{0}", stage.ToString("D3"));		break;
			case BattleType.EventStar:		design_name = string.Format("StageUsage:Event(Star):Stage{0}", stage.ToString("D3"));		break;
			case BattleType.EventSun:		design_name = string.Format("StageUsage:Event(Sun):Stage{0}", stage.ToString("D3"));		break;
			case BattleType.Raid:			design_name = string.Format("StageUsage:Raid");			break;
			case BattleType.Challenge:		design_name = string.Format("StageUsage:Challenge");		break;
		}
		// The player level, converted to float, is the event value. Within each stage name the
		// analytics side therefore groups the events by level.
		GA.API.Design.NewEvent(design_name, (float)player_level);
	}
	
	/// <summary>
	/// Uses the same naming as WriteEvent_StageUsage with the "StageFailure" prefix and the player
	/// level as the value. A change to one template usually has to be made in all three stage
	/// methods.
	/// </summary>
	public static void WriteEvent_StageFailure(BattleType battle_type, int season, int area, int stage, int player_level) {
		string design_name = "StageFailure:Unknown..";
		switch (battle_type) {
			case BattleType.Regular: 		design_name = string.Format("StageFailure:Regular:Season{0}:Area{1}:Stage{2}", season, area.ToString("D3"), stage.ToString("D3"));		break;
			case BattleType.EventGold:		design_name = string.Format("StageFailure:Event(Gold):Stage{0}", stage.ToString("D3"));		break;
			case BattleType.EventItemBox:	design_name = string.Format("StageFailure:Event(SoulStone):Stage{0}", stage.ToString("D3"));		break;
			case BattleType.EventXP:		design_name = string.Format("StageFailure:Event(XP):Stage{0}", stage.ToString("D3"));		break;
			case BattleType.EventTrain:		design_name = string.Format("StageFailure:Event(Train):Stage{0}", stage.ToString("D3"));		break;
			case BattleType.EventAccessory1:		design_name = string.Format("StageFailure:Event(Accessory1):Stage{0}", stage.ToString("D3"));		break;
			case BattleType.EventAccessory2:		design_name = string.Format("StageFailure:Event(Accessory2):Stage{0}", stage.ToString("D3"));		break;
			case BattleType.EventMoon:		design_name = string.Format("StageFailure:Event(Moon):Stage{0}", stage.ToString("D3"));		break;
			case BattleType.EventStar:		design_name = string.Format("StageFailure:Event(Star):Stage{0}", stage.ToString("D3"));		break;
			case BattleType.EventSun:		design_name = string.Format("StageFailure:Event(Sun):Stage{0}", stage.ToString("D3"));		break;
			case BattleType.Raid:			design_name = string.Format("StageFailure:Raid");			break;
			case BattleType.Challenge:		design_name = string.Format("StageFailure:Challenge");		break;
		}
		GA.API.Design.NewEvent(design_name, (float)player_level);
	}
	
	/// <summary>
	/// Uses the same naming as the usage and failure methods with the "StageClear" prefix. The
	/// three methods differ only in that prefix.
	/// </summary>
	public static void WriteEvent_StageClear(BattleType battle_type, int season, int area, int stage, int player_level) {
		string design_name = "StageClear:Unknown..";
		switch (battle_type) {
			case BattleType.Regular: 		design_name = string.Format("StageClear:Regular:Season{0}:Area{1}:Stage{2}", season, area.ToString("D3"), stage.ToString("D3"));		break;
			case BattleType.EventGold:		design_name = string.Format("StageClear:Event(Gold):Stage{0}", stage.ToString("D3"));		break;
			case BattleType.EventItemBox:	design_name = string.Format("StageClear:Event(SoulStone):Stage{0}", stage.ToString("D3"));		break;
			case BattleType.EventXP:		design_name = string.Format("StageClear:Event(XP):Stage{0}", stage.ToString("D3"));		break;
			case BattleType.EventTrain:		design_name = string.Format("StageClear:Event(Train):Stage{0}", stage.ToString("D3"));		break;
			case BattleType.EventAccessory1:		design_name = string.Format("StageClear:Event(Accessory1):Stage{0}", stage.ToString("D3"));		break;
			case BattleType.EventAccessory2:		design_name = string.Format("StageClear:Event(Accessory2):Stage{0}", stage.ToString("D3"));		break;
			case BattleType.EventMoon:		design_name = string.Format("StageClear:Event(Moon):Stage{0}", stage.ToString("D3"));		break;
			case BattleType.EventStar:		design_name = string.Format("StageClear:Event(Star):Stage{0}", stage.ToString("D3"));		break;
			case BattleType.EventSun:		design_name = string.Format("StageClear:Event(Sun):Stage{0}", stage.ToString("D3"));		break;
			case BattleType.Raid:			design_name = string.Format("StageClear:Raid");				break;
			case BattleType.Challenge:		design_name = string.Format("StageClear:Challenge");		break;
		}
		GA.API.Design.NewEvent(design_name, (float)player_level);
	}



	/// <summary>
	/// Builds a hierarchical name that starts with "Economy:Gold:Earn:Battle", using the same
	/// battle-type split and three-digit padding as the stage methods. A battle type without a case
	/// keeps the placeholder name above.
	/// </summary>
	public static void WriteEvent_Economy_GetGold_InBattle(BattleType battle_type, int season, int area, int stage, long gold_count) {
		string design_name = "Economy:Unknown.. - InBattle";

		switch (battle_type) {
			// Regular battles add season, area and stage. For example, season 1, area 2, stage 3
			// ends in "Season1:Area002:Stage003".
			case BattleType.Regular: 		design_name = string.Format("Economy:Gold:Earn:Battle:Regular:Season{0}:Area{1}:Stage{2}", season, area.ToString("D3"), stage.ToString("D3"));
				break;
			case BattleType.EventGold: 		design_name = string.Format("Economy:Gold:Earn:Battle:Event:Gold:Stage{0}", stage.ToString("D3"));
				break;
			case BattleType.EventItemBox: 	design_name = string.Format("Economy:Gold:Earn:Battle:Event:SoulStone:Stage{0}", stage.ToString("D3"));
				break;
			case BattleType.EventXP: 		design_name = string.Format("Economy:Gold:Earn:Battle:Event:XP:Stage{0}", stage.ToString("D3"));
				break;
			case BattleType.EventTrain: 	design_name = string.Format("Economy:Gold:Earn:Battle:Event:Train:Stage{0}", stage.ToString("D3"));
				break;
			case BattleType.EventAccessory1: 	design_name = string.Format("Economy:Gold:Earn:Battle:Event:Accessory1:Stage{0}", stage.ToString("D3"));
				break;
			case BattleType.EventAccessory2: 	design_name = string.Format("Economy:Gold:Earn:Battle:Event:Accessory2:Stage{0}", stage.ToString("D3"));
				break;
			case BattleType.EventMoon: 		design_name = string.Format("Economy:Gold:Earn:Battle:Event:Moon:Stage{0}", stage.ToString("D3"));
				break;
			case BattleType.EventStar: 		design_name = string.Format("Economy:Gold:Earn:Battle:Event:Star:Stage{0}", stage.ToString("D3"));
			break;
			case BattleType.EventSun: 		design_name = string.Format("Economy:Gold:Earn:Battle:Event:Sun:Stage{0}", stage.ToString("D3"));
				break;
			case BattleType.Raid:			design_name = string.Format("Economy:Gold:Earn:Battle:Raid");
				break;
		}
		// The gold amount is a long and is sent as a float. Above 16,777,216 a float cannot hold
		// every integer, so very large amounts may be rounded.
		GA.API.Design.NewEvent(design_name, (float)gold_count);
	}
	
	/// <summary>
	/// Appends the caller's name to a path chosen by the gold source. Sold items, guardians and
	/// runes share the "Sold" segment and then split by kind. A source without a case keeps the
	/// placeholder name.
	/// </summary>
	public static void WriteEvent_Economy_GetGold_InContents(ContentsType contents_type, string name, long gold_count) {
		string design_name = "Economy:Unknown.. - InContents";
		
		switch(contents_type) {
			case ContentsType.Achievement: 		design_name = string.Format("Economy:Gold:Earn:Achi:{0}", name);		break;
			case ContentsType.Quest: 			design_name = string.Format("Economy:Gold:Earn:Quest:{0}", name);		break;
			case ContentsType.SoldItem: 		design_name = string.Format("Economy:Gold:Earn:Sold:Item:{0}", name);	break;
			case ContentsType.SoldGuardian: 	design_name = string.Format("Economy:Gold:Earn:Sold:Guardian:{0}", name);	break;
			case ContentsType.PostBox: 			design_name = string.Format("Economy:Gold:Earn:PostBox:{0}", name);		break;
			case ContentsType.SoldRune: 		design_name = string.Format("Economy:Gold:Earn:Sold:Rune:{0}", name);	break;
		}
		GA.API.Design.NewEvent(design_name, (float)gold_count);
	}

	/// <summary>
	/// Names a gold spend by what it was spent on. Gear, guardian, ascend, rune and gem upgrades
	/// all sit under "Enhance", while evolution and growth have their own segments. The amount is
	/// the event value.
	/// </summary>
	public static void WriteEvent_Economy_UseGold(ContentsType contents_type, string name, long gold_count) {
		string design_name = "Economy:Unknown.. - UseGold";

		switch(contents_type) {
			case ContentsType.EnhanceEquip:			design_name = string.Format("Economy:Gold:Spend:Enhance:Equip:{0}", name);			break;
			case ContentsType.EnhanceGuardian:		design_name = string.Format("Economy:Gold:Spend:Enhance:Guardian:{0}", name);		break;
			case ContentsType.GuardianExceed:		design_name = string.Format("Economy:Gold:Spend:Enhance:Ascend:{0}", name);			break;
			case ContentsType.RuneEnchant:			design_name = string.Format("Economy:Gold:Spend:Enhance:RuneUpgrade:{0}", name);	break;
			case ContentsType.EnhanceGem:			design_name = string.Format("Economy:Gold:Spend:Enhance:GemUpgrade:{0}", name);	break;
			case ContentsType.ChangeOptionGem:		design_name = string.Format("Economy:Gold:Spend:Enhance:ChangeOptionGem:{0}", name);	break;
			case ContentsType.MakeSocketGem:		design_name = string.Format("Economy:Gold:Spend:Enhance:MakeGem:{0}", name);	break;
			case ContentsType.GuardianEvolution:	design_name = string.Format("Economy:Gold:Spend:Evolution:Guardian:{0}", name);	break;
			case ContentsType.GuardianGrowth:		design_name = string.Format("Economy:Gold:Spend:Growth:Guardian:{0}", name);	break;
		}
		GA.API.Design.NewEvent(design_name, (float)gold_count);
	}

	/// <summary>
	/// Only achievement, quest and post box are named ruby sources. Any other contents type is sent
	/// under the placeholder name with its count.
	/// </summary>
	public static void WriteEvent_Economy_GetRuby_InContents(ContentsType contents_type, string name, long ruby_count) {
		string design_name = "Economy:Unknown.. - GetRuby_Incontents";
		
		switch(contents_type) {
			case ContentsType.Achievement: 		design_name = string.Format("Economy:Ruby:Earn:Achi:{0}", name);		break;
			case ContentsType.Quest: 			design_name = string.Format("Economy:Ruby:Earn:Quest:{0}", name);		break;
			case ContentsType.PostBox: 			design_name = string.Format("Economy:Ruby:Earn:PostBox:{0}", name);		break;
		}
		GA.API.Design.NewEvent(design_name, (float)ruby_count);
	}

	/// <summary>
	/// The event name depends only on contents_type. The name argument does not appear in any of
	/// these templates, so every purchase of one kind shares a single name, and only the ruby count
	/// as value separates them.
	/// </summary>
	public static void WriteEvent_Economy_UseRuby(ContentsType contents_type, string name, long ruby_count) {
		string design_name = "Economy:Unknown.. - UseRuby";

		switch(contents_type) {
			case ContentsType.CashSummon:			design_name = string.Format("Economy:Ruby:Spend:CashSummon");			break;
			case ContentsType.CashSummon_x10:		design_name = string.Format("Economy:Ruby:Spend:CashSummon_x10");		break;
			case ContentsType.Speed2x:				design_name = string.Format("Economy:Ruby:Spend:Speed2x");			break;
			case ContentsType.ExpandInven:			design_name = string.Format("Economy:Ruby:Spend:ExpandInven");			break;
			case ContentsType.ExpandGuardianSlot:	design_name = string.Format("Economy:Ruby:Spend:ExpandGuardianSlot");		break;
			case ContentsType.ReuseFriend:			design_name = string.Format("Economy:Ruby:Spend:ReuseFriend");			break;
			case ContentsType.Reforge:				design_name = string.Format("Economy:Ruby:Spend:Reforge");			break;
		}
		GA.API.Design.NewEvent(design_name, (float)ruby_count);
	}


	// END                  ECONOMY  ========================================






	// START                SHOP  ========================================


	public static void WriteEvent_Shop_BuyCashItem(int category, string name, int ruby_count) {
		// category is a plain number: 1 ruby, 2 gold, 3 guardian, 4 consumable. Other values keep
		// the placeholder. The ruby count paid is the value.
		string design_name = "Shop:Unknown...";
		switch (category) {
			case 1:		design_name = string.Format("Shop:Ruby:{0}", name);			break;
			case 2:		design_name = string.Format("Shop:Gold:{0}", name);			break;
			case 3:		design_name = string.Format("Shop:Guardian:{0}", name);		break;
			case 4:		design_name = string.Format("Shop:Consumable:{0}", name);	break;
		}
		GA.API.Design.NewEvent(design_name, (float)ruby_count);
	}

	// END                   SHOP  ========================================





	// START                COMPLETE RECORDS  ========================================


	public static void WriteEvent_CompleteContent(byte content_type, string name) {
		// content_type 1 means quest and 2 means achievement. The event has no value, so only its
		// count is recorded.
		string design_name = "Content:Unknown...";
		switch (content_type) {
			case 1:	design_name = string.Format("Content:Quest:{0}", name);	break;
			case 2:	design_name = string.Format("Content:Achi:{0}", name);	break;
		}
		GA.API.Design.NewEvent(design_name);
	}

	// END                  COMPLETE RECORDS  ========================================




	// START                GUARDIAN  ========================================
	public static void WriteEvent_ObtainedGuardian(string name, int guardian_type, ObtainedWhere where) {
		// Sends two events for every call: one naming the guardian and its source, and one naming
		// only its type. Per-guardian counts and per-type totals can then be read separately.
		string design_name = "Guardian:Unknown...";
		switch (where) {
		case ObtainedWhere.GuardianStone:		design_name = string.Format("Guardian:Obtained:Who:{0}:Where:{1}", name, "GuardianStone");		break;
		case ObtainedWhere.Gacha_Friend:			
			design_name = string.Format("Guardian:Obtained:Who:{0}:Where:{1}", name, "Gacha_Friend");
			break;
		// A cash summon first sends an extra event under one fixed name, so that event counts
		// every cash summon whoever is obtained. This case sends three events in all.
		case ObtainedWhere.Gacha_Cash:
			GA.API.Design.NewEvent("Guardian:Obtained:Cash_Summon_Count");
			design_name = string.Format("Guardian:Obtained:Who:{0}:Where:{1}", name, "Gacha_Cash");
			break;
			case ObtainedWhere.Achi:				design_name = string.Format("Guardian:Obtained:Who:{0}:Where:{1}", name, "Achivement");		break;
		case ObtainedWhere.PostBox:				design_name = string.Format("Guardian:Obtained:Who:{0}:Where:{1}", name, "PostBox");		break;
		}
		GA.API.Design.NewEvent(design_name);

		design_name = "Guardian:Unknown 2...";
		// guardian_type 1, 2 and 3 map to Star, Moon and Sun. Any other number keeps the
		// placeholder name, which is still sent.
		switch (guardian_type) {
		case 1: design_name = string.Format("Guardian:Obtained:Type:{0}", "Star");		break;
		case 2: design_name = string.Format("Guardian:Obtained:Type:{0}", "Moon");		break;
		case 3: design_name = string.Format("Guardian:Obtained:Type:{0}", "Sun");		break;
		}
		GA.API.Design.NewEvent(design_name);
	}

	/// <summary>
	/// Uses the same name pattern as WriteEvent_ObtainedGuardian with "Discarded" and a reason.
	/// Replace is not mapped here, so it keeps the placeholder.
	/// </summary>
	public static void WriteEvent_DiscardedGuardian(string guardian_name, int guardian_type, DiscardWhy why) {
		string design_name = "Guardian:Unknown 3...";
		switch (why) {
		case DiscardWhy._Sold:			design_name = string.Format("Guardian:Discarded:Who:{0}:Why:{1}", guardian_name, "Sold");		break;
		case DiscardWhy._Material:		design_name = string.Format("Guardian:Discarded:Who:{0}:Why:{1}", guardian_name, "Material");		break;
		case DiscardWhy._Fusion:		design_name = string.Format("Guardian:Discarded:Who:{0}:Why:{1}", guardian_name, "Fusion");		break;
		case DiscardWhy._SummonAgain:		design_name = string.Format("Guardian:Discarded:Who:{0}:Why:{1}", guardian_name, "SummonAgain");		break;
		case DiscardWhy._Material_Exceed:	design_name = string.Format("Guardian:Discarded:Who:{0}:Why:{1}", guardian_name, "Ascend");		break;
		case DiscardWhy._Material_Rune:		design_name = string.Format("Guardian:Discarded:Who:{0}:Why:{1}", guardian_name, "Rune");		break;
		}
		GA.API.Design.NewEvent(design_name);

		design_name = "Guardian:Unknown 4...";
		// The type event is sent before the second switch below sets the reason name again.
		switch (guardian_type) {
		case 1: design_name = string.Format("Guardian:Discarded:Type:{0}", "Star");	break;
		case 2: design_name = string.Format("Guardian:Discarded:Type:{0}", "Moon");	break;
		case 3: design_name = string.Format("Guardian:Discarded:Type:{0}", "Sun");	break;
		}
		GA.API.Design.NewEvent(design_name);
		switch (why) {
		case DiscardWhy._Sold:			design_name = string.Format("Guardian:Discarded:Who:{0}:Why:{1}", guardian_name, "Sold");		break;
		case DiscardWhy._Material:		design_name = string.Format("Guardian:Discarded:Who:{0}:Why:{1}", guardian_name, "Material");		break;
		case DiscardWhy._Fusion:		design_name = string.Format("Guardian:Discarded:Who:{0}:Why:{1}", guardian_name, "Fusion");	break;
		case DiscardWhy._SummonAgain:		design_name = string.Format("Guardian:Discarded:Who:{0}:Why:{1}", guardian_name, "SummonAgain");	break;
		case DiscardWhy._Material_Exceed:	design_name = string.Format("Guardian:Discarded:Who:{0}:Why:{1}", guardian_name, "Ascend");	break;
		case DiscardWhy._Material_Rune:	design_name = string.Format("Guardian:Discarded:Who:{0}:Why:{1}", guardian_name, "Rune");		break;
		}
		GA.API.Design.NewEvent(design_name);
	}

	public static void WriteEvent_EnhancedGuardian(string target_name, string mat_guardian_name, string mat_item_name = "") {
		string design_name = "Guardian:Enhanced:" + target_name;
		// mat_guardian_name and mat_item_name must not be null, because .Length is read. A
		// guardian material takes precedence: when both are non-empty, only the guardian is named.
		// When both are empty, only the target is named.
		if (mat_guardian_name.Length > 0) {
			design_name += ":WithGuardian:";
			design_name += mat_guardian_name;
		}
		else if (mat_item_name.Length > 0) {
			design_name += ":WithSoulStone:";
			design_name += mat_item_name;
		}
		GA.API.Design.NewEvent(design_name);
	}

	/// <summary>
	/// Sends one event per evolution with the guardian's name appended and no value.
	/// </summary>
	public static void WriteEvent_Evolution(string target_name) {
		string design_name = "Guardian:Evolved:" + target_name;
		GA.API.Design.NewEvent(design_name);
	}

	/// <summary>
	/// Sends two events with the same prefix, one per guardian name. The shared prefix means the
	/// material and the target count together in the same tree.
	/// </summary>
	public static void WriteEvent_FusedGuardian(string guardian_name1, string guardian_name2) {
		string design_name = "Guardian:Fused:" + guardian_name1;	// Mat
		GA.API.Design.NewEvent(design_name);
		design_name = "Guardian:Fused:" + guardian_name2;	// Target
		GA.API.Design.NewEvent(design_name);
	}

	/// <summary>
	/// Sends one event named for the result, with no value.
	/// </summary>
	public static void WriteEvent_Synthesized(string guardian_name) {
		string design_name = "Guardian:Combined:" + guardian_name;
		GA.API.Design.NewEvent(design_name);
	}
	// END                  GUARDIAN  ========================================


	public static void WriteEvent_Hero(byte class_type) {
		// class_type arrives as a byte and is compared against each ClassType value cast to byte.
		// A value with no match sends the "Guardian:Unknown 5..." name under the Guardian prefix,
		// not under Hero.
		string design_name = "Guardian:Unknown 5...";
		switch (class_type) {
		case (byte)ClassType.WARRIOR: design_name = "Hero:Created:Warrior";		break;
		case (byte)ClassType.ARCHER: design_name = "Hero:Created:Archer";		break;
		case (byte)ClassType.SORCERESS: design_name = "Hero:Created:Sorceress";	break;
		}
		GA.API.Design.NewEvent(design_name);
	}

	/// <summary>
	/// Sends one event per guardian in the array, in order. An empty array sends nothing, the same
	/// guardian listed twice is counted twice, and a null array or element throws. The English name
	/// keeps event names the same in every language.
	/// </summary>
	public static void WriteEvent_atBattleALL(Guardian[] arr_g) {
		string design_name = string.Empty;
		foreach (Guardian guardian in arr_g) {
			design_name = "Guardian:atBattle:ALL:" + guardian.GetName_en();
			GA.API.Design.NewEvent(design_name);
		}
	}
	/// <summary>
	/// Works the same way as WriteEvent_atBattleALL with the "MAX" segment, so the two counts can
	/// be compared for each guardian.
	/// </summary>
	public static void WriteEvent_atBattleMAX(Guardian[] arr_g) {
		string design_name = string.Empty;
		foreach (Guardian guardian in arr_g) {
			design_name = "Guardian:atBattle:MAX:" + guardian.GetName_en();
			GA.API.Design.NewEvent(design_name);
		}
	}
	/// <summary>
	/// Works the same way with the "atPvP:Win" prefix, one event per guardian on the winning side.
	/// </summary>
	public static void WriteEvent_atBattlePvP_Win(Guardian[] arr_g) {
		string design_name = string.Empty;
		foreach (Guardian guardian in arr_g) {
			design_name = "Guardian:atPvP:Win:" + guardian.GetName_en();
			GA.API.Design.NewEvent(design_name);
		}
	}
	/// <summary>
	/// Mirrors the win method with "Lose", so win and loss counts for each guardian line up under
	/// the same name suffix.
	/// </summary>
	public static void WriteEvent_atBattlePvP_Lose(Guardian[] arr_g) {
		string design_name = string.Empty;
		foreach (Guardian guardian in arr_g) {
			design_name = "Guardian:atPvP:Lose:" + guardian.GetName_en();
			GA.API.Design.NewEvent(design_name);
		}
	}



	public static void WriteEvent_GarriNex(int new_level, int total_clear_count) {
		string design_name = string.Format("Hero:GarriNex:New Level{0}", new_level.ToString("D3"));
		// The total clear count goes in as the value, so the dashboard can show how many clears it
		// took to reach each level; level 7 gives "Hero:GarriNex:New Level007".
		GA.API.Design.NewEvent(design_name, total_clear_count);
	}




	// START                Guardian Exceed( Ascend )   ========================================

	public static void WriteEvent_ExceedGuardian(string target_name, string mat_guardian_name) {
		// mat_guardian_name must not be null. When it is empty, the event names only the target.
		string design_name = "Guardian:Ascended:" + target_name;
		if (mat_guardian_name.Length > 0) {
			design_name += ":With:";
			design_name += mat_guardian_name;
		}
		GA.API.Design.NewEvent(design_name);
	}

	// END                Guardian Exceed    ========================================


	// START                RUNE   ========================================

	public static void WriteEvent_RootRune(string rune_name) {
		// Sends one event per rune obtained, with the rune name appended and no value.
		string design_name = "Rune:Obtained:" + rune_name;
		GA.API.Design.NewEvent(design_name);
	}
	public static void WriteEvent_RuneSocket(string target_name, string mat_guardian_name) {
		// Both names go into the event name, first the target and then the material guardian that
		// added the socket.
		string design_name = string.Format("Guardian:SocketAdded:{0}:By:{1}", target_name, mat_guardian_name);
		GA.API.Design.NewEvent(design_name);
	}
	public static void WriteEvent_RuneEnchant(string target_rune, string mat_rune) {
		// The target rune comes before "With" and the material rune after it.
		string design_name = string.Format("Rune:Upgrade:{0}:With:{1}", target_rune, mat_rune);
		GA.API.Design.NewEvent(design_name);
	}

	public static void WriteEvent_DiscardRune(string old_rune, DiscardWhy why) {
		// The name already ends in a colon. If why is not Replace, Material or Sold, the event is
		// sent with that trailing colon and no reason.
		string design_name = string.Format("Rune:Discarded:{0}:", old_rune);
		switch (why) {
		case DiscardWhy._Replace:			design_name += "Replace";	break;
		case DiscardWhy._Material:			design_name += "Material";	break;
		case DiscardWhy._Sold:				design_name += "Sold";	break;
		}
		GA.API.Design.NewEvent(design_name);
	}

	public static void WriteEvent_RuneEquip(string target_guardian, string new_rune) {
		// The arguments are reversed in the name: the new rune comes first, then "On", then the
		// guardian.
		string design_name = string.Format("Rune:Engraved:{0}:On:{1}", new_rune, target_guardian);
		GA.API.Design.NewEvent(design_name);
	}

	// END                 RUNE    ========================================






	// START                GEM    ========================================
	public static void WriteEvent_DecomposeForSocketGem(string equip_name) {
		// The trailing colon is always part of this name, so the event ends right after the
		// equipment name.
		string design_name = string.Format("Gem:Decomposed:{0}:", equip_name);
		GA.API.Design.NewEvent(design_name);
	}
	public static void WriteEvent_EquipGem(string target_equip, string gem_name) {
		// As with runes, the gem comes before "On" and the equipment after it, the reverse of the
		// argument order.
		string design_name = string.Format("Gem:Set:{0}:On:{1}", gem_name, target_equip);
		GA.API.Design.NewEvent(design_name);
	}
	public static void WriteEvent_MakeGem(string gem_name) {
		// Sends one event per crafted gem with no value. Gold spent on crafting is reported
		// separately through WriteEvent_Economy_UseGold.
		string design_name = string.Format("Gem:Make:{0}", gem_name);
		GA.API.Design.NewEvent(design_name);
	}
    // END                 GEM   =================================================
	}
}
