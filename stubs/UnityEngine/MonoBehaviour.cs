// Part of the Unity engine's plain stand-in: MonoBehaviour, coroutines and the yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public class AsyncOperation : YieldInstruction
	{
		internal string sceneName;
		public bool isDone { get; internal set; }
		public float progress { get; internal set; }
		/// <summary>
		/// Starts false here as an unset auto property, while Unity starts allowSceneActivation at
		/// true.
		/// </summary>
		public bool allowSceneActivation { get; set; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly string methodName;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal readonly List<Coroutine> waiters = new List<Coroutine>();
		internal object waiting;
		internal int yieldFrame;
		internal float resumeAt;
		internal bool done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			this.owner = owner;
			this.methodName = methodName;
			stack.Push(routine);
		}

		internal void Step()
		{
			while (!done)
			{
				if (owner == null) { done = true; return; }
				IEnumerator top = stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); Finish(); return; }
				if (done) return;
				if (!more) { stack.Pop(); if (stack.Count == 0) { Finish(); return; } continue; }
				object cur = top.Current;
				if (cur is IEnumerator) { stack.Push((IEnumerator)cur); continue; }
				waiting = cur;
				yieldFrame = Time.frameCount;
				if (cur is WaitForSeconds) resumeAt = Time.time + ((WaitForSeconds)cur).seconds;
				Coroutine c = cur as Coroutine;
				if (c != null && !c.done) c.waiters.Add(this);
				return;
			}
		}

		void Finish()
		{
			done = true;
			foreach (Coroutine w in waiters.ToArray()) if (!w.done && w.waiting == this) w.Step();
			waiters.Clear();
		}

		internal bool Ready(bool endOfFrame)
		{
			object w = waiting;
			if (w is WaitForEndOfFrame) return endOfFrame;
			if (endOfFrame || Time.frameCount <= yieldFrame) return false;
			if (w is WaitForSeconds) return Time.time >= resumeAt;
			if (w is Coroutine) return ((Coroutine)w).done;
			if (w is WWW) return ((WWW)w).isDone;
			if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
			return true;
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started, enabledCalled;

		public Coroutine StartCoroutine(IEnumerator routine) { return StartCoroutine(routine, null); }
		public Coroutine StartCoroutine(string methodName, object value = null)
		{
			MethodInfo m = Engine.FindMethod(GetType(), methodName, value != null);
			if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			object r = m.Invoke(this, m.GetParameters().Length == 1 ? new object[] { value } : null);
			return StartCoroutine(r as IEnumerator, methodName);
		}
		Coroutine StartCoroutine(IEnumerator routine, string methodName)
		{
			if (routine == null) return null;
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(this, routine, methodName);
			Engine.coroutines.Add(c);
			c.Step();
			return c;
		}

		public void StopCoroutine(string methodName)
		{
			foreach (Coroutine c in Engine.coroutines) if (c.owner == this && c.methodName == methodName) c.done = true;
		}
		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null) routine.done = true;
		}
		/// <summary>
		/// Internal in this stub, so game scripts cannot call it, while in Unity StopAllCoroutines
		/// is public.
		/// </summary>
		internal void StopAllCoroutines()
		{
			foreach (Coroutine c in Engine.coroutines) if (c.owner == this) c.done = true;
		}
	}
}
