/*
 * Empty BoxedObject subclass with no state of its own.
 */
using UnityEngine;
using TelteLor.MiniJSON;

namespace GarriNex.SandBox
{
    public class PcBattleContext : BoxedObject
    {
        public PcBattleContext()
        {
        }
    }
}
