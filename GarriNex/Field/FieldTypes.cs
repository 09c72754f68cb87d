/*
 * Data holders for field battles: a monster formation with per-slot offsets, a squad of monsters
 * looked up by formation slot, and a challenge-mode attack record.
 */
using UnityEngine;

namespace GarriNex.Field {
[System.Serializable]
public class MonsterFormation {
    public Transform[]  poses;
	[HideInInspector]
	public Vector3[] 	diff_from_pcs;
	
	public Vector3 GetDiffPos(int slot_id) {
		// slot_id is 1-based, with slot 1 reading index 0; ids above poses.Length fall back to the
		// first entry.
		if(slot_id > poses.Length) {
			return diff_from_pcs[0];
		}
		
		return diff_from_pcs[slot_id - 1];
	}
}

public class Squad {
    public bool is_last = false;
    
	public FieldMonster[]	monsters;
	public MonsterFormation	form;	//	Haveしてるのも気が引けるけど
    
	public int GetAliveMonsterCount() {
		int count = 0;
		// Counts members whose IsDead is false; an empty squad gives 0.
		foreach(FieldMonster m in monsters) {
			if(!m.IsDead()) {
				count += 1;
			}
		}
		return count;
	}
    
    public FieldMonster GetMonster(int slot_id) {
        // Returns the first monster in that slot, or null.
        foreach(FieldMonster m in monsters) {
            if(m.GetFormSlotId() == slot_id) {
                return m;
            }
        }
        return null;
    }
    
    public bool HasBossMob() {
        foreach(FieldMonster m in monsters) {
            // True if any monster has ShowSkillDescMob set.
            if(m.GetBattleMonsterInfo().ShowSkillDescMob) {
                return true;
            }
        }
        return false;
    }
}

public class ChallengeModeSingleAttack {
	public int score;
	public bool is_dead;
	
	public void Clear() {
		score = 0;
		is_dead = false;
	}
}
}
