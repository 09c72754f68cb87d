using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GarriNex;
using GarriNex.Field;
using GarriNex.SandBox;
using TelteLor.MiniJSON;
using UnityEngine;
using Xunit;

// The battle rules of GarriNex.SandBox as FieldControl joins them: the shipped tables through the server stand-in, the
// account's character, the start reply's monsters (map 1002, monster 5002, skills 110-112 and 901-904, guardian 800001).
public class BattleTests : IDisposable
{
	// The field scene's controller without its scene: Setup* of FieldControl register the objects the same way.
	class Field : FieldControl
	{
		public override void Awake() { instance = this; }
		public override IEnumerator Start() { yield break; }
		public void Join(FieldBattleContext context, PlayerCharacter pc, FieldPC fpc)
		{
			battle_context = context;
			cur_sequence_index = 1;
			cur_pc = main_pc = fpc;
			field_battle_object_manager.Add(pc.ObjName, pc);
			foreach (KeyValuePair<int, BattleContext> seq in context.battle_context_list)
				foreach (BattleMonsterInfo bmi in seq.Value.battle_monster_info_dic.Values)
				{
					bmi.InitBattle();
					bmi.ObjGroup = "B";
					bmi.AssocSeq = seq.Key;
					bmi.ObjId = seq.Key * 100 + bmi.SlotId - 1;
					field_battle_object_manager.Add(bmi.ObjName, bmi);
				}
		}
	}

	// The field scene's controller as the editor starts it: its own Start, sign-in included.
	class DevField : FieldControl
	{
		public override void Awake() { instance = this; game_user = GarriNexSandBox.instance.GetGameUserInfo(); }
		public bool SignedIn { get { return login_for_dev_result; } }
	}

	GameServerFixture f;
	GameUser user;
	PlayerCharacter pc;
	FieldPC fpc;
	Field field;
	BattleObjectSet bos;

	public BattleTests() { Engine.Reset(); }
	public void Dispose()
	{
		ContentConfig.OnLoadContentConfig(Row("pvp_simulation", false, "pvp_record", false));
		FieldControl.instance = null;
		UI_MonsterCondition.instance = null;
		if (f != null) f.Dispose();
		Engine.Reset();
	}

	static JsonDic Row(params object[] kv)
	{
		JsonDic d = new JsonDic();
		for (int i = 0; i < kv.Length; i += 2) d[(string)kv[i]] = kv[i + 1];
		return d;
	}

	// Signs in, makes a warrior, starts map 1002, or map 1001 with the given monsters of sequence 1 (seeded rolls as in a PvP simulation).
	void Start(int seed, params int[] monster_ref_ids)
	{
		if (f != null) f.Dispose();
		f = new GameServerFixture();
		Assert.Equal("ok", f.SignIn());
		JsonDic r = new JsonDic();
		Assert.True(f.Run(f.Client.CreatePcReq("Robin", 1, r)));
		Assert.True(f.Run(f.Client.LoadCharacterData(new JsonDic(), null)));
		user = f.Client.GetGameUserInfo();
		pc = user.GetCurCharacter();

		ContentConfig.OnLoadContentConfig(Row("pvp_simulation", true, "pvp_record", true));
		user.RandomSeed = seed;
		BattleManager.InitSeed();
		if (monster_ref_ids.Length == 0)
		{
			// Map 1002: one monster 5002 in sequence 1, as start_field_battle_v2_step1_req answers it.
			Assert.True(f.Run(f.Client.StartFieldBattleV2Step1Req(1002, 0, "", "", 0, r)));
			Assert.Equal("ok", r.GetString("result"));
		}
		else
		{
			List<object> monsters = new List<object>();
			for (int i = 0; i < monster_ref_ids.Length; i++)
				monsters.Add(Row("sequence_id", 1.0, "slot_id", (double)(i + 1), "monster_ref_id", (double)monster_ref_ids[i]));
			user.OnStartFieldBattleV2Step1Req(new List<object> { Row("map_ref_id", 1001.0, "finished_sequence_id", 0.0) }, monsters);
		}

		GameObject go = new GameObject("field");
		go.SetActive(false);
		field = go.AddComponent<Field>();
		fpc = go.AddComponent<FieldPC>();
		fpc.char_data = pc;
		pc.InitBattle();
		pc.ObjGroup = "A";
		pc.AssocSeq = 0;
		pc.ObjId = 1;
		field.Awake();
		field.Join(user.GetFieldBattleContext(), pc, fpc);
		bos = field.GetBattleObjMgr().GetCurBattleObjects(1);
	}

