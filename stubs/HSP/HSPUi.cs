// Stand-in for the HSP SDK's UI launcher, UI factory/URI, log and Unity plugin controller: no view is shown.
using System.Collections.Generic;
using UnityEngine;

public class HSPUiLauncher
{
	public interface HSPUiEventListener
	{
		void OnShow();
		void OnHide();
		void OnClose();
	}

	private static HSPUiLauncher instance = new HSPUiLauncher();
	private List<HSPUiEventListener> listeners = new List<HSPUiEventListener>();

	public static HSPUiLauncher GetInstance()
	{
		return instance;
	}

	public void addUiEventListener(HSPUiEventListener listener)
	{
		listeners.Add(listener);
	}

	// The view opens and closes at once, so callers waiting for OnClose go on.
	public bool Launch(HSPUiUri uri)
	{
		foreach (HSPUiEventListener l in listeners.ToArray())
		{
			l.OnShow();
			l.OnClose();
		}
		return true;
	}
}

public class HSPUiUri
{
	public void SetParameter(string key, string value)
	{
	}
}

public static class HSPUiFactory
{
	public static HSPUiUri GetUiUri(string name)
	{
		return new HSPUiUri();
	}
}

public static class HSPLog
{
	public static void Debug(string message)
	{
		UnityEngine.Debug.Log(message);
	}
}

public class HSPUnityPluginController : MonoBehaviour
{
}
