// Part of the Unity engine's plain stand-in: GUILayout (OnGUI runs each frame; Button answers true for a label pressed through Engine.PressButton).
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GUILayoutOption { }

	public static class GUILayout
	{
		internal static readonly List<string> pressed = new List<string>();
		public static bool Button(string text, params GUILayoutOption[] options) { return pressed.Remove(text); }
		public static void Label(string text, params GUILayoutOption[] options) { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
		public static void EndScrollView() { }
		public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }
	}
}