	BattleMonsterInfo Monster(int slot) { return user.GetFieldBattleContext().GetMonsterInfo(1, slot); }
	SkillActive Skill(int id) { return pc.GetSkillActive().FindSkill(id); }

	// What FieldControl.OnEvent_Hit and FieldMonster.Hit / FieldPC.Hit do with a landed result.
	static void Land(AttackResult ar)
	{
		foreach (AttackResultSub s in ar.attack_results.Values)
		{
			if (s.v == null || s.v.Missed) continue;
			s.v.target_obj.OnAttack(s.v);
			BattleMonsterInfo m = s.v.target_obj as BattleMonsterInfo;
			PlayerCharacter p = s.v.target_obj as PlayerCharacter;
			if (m != null) { m.ReduceHp((int)s.v.Damage); m.ReduceShield((int)s.v.GuardianShieldDamage); }
			if (p != null) { p.Hp -= (int)s.v.Damage; p.GuardianShield -= (int)s.v.GuardianShieldDamage; }
		}
	}

	static AttackResultData On(AttackResult ar, BattleObject bo)
	{
		AttackResultSub s = ar.Get(bo.ObjName);
		return s == null ? null : s.v;
	}

	// Seed 0 draws deck entry 1 first (a roll of 0.0001%, under the 0.05% critical and dodge rates), seed 1 entry 61.
	string Turn(int seed)
	{
		Start(seed);
		BattleMonsterInfo m = Monster(1);
		AttackResultData hit = On(fpc.Prepare_Attack(Skill(110), m, 1), m);
		AttackResultData back = On(BattleManager.Attack(m, bos, pc.ObjId, m.GetMonsterSkillAt(0).skill_active, 1, 1, true), pc);
		return hit.Critical + " " + hit.Damage + " " + back.Missed + " " + back.Damage;
	}

	[Fact]
	public void ATurnComputesFromParamsTablesAndTheSeededDeck()
	{
		// PC critical, its damage, monster blow missed, its damage: the same seed gives the same turn.
		Assert.Equal("True 33 True 8", Turn(0));
		Assert.Equal("True 33 True 8", Turn(0));
		Assert.Equal("False 33 False 8", Turn(1));

		Start(0);
		BattleMonsterInfo m = Monster(1);
		Assert.Equal("A:p:0:1", pc.ObjName);
		Assert.Equal("B:m:1:100", m.ObjName);
		Assert.Equal(60, m.Hp);
		// Skill 110: attr 101 = attack_max * 150%, then critical (seed 0) * (1 + critical_damage_rate / 100).
		AttackResult ar = fpc.Prepare_Attack(Skill(110), m, 1);
		AttackResultData hit = On(ar, m);
		Assert.True(hit.Critical);
		Assert.False(hit.Missed);
		long plain = (long)(pc.GetMaxAttack() * 1.5);
		Assert.Equal((long)(plain * (1 + pc.CriticalDamageRate / 100)), hit.Damage);
		Land(ar);
		Assert.Equal(60 - hit.Damage, m.Hp);

		// The AI pattern of ref_monster_ai (slots 2, 1, 1) picks 902 first, then 901 while 902 cools down.
		m.ReserveNextAttackSkill();
		Assert.Equal(902, m.GetReservedSkill().skill_id);
		Assert.Equal(1, m.RemainAttackTurn);
		m.GetReservedSkill().skill_active.ResetCoolTime(false);
		m.ReserveNextAttackSkill();
		Assert.Equal(901, m.GetReservedSkill().skill_id);
		// The warrior dodges the monster's first blow (seed 0, 0.05% dodge of ref_pc_level).
		int hp = pc.Hp;
		AttackResult blow = BattleManager.Attack(m, bos, pc.ObjId, m.GetReservedSkill().skill_active, 1, 1, true);
		Assert.True(On(blow, pc).Missed);
		Land(blow);
		Assert.Equal(hp, pc.Hp);

		// The next blow (deck entry 61) kills it: side B has no one alive, the sequence clears, the battle is finished.
		Land(fpc.Prepare_Attack(Skill(110), m, 2));
		Assert.True(m.IsDead());
		Assert.Equal(0, bos.GetAliveEnemyCount("A"));
		Assert.Equal(1, bos.GetAliveEnemyCount("B"));
		FieldBattleContext context = field.GetBattleContext();
		Assert.False(context.IsFinished());
		context.ClearSequence(1);
		Assert.True(context.IsFinished());
		// Start_EndBattle: field_battle_finished_req gives map 1002's gold (gain_gold_min 10) and exp (gain_exp 20).
		JsonDic result = new JsonDic();
		Assert.True(f.Run(f.Client.FieldBattleFinishedReq(field.GetBattleTurnAllCount(), result)));
		Assert.Equal("ok", result.GetString("result"));
		Assert.Equal(10, context.GainGold);
		Assert.Equal(20, context.GetGainExp());
	}

