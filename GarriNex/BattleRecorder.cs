/*
 * Collects battle actions as BattleRecord entries and turns them into nested JsonDic data for the
 * MiniJSON library. Each Record call appends one entry. Reading BattleRecorder.BattleRecord builds
 * a new top-level dictionary from the version, the sequence and every stored entry. Clear empties
 * the list but keeps the sequence.
 */
using TelteLor.MiniJSON;
using System.Collections.Generic;
using UnityEngine;

public class BattleRecord
{
    string index;
    string attacker;
    string victim;
    int skill_id;
    int rand_evade;
    int rand_critical;
    long result_value;

    public BattleRecord()
    {
    }

    public string Index
    {
        get { return index;  }
        set { index = value; }
    }
    public string Attacker
    {
        get { return attacker; }
        set { attacker = value; }
    }
    public string Victim
    {
        get { return victim; }
        set { victim = value; }
    }
    public int SkillId
    {
        get { return skill_id; }
        set { skill_id = value; }
    }
    public int RandEvade
    {
        get { return rand_evade; }
        set { rand_evade = value; }
    }
    public int RandCritical
    {
        get { return rand_critical; }
        set { rand_critical = value; }
    }
    public long ResultValue
    {
        get { return result_value; }
        set { result_value = value; }
    }

    /// <summary>
    /// Builds a new dictionary on each read, keyed by the snake_case field names, so edits to the
    /// properties show up on the next read.
    /// </summary>
    public JsonDic Record
    {
        get
        {
            JsonDic json = new JsonDic();
            json.Add("index", Index);
            json.Add("attacker", Attacker);
            json.Add("victim", Victim);
            json.Add("skill_id", SkillId);
            json.Add("rand_evade", RandEvade);
            json.Add("rand_critical", RandCritical);
            json.Add("result_value", ResultValue);
            return json;
        }
    }
}

public class BattleRecorder
{
    /// <summary>
    /// Only the Sequence setter changes this. Record and Clear leave it alone, so the caller must
    /// set it before serializing.
    /// </summary>
    int sequence;
    List<BattleRecord> records = new List<BattleRecord>();
	public BattleRecorder()
    {
    }
    public static int Version
    {
        // Fixed value written under the "version" key of every serialized recorder.
        get { return 103;  }
    }
    public int Sequence
    {
        get { return sequence; }
        set { sequence = value; }
    }
    public List<BattleRecord> Records
    {
        get { return records; }
    }
    /// <summary>
    /// Rebuilt on every access. Each entry is serialized in insertion order, and an empty list
    /// gives an empty "battle_records" list.
    /// </summary>
    public JsonDic BattleRecord
    {
        get
        {
            JsonDic json = new JsonDic();
            json.Add("version", Version);
            json.Add("sequence", Sequence);
            List<object> battleRecords = new List<object>();
            foreach (BattleRecord record in Records)
            {
                battleRecords.Add(record.Record);
            }
            json.Add("battle_records", battleRecords);
            return json;
        }
    }

    public void Clear()
    {
        records.Clear();
    }

    /// <summary>
    /// Nothing is validated, so identical calls add duplicate entries.
    /// </summary>
    public void Record( string index, string attacker, string victim, int skill_id, int rand_evade, int rand_critical, long result_value )
    {
        BattleRecord r = new BattleRecord();
        r.Index = index;
        r.Attacker = attacker;
        r.Victim = victim;
        r.SkillId = skill_id;
        r.RandEvade = rand_evade;
        r.RandCritical = rand_critical;
        r.ResultValue = result_value;
        records.Add(r);
    }
}
