// Stand-in for the crash reporter plugin (CrashReporter): only holds the user id it is given.
public static class CrashReporter
{
	public static string UserID { get; set; }
}