	[Fact]
	public void Monster5001AttacksWithItsSkill()
	{
		// Map 1001's monster: skill 901 (attr 101, attack_max * 100%) is reserved, and its blow lands on the warrior.
		Start(1, 5001);
		BattleMonsterInfo m = Monster(1);
		m.ReserveNextAttackSkill();
		Assert.Equal(901, m.GetReservedSkill().skill_id);
		int hp = pc.Hp;
		AttackResult blow = BattleManager.Attack(m, bos, pc.ObjId, m.GetReservedSkill().skill_active, 1, 1, true);
		Land(blow);
		Assert.True(On(blow, pc).Damage > 0);
		Assert.Equal(hp - On(blow, pc).Damage, pc.Hp);
	}

	[Fact]
	public void EditorFieldSignsInThroughItsOwnChainToItsBattle()
	{
		// The editor's account has a character; then a fresh client, and the field's own sign-in at GARRINEX_SERVER.
		f = new GameServerFixture();
		JsonDic r = new JsonDic();
		Assert.True(f.Run(f.Client.LoginReq("UnityEditor:" + SystemInfo.deviceUniqueIdentifier, "unityeditor", "HSP_UID", 0, r)));
		Assert.True(f.Run(f.Client.LoadUserReq(r)));
		Assert.True(f.Run(f.Client.CreatePcReq("Robin", 1, r)));
		f.StartClient();
		GarriNexSandBox.instance.ServerAddr = "";
		string setting = Environment.GetEnvironmentVariable("GARRINEX_SERVER");
		Environment.SetEnvironmentVariable("GARRINEX_SERVER", f.server.Address);
		DevField dev = new GameObject("field").AddComponent<DevField>();
		System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
		while (!dev.SignedIn && sw.Elapsed.TotalSeconds < 30)
		{
			Engine.RunFrame();
			System.Threading.Thread.Sleep(1);
		}
		Environment.SetEnvironmentVariable("GARRINEX_SERVER", setting);
		Assert.True(dev.SignedIn);
		// Every table in the full form (monster hp under its hidden key), and map 101101's battle with its monster.
		Assert.Equal(f.server.TableNames().Count, f.server.CountReceived("load_ref_table_data_req"));
		Assert.Equal(60, RefMonster.GetMonster(5001).hp);
		FieldBattleContext context = GarriNexSandBox.instance.GetGameUserInfo().GetFieldBattleContext();
		Assert.Equal(101101, context.map_ref_id);
		Assert.Equal(5001, (int)context.GetMonsterInfo(1, 1).GetRefData().ref_id);
	}

	[Fact]
	public void StatusEffectsLastTheirTurnsAndImmunityBlocksThem()
	{
		Start(1, 5002);
		BattleMonsterInfo m = Monster(1);
		// Skill 111 row 2: attr 132 bleeds attack_max * 50% for 2 turns (persistence 2 * 2 + status_type 1 = 5 ticks).
		Land(fpc.Prepare_Attack(Skill(111), m, 1));
		Assert.True(m.StatusEffects.HasSameStatusEffect(132));
		long bleed = (long)(pc.GetMaxAttack() * 0.5);
		long[] ticks = new long[5];
		for (int i = 0; i < 5; i++) ticks[i] = m.UpdateTurn().dot_hp_damage;
		Assert.Equal(new long[] { 0, bleed, 0, bleed, 0 }, ticks);
		Assert.False(m.StatusEffects.HasSameStatusEffect(132));

		// Skill 902 (attr 111, target 1 = its caster) makes the monster immune: the bleed is refused while it lasts.
		Land(BattleManager.Attack(m, bos, pc.ObjId, m.GetMonsterSkillAt(1).skill_active, 2, 1, true));
		Assert.True(m.StatusEffects.HasSameStatusEffect(111));
		AttackResult ar = fpc.Prepare_Attack(Skill(111), m, 2);
		Assert.True(m.InsertStatusEffectResult(On(ar, m).StatusEffect).immune);
		Assert.False(m.StatusEffects.HasSameStatusEffect(132));
		for (int i = 0; i < 5; i++) m.UpdateTurn();
		Assert.False(m.StatusEffects.HasSameStatusEffect(111));
		Land(fpc.Prepare_Attack(Skill(111), m, 3));
		Assert.True(m.StatusEffects.HasSameStatusEffect(132));
	}

