/*
 * Keeps a list of active status effects and drives their life cycle. InsertStatusEffectResult adds
 * effects and can first drop existing ones of the same types. UpdateStatusEffect is the per-call
 * tick that lowers persistence, fires OnTouch and removes expired entries. Both collect results
 * into one UpdatedStatus, raise their event and bump revision. ApplyStatusEffects lets every entry
 * adjust BattleParams.
 */
using System.Collections.Generic;

namespace GarriNex.SandBox
{
	public class StatusEffectsContainer : BoxedObject
	{
		public delegate void StatusEffectResultHandler(List<StatusEffectResult> status_effect_results);

		public event StatusEffectResultHandler AddStatusEffectResultHandler;
		public event StatusEffectResultHandler RemoveStatusEffectResultHandler;

		private List<StatusEffectResult> status_effects_list;

		public StatusEffectsContainer()
		{
			status_effects_list =  new List<StatusEffectResult>();
		}

		/// <summary>
		/// Copies the list, not its entries, so both containers share the same effect objects.
		/// Events are not copied and revision starts fresh.
		/// </summary>
		public StatusEffectsContainer (StatusEffectsContainer rh)
		{
			status_effects_list = new List<StatusEffectResult> (rh.status_effects_list);
		}

		/// <summary>
		/// Returns the live list; edits made through it skip revision and the events.
		/// </summary>
		public List<StatusEffectResult> GetRawList()
		{
			return status_effects_list;
		}

		public int GetCount()
		{
			return status_effects_list.Count;
		}

		/// <summary>
		/// True as soon as one attack-turn-over type is present and passes
		/// CheckAttackTurnOverCondition; an empty container gives false.
		/// </summary>
		public bool HasStatusEffectsAttackTurnOver()
		{
			foreach (int type in SkillConst.GetAttackTurnOverStatus()) {
				if (HasSameStatusEffect(type) && CheckAttackTurnOverCondition(type)) {
					return true;
				}
			}
			return false;
		}
		
		public bool HasStatusEffectsTurnOver()
		{
			foreach (int type in SkillConst.GetTurnOverStatus()) {
				if (HasSameStatusEffect(type)) {
					return true;
				}
			}
			return false;
		}
		
		public bool HasSameStatusEffect(int type) {
			StatusEffectResult result = GetStatusEffect (type);
			return (null == result)?(false):(true);
		}
		
		/// <summary>
		/// Only type 113 has an extra rule: its first matching entry must have persistence above 1.
		/// Any other type, or a type not present, returns true.
		/// </summary>
		public bool CheckAttackTurnOverCondition(int type) {
			StatusEffectResult result = GetStatusEffect (type);
			if( null != result ) {
				switch( type ) {
				case 113:
					if( result.persistence <= 1 ) {
						return false;
					}
					break;
				}
			}
			return true;
		}

        /// <summary>
        /// List.Find returns the first entry of that type or null, so with duplicates only the
        /// earliest inserted one is seen.
        /// </summary>
        public StatusEffectResult GetStatusEffect(int type)
		{			
        	return status_effects_list.Find (
				delegate(StatusEffectResult ser) {
					return (ser.type == type)?(true):(false);
				}
			);
		}

        public List<StatusEffectResult> GetStatusEffectList()
		{
			return status_effects_list;
		}

		public List<StatusEffectResult> GetStatusEffectList(int type)
		{
			List<StatusEffectResult> arr = new List<StatusEffectResult>();
			foreach (StatusEffectResult ser in status_effects_list) {
				if (ser.type == type) {
					arr.Add (ser);
				}
			}
			
			return arr;
		}

		public void Clear()
		{
			status_effects_list.Clear();
		}

