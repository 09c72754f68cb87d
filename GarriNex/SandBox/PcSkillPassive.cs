/*
 * Holds no state or behavior of its own beyond its BoxedObject base.
 */
using TelteLor.MiniJSON;

namespace GarriNex.SandBox
{
	public class PcSkillPassive : BoxedObject
	{
		public PcSkillPassive()
		{
		}
	}
}