	[Fact]
	public void SelectedPassiveSkillAddsToEveryAttack()
	{
		Start(1, 5002, 5002);
		BattleMonsterInfo m = Monster(1);
		long plain = On(fpc.Prepare_Attack(Skill(110), m, 1), m).Damage;
		// Passive 112 (skill_type1 5) in a selected slot: attr 103 adds 5 to the damage of each attack on the other side.
		pc.GetSkillSelected().SetSelectedId(3, 112);
		pc.InitBattle();
		Assert.Contains(Skill(112), pc.PassiveSkills);
		AttackResultData v = On(fpc.Prepare_Attack(Skill(110), m, 2), m);
		Assert.Equal(plain + 5, v.Damage);
		Assert.Contains(112, v.AppliedSkillId);
		Assert.Contains(110, v.AppliedSkillId);
	}

	[Fact]
	public void GuardianTakesPartAsItsTablesSay()
	{
		Start(1, 5002);
		BattleMonsterInfo m = Monster(1);
		long plain = On(fpc.Prepare_Attack(Skill(110), m, 1), m).Damage;
		// The guardian as load_user_guardian_slot_req gives it, made leader (deck slot 4) and set up as FieldControl.SetupGuardians does.
		user.OnLoadUserGuardianSlot(new List<object> { Row("guardian_uid", 77.0) }, new List<object> { Row("guardian_uid", 77.0, "ref_id", 800001.0,
			"level", 1.0, "max_level", 2.0, "exp", 0.0, "enchanted_level", 0.0, "max_enchantable_level", 5.0, "enchant_point", 0.0) });
		Guardian g = UserGuardianSlot.instance.FindByUid(77);
		pc.GetSkillSelected().SetSelectedId(4, 77);
		pc.InitBattle();
		g.SetOwner(pc);
		g.ObjGroup = "A";
		g.AssocSeq = 0;
		g.ObjId = 104;
		field.GetBattleObjMgr().Add(g.ObjName, g);
		bos = field.GetBattleObjMgr().GetCurBattleObjects(1);

		// ref_guardian 800001 through ref_balance: attack 8, shield 60; its shield guards the warrior.
		Assert.Equal(8, g.GetGuardianAttack());
		Assert.Equal(60, g.GetGuardianShield());
		Assert.Equal(60, pc.GuardianShield);
		// Its passive 904 (slot 2, attr 103 +3) joins the warrior's attacks; its leader skill 903 (attr 201) hits for guardian attack * 100%.
		Assert.Contains(g.GetSkill(2), pc.PassiveSkills);
		Assert.Equal(plain + 3, On(fpc.Prepare_Attack(Skill(110), m, 2), m).Damage);
		AttackResultData v = On(BattleManager.Attack(g, bos, m.ObjId, g.GetSkill(1), 2, 1, true), m);
		Assert.Equal(g.GetGuardianAttack() + pc.EquipGuardianAttack + 3, v.Damage);
		Assert.Contains(903, v.AppliedSkillId);

		// The monster's blow (attack 8) is taken by the guardian shield, not the warrior's HP.
		int hp = pc.Hp;
		AttackResult blow = BattleManager.Attack(m, bos, pc.ObjId, m.GetMonsterSkillAt(0).skill_active, 2, 1, true);
		Assert.Equal(8, On(blow, pc).GuardianShieldDamage);
		Land(blow);
		Assert.Equal(hp, pc.Hp);
		Assert.Equal(52, pc.GuardianShield);

		// A PvP start (InitBattleWithGuardians) layers the guardian's shield over the warrior's HP, each once.
		pc.InitBattleWithGuardians(new Guardian[] { g });
		Assert.Equal(new long[] { 77, 0 }, pc.BattleSeriesManager.AbsorbValues.Select(sv => sv.Owner).ToArray());
	}