        /// <summary>
        /// Without overwrite, entries of a type already present are kept, so duplicates build up.
        /// Example: the list holds types {3, 5} and {5, 7} is inserted with overwrite. The old 5
        /// gets OnRemove and is removed, then both new entries get OnAdd, giving {3, 5, 7}.
        /// </summary>
        public UpdatedStatus InsertStatusEffectResult(List<StatusEffectResult> status_effect_results, bool overwrite = false)
		{
			revision++;

			UpdatedStatus updated_status = new UpdatedStatus();

			if (overwrite) {
				List<StatusEffectResult> ser_to_delete = new List<StatusEffectResult>();
				foreach (StatusEffectResult ser_cur in status_effects_list) {
					foreach(StatusEffectResult ser_new in status_effect_results) {
						if (ser_cur.type == ser_new.type) {
							// An existing entry that matches one or more new entries of its type is
							// added to the delete list once.
							ser_to_delete.Add (ser_cur);
							break;
						}
					}
				}

				foreach(StatusEffectResult ser in ser_to_delete) {
					ser.OnRemove(updated_status);
                    status_effects_list.Remove(ser);
				}
			}

			foreach (StatusEffectResult ser_new in status_effect_results) {
				ser_new.OnAdd (updated_status);
			}

			// Entries are added only after every OnAdd has run, and the handler receives the
			// caller's list itself.
			status_effects_list.AddRange(status_effect_results);

			if (AddStatusEffectResultHandler != null) {
				AddStatusEffectResultHandler (status_effect_results);
			}

			return updated_status;
		}

		public StatusEffectResult[] GetDisplayStatusEffectList()
		{
			return status_effects_list.ToArray ();
		}

		public StatusEffectResult[] GetDisplayStatusEffectList(bool PersistenceOnly)
		{
			List<StatusEffectResult> arr = new List<StatusEffectResult> ();
			foreach (StatusEffectResult ser in status_effects_list) {
				if (PersistenceOnly && ser.persistence == 0) {
					continue;
				}
				arr.Add(ser);
			}

			return arr.ToArray();
		}

		private void ReducePersistenceOfStatusEffect(int status_type, List<StatusEffectResult> ser_to_delete)
		{
			List<StatusEffectResult> arr = GetStatusEffectList(status_type);
			foreach (StatusEffectResult ser in arr) {
				ser.persistence--;
				if (ser.persistence == 0) {
					ser_to_delete.Add(ser);
				}
			}
		}

        /// <summary>
        /// Example: an entry at persistence 4 goes to 3 and is touched. The next calls take it to 2
        /// untouched, then to 1 touched. On the fourth call it reaches 0 and gets OnRemove instead.
        /// </summary>
        public UpdatedStatus UpdateStatusEffect()
        {
			UpdatedStatus updated_status = new UpdatedStatus ();

			List<StatusEffectResult> ser_to_delete = new List<StatusEffectResult>();
			foreach (StatusEffectResult ser in status_effects_list) {
				updated_status.list_attr_type.Add(new KeyValuePair<int,int>(ser.attacker_ref_id, ser.type));
				
				ser.persistence--;
				
				if (ser.persistence == 0) {
					ser_to_delete.Add (ser);
				}
				else if (0 > ser.persistence)
				{
					UnityEngine.Debug.LogError("invalid persistence count! - type : "+ser.type);
					ser_to_delete.Add (ser);
				}
				else
				{
					///< 발동 턴이면 
					if(ser.persistence % 2 == 1) {
						ser.OnTouch(updated_status);
					}
				}
			}
			
			// Removal waits until the loop ends because changing a List while enumerating it
			// throws. Each removal also bumps revision.
			foreach (StatusEffectResult ser in ser_to_delete) {
				ser.OnRemove(updated_status);

				RemoveStatusEffects(ser);
			}
			
			// The handler fires even when nothing expired, with an empty list.
			if (RemoveStatusEffectResultHandler != null) {
				RemoveStatusEffectResultHandler (ser_to_delete);
			}

			///< revision의 경우 헷갈릴수 있으니 함수 맨 끝에서 처리하자.
			revision++;

			return updated_status;
		}

		public void RemoveStatusEffects(StatusEffectResult ser)
		{
			status_effects_list.Remove (ser);
			revision++;
		}

		public void ApplyStatusEffects(BattleParams bp)
		{
			foreach (StatusEffectResult ser in status_effects_list) {
				ser.Apply(bp);
			}

			///< 반드시 모든 상태이상에 한해 적용이 끝난 이후에 수행해야 한다.
			foreach (StatusEffectResult ser in status_effects_list) {
				ser.PostApply(bp);
			}
		}
	}

}
