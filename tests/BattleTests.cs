using System;
using System.Collections.Generic;
using System.Linq;
using GarriNex;
using GarriNex.SandBox;
using UnityEngine;
using Xunit;

// The battle rules of GarriNex.SandBox as FieldControl joins them, and the field scenes' behaviours on the engine stand-in.
public class BattleTests : IDisposable
{
	public BattleTests() { Engine.Reset(); }
	public void Dispose() { Engine.Reset(); }

	[Fact]
	public void EveryFieldSceneBehaviourStepsAFrameWithoutAMissingMember()
	{
		string[] spaces = { "GarriNex.Field", "GarriNex.Battle2", "GarriNex.BattleTest", "GarriNex.CinemaIntro", "GarriNex.Effect", "GarriNex.TimeKiller" };
		Type[] types = typeof(GarriNex.Field.FieldControl).Assembly.GetTypes()
			.Where(t => typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters && spaces.Contains(t.Namespace))
			.ToArray();
		Assert.True(types.Length > 100);
		List<string> missing = new List<string>();
		List<string> all = new List<string>();
		foreach (Type t in types)
		{
			Engine.Reset();
			// Off the editor: FieldControl.Start signs in for development only in the editor.
			Application.isEditor = false;
			Engine.Logged += (kind, text) =>
			{
				if (kind == "Exception") all.Add(t.Name + ": " + text.Split('\n')[0]);
				if (text.Contains("MissingMethodException") || text.Contains("MissingFieldException") || text.Contains("NotImplementedException") || text.Contains("MissingMemberException"))
					missing.Add(t.Name + ": " + text.Split('\n')[0]);
			};
			try
			{
				new GameObject(t.Name).AddComponent(t);
				Engine.RunFrame();
			}
			catch (Exception e)
			{
				if (e is MissingMemberException || e is NotImplementedException)
					missing.Add(t.Name + ": " + e.Message);
			}
		}
		System.IO.File.WriteAllText("/tmp/battle-refl.txt", types.Length + "\n" + string.Join("\n", all));
		Assert.Empty(missing);
	}
}
