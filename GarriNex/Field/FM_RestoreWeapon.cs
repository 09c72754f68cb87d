using UnityEngine;
using TelteLor.Scene;

namespace GarriNex.Field
{
	// 1. FieldMonster 가 공격 또는 공격 end상태가 되면 Weapon 의 위치 pos 값을 원상태로 바꾼다.
	// 2. FieldMonster가 그 외 상태이면 그 내용은 무시한다.
	[RequireComponent( typeof( FieldMonster ) )]
	public class FM_RestoreWeapon : MonoBehaviour 
	{
		/// <summary>
		/// Its stored local transform is reapplied when the monster enters Attack or AttackEnd.
		/// </summary>
		public ChildAttachData target_weapon;

		FieldMonster fm;
		/// <summary>
		/// Starts as Attack, so a monster that spawns already in Attack gets no reset until its
		/// step changes.
		/// </summary>
		FieldMonster.Step last_step = FieldMonster.Step.Attack;

		// Use this for initialization
		void Awake()
		{
			fm = GetComponent<FieldMonster>();
		}



		void Start()
		{

		}
	
		// Update is called once per frame
		void Update()
		{
			// Acts only on a step change, so the weapon is reset once per entry and not every
			// frame.
			if ( last_step != fm.GetStep() ) {
				last_step = fm.GetStep();
				// 몬스터가 일정 상태일 때 무기의 위치 데이터를 되돌린다.
				if ( fm.GetStep() == FieldMonster.Step.AttackEnd || fm.GetStep() == FieldMonster.Step.Attack ) {
					target_weapon.ApplyLocalTransform();
				}
			}
		}

	}
}
