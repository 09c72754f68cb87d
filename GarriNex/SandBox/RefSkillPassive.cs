/*
 * An empty class with only a constructor and no data table.
 */
using UnityEngine;

namespace GarriNex.SandBox
{
	public class RefSkillPassive
	{
		public RefSkillPassive()
		{
		}
	}
}
