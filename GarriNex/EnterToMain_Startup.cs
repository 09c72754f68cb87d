/*
 * Keeps a scene-change hint in a static instance that each Spawn replaces; it loads no scene and
 * shows no overlay.
 */
using UnityEngine;
using GarriNex.MainUI;

namespace GarriNex
{
	public class EnterToMain_Startup {
		
		public static EnterToMain_Startup instance;
		public SceneChangeHint hint;

		//==================================================
		public static void Spawn( SceneChangeHint h ){
			instance = new EnterToMain_Startup();
			instance.hint = h;
		}
	}
}
