// Part of the Unity engine's plain stand-in: Input, fed only by what the host or a test injects through Engine.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode { A = 97, D = 100, E = 101, Q = 113, S = 115, W = 119, LeftShift = 304 }

	public static class Input
	{
		static readonly HashSet<int> held = new HashSet<int>(), down = new HashSet<int>(), up = new HashSet<int>();
		static readonly HashSet<int> queuedDown = new HashSet<int>(), queuedUp = new HashSet<int>();
		internal static string queuedString = "";

		public static Vector3 mousePosition { get; internal set; }
		public static string inputString { get; private set; } = "";
		public static bool GetMouseButton(int button) { return held.Contains(1000 + button); }
		public static bool GetMouseButtonDown(int button) { return down.Contains(1000 + button); }
		public static bool GetMouseButtonUp(int button) { return up.Contains(1000 + button); }
		public static bool GetKey(KeyCode key) { return held.Contains((int)key); }
		/// <summary>
		/// Always 0 here for any name, while Unity reads the configured axis and throws an
		/// ArgumentException for one that is not set up.
		/// </summary>
		public static float GetAxis(string axisName) { return 0f; }

		internal static void Queue(int code, bool isDown) { (isDown ? queuedDown : queuedUp).Add(code); }
		internal static void BeginFrame()
		{
			down.Clear(); up.Clear();
			foreach (int c in queuedDown) { down.Add(c); held.Add(c); }
			foreach (int c in queuedUp) { up.Add(c); held.Remove(c); }
			queuedDown.Clear(); queuedUp.Clear();
			inputString = queuedString; queuedString = "";
		}
		internal static void Reset()
		{
			held.Clear(); down.Clear(); up.Clear(); queuedDown.Clear(); queuedUp.Clear();
			inputString = queuedString = "";
			mousePosition = Vector3.zero;
		}
	}
}
