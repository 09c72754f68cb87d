// Stand-in for the Loom threading helper: RunAsync runs the action on a worker thread (at most 8 at once).
using System;
using System.Threading;

public static class Loom
{
	private const int maxThreads = 8;
	private static int numThreads;

	public static Thread RunAsync(Action a)
	{
		while (numThreads >= maxThreads)
		{
			Thread.Sleep(1);
		}
		Interlocked.Increment(ref numThreads);
		Thread t = new Thread(() =>
		{
			try
			{
				a();
			}
			catch
			{
			}
			finally
			{
				Interlocked.Decrement(ref numThreads);
			}
		});
		t.IsBackground = true;
		t.Start();
		return t;
	}
}
