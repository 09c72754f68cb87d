/*
 * Manages the per-monster condition widgets for the whole squad and the shared target marker.
 * Every Update compares FieldControl's squad by reference; on a change it returns the old widgets
 * to the pool, spawns one UI_SingleMonsterCondition per monster and assigns draw layers by z. It
 * also forwards target changes to ui_target. FindSingleCondition lets other code look up the
 * widget for a given monster.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelteLor;
using TelteLor.UI;
using TelteLor.Scene;
using GarriNex.SandBox;

namespace GarriNex.Field
{

	public class UI_MultiMonsterCondition : PopupPanel
	{
		static public UI_MultiMonsterCondition instance;

		public UI_MonsterTarget ui_target;
		public UI_SingleMonsterCondition ui_condition_source;	// 몬스터 1마리 머리위에 표시하는 정보(동적생성)

		UI_SingleMonsterCondition[] ui_conditions;

		private void InitSingleton()
		{
			instance = this;
			gameObject.SetActive(false);
			ui_condition_source.gameObject.SetActive(false);
		}

		void OnDestroy()
		{
			instance = null;
		}

		FieldMonster cur_target;
		Squad cur_squad;

		public void Show()
		{
			gameObject.SetActive(true);
			FadeIn();
		}

		public void Hide()
		{
			FadeOut();
		}

		void OnFadeEnd(bool is_fade_out)
		{
			if(is_fade_out)
			{
				gameObject.SetActive(false);
			}
		}

		override public void Update()
		{
			base.Update();


			// 팀 구성이 변하면 생성 및 배치
			if (cur_squad != FieldControl.instance.GetSquad())
			{
				cur_squad = FieldControl.instance.GetSquad();

				if (ui_conditions != null)
				{
					foreach(UI_SingleMonsterCondition sm in ui_conditions)
					{
						// Old widgets go back to the pool before new ones are spawned, so a squad
						// change never leaves stale bars.
						Pool.Despawn(sm.transform);
					}
					ui_conditions = null;
				}

				List<UI_SingleMonsterCondition> ducky_z = new List<UI_SingleMonsterCondition>();

				foreach(FieldMonster m in cur_squad.monsters)
				{
					Transform spawn = Pool.Spawn(ui_condition_source.transform);
					UI_SingleMonsterCondition smc = spawn.GetComponent<UI_SingleMonsterCondition>();
					smc.gameObject.SetActive(true);
					ChildAttachData.AttachToParent(this.transform, smc.transform);
					smc.SetTarget(m);
					ducky_z.Add(smc);
				}
				// HP바 가릴일 없게 만들기 위해 Z 값에 따라 HP바가 그려지는 순서를 정렬합니다.
				ducky_z.Sort(new Sort_By_Z());
				ui_conditions = ducky_z.ToArray();
				for (int i = 0; i < ui_conditions.Length; ++i)
				{
					ui_conditions[i].SetLayer(i);
				}
			}

			// The marker is only updated when the target reference changes, which restarts its
			// animation each time.
			if (cur_target != FieldControl.instance.GetTargetMonster())
			{
				cur_target = FieldControl.instance.GetTargetMonster();
				ui_target.SetTarget(cur_target);
			}
		}

		/// <summary>
		/// Returns null before the first squad is built or when the monster belongs to no spawned
		/// widget.
		/// </summary>
		public UI_SingleMonsterCondition FindSingleCondition(FieldMonster m)
		{
			if(ui_conditions != null)
			{
				foreach(UI_SingleMonsterCondition m_c in ui_conditions)
				{
							if(m_c.GetTargetMonster() == m)
							{
									return m_c;
							}
				}
			}
			return null;
		}
		/// <summary>
		/// Orders widgets by ascending world z, treating equal z as equal.
		/// </summary>
		public class Sort_By_Z:IComparer<UI_SingleMonsterCondition>
		{
			public int Compare(UI_SingleMonsterCondition a,UI_SingleMonsterCondition b)
			{
				if(a.transform.position.z < b.transform.position.z)
					return -1;
				if (a.transform.position.z > b.transform.position.z)
					return 1;
				return 0;
			}
		}
	}
}
