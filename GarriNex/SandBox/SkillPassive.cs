/*
 * Declares an empty subclass of BoxedObject that adds no members or behavior.
 */
namespace GarriNex.SandBox
{
    using TelteLor;

    public class SkillPassive : BoxedObject
    {
    }
}
