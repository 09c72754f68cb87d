/*
 * A base class holding one public revision counter that subclasses increment.
 */
namespace GarriNex.SandBox
{

	public class BoxedObject
	{
		public int revision;
	}

}