	[Fact]
	public void TargetingPicksFriendOrFoeAndSkipsTheDead()
	{
		Start(1, 5002, 5002);
		BattleMonsterInfo m1 = Monster(1), m2 = Monster(2);
		// Target type 11: only the aimed monster; not the other one, not the caster's side.
		AttackResult ar = fpc.Prepare_Attack(Skill(110), m2, 1);
		Assert.NotNull(On(ar, m2));
		Assert.Null(On(ar, m1));
		Assert.Null(On(ar, pc));
		// Target type 1: the caster itself, whoever is aimed at.
		ar = BattleManager.Attack(m1, bos, pc.ObjId, m1.GetMonsterSkillAt(1).skill_active, 1, 1, true);
		Assert.NotNull(On(ar, m1));
		Assert.Null(On(ar, pc));
		Assert.Null(On(ar, m2));
		// A dead target gets no result.
		m2.ReduceHp(m2.Hp);
		Assert.Empty(fpc.Prepare_Attack(Skill(110), m2, 2).attack_results);
	}

	[Fact]
	public void BattleRecorderRecordsEachAttackAndReadsBack()
	{
		Start(1, 5002);
		BattleMonsterInfo m = Monster(1);
		field.GetBattleContext().battle_mode = FieldBattleMode.PVP;
		AttackResult a1 = fpc.Prepare_Attack(Skill(110), m, 1);
		AttackResult a2 = fpc.Prepare_Attack(Skill(111), m, 1);
		List<BattleRecord> records = user.BattleRecorder.Records;
		Assert.Equal(2, records.Count);
		Assert.Equal(field.GetBattleData().round_count + "-" + field.GetBattleTurnCount(), records[0].Index);
		Assert.Equal(pc.ObjName, records[0].Attacker);
		Assert.Equal(m.ObjName, records[0].Victim);
		Assert.Equal(110, records[0].SkillId);
		Assert.Equal(a1.ResultValue, records[0].ResultValue);
		Assert.Equal(111, records[1].SkillId);
		Assert.Equal(a2.ResultValue, records[1].ResultValue);

		JsonDic back = Json.Deserialize(Json.Serialize(user.BattleRecorder.BattleRecord)) as JsonDic;
		List<object> list = back.GetArray("battle_records");
		Assert.Equal(2, list.Count);
		Assert.Equal(m.ObjName, ((JsonDic)list[0]).GetString("victim"));
		Assert.Equal(a2.ResultValue, ((JsonDic)list[1]).GetLong("result_value"));
		user.BattleRecorder.Clear();
		Assert.Empty(user.BattleRecorder.Records);
	}

	// FieldControl hides the monster panel on a target change and shows it again at once: Show during the fade-out
	// fades it back in, and the end of the fade-out does not switch it off.
	[Fact]
	public void MonsterConditionShownWhileFadingOutStaysVisible()
	{
		UI_MonsterCondition mc = GameServerFixture.Blank(new GameObject("UI_MonsterCondition").AddComponent<UI_MonsterCondition>());
		mc.SendMessage("InitSingleton");
		foreach (TelteLor.UI.TextLabel label in mc.GetComponentsInChildren<TelteLor.UI.TextLabel>(true))
			label.font = new Font();
		mc.Show();
		Assert.True(GameServerFixture.RunUntil(() => !mc.IsFadingIn()));

		mc.Hide();
		Engine.RunFrame();
		Assert.True(mc.IsFadingOut());
		mc.Show();
		Assert.True(GameServerFixture.RunUntil(() => !mc.IsFadingIn() && !mc.IsFadingOut()));
		Engine.RunFrame();
		Assert.True(mc.gameObject.activeSelf);
	}

	[Fact]
	public void EveryFieldSceneBehaviourStepsAFrameWithoutAMissingMember()
	{
		string[] spaces = { "GarriNex.Field", "GarriNex.Battle2", "GarriNex.BattleTest", "GarriNex.CinemaIntro", "GarriNex.Effect", "GarriNex.TimeKiller" };
		Type[] types = typeof(FieldControl).Assembly.GetTypes()
			.Where(t => typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters && spaces.Contains(t.Namespace))
			.ToArray();
		Assert.True(types.Length > 100);
		List<string> missing = new List<string>();
		foreach (Type t in types)
		{
			Engine.Reset();
			// Off the editor: FieldControl.Start signs in for development only in the editor.
			Application.isEditor = false;
			Engine.Logged += (kind, text) =>
			{
				if (text.Contains("MissingMethodException") || text.Contains("MissingFieldException") || text.Contains("NotImplementedException") || text.Contains("MissingMemberException"))
					missing.Add(t.Name + ": " + text.Split('\n')[0]);
			};
			try
			{
				new GameObject(t.Name).AddComponent(t);
				Engine.RunFrame();
			}
			catch (Exception e)
			{
				if (e is MissingMemberException || e is NotImplementedException)
					missing.Add(t.Name + ": " + e.Message);
			}
		}
		Assert.Empty(missing);
	}
}
