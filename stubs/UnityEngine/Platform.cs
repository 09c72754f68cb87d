// Part of the Unity engine's plain stand-in: Android interop, handheld movie and on-screen keyboard (no device here).
namespace UnityEngine
{
	public class AndroidJavaObject
	{
		public AndroidJavaObject(string className) { }
		public void Call(string methodName, params object[] args) { }
		public T Call<T>(string methodName, params object[] args) { return default(T); }
		public T CallStatic<T>(string methodName, params object[] args) { return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(methodName) : default(T); }
		public T GetStatic<T>(string fieldName) { return default(T); }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}

	public static class AndroidJNI
	{
		public static int AttachCurrentThread() { return 0; }
	}

	public enum FullScreenMovieControlMode { CancelOnInput = 2 }
	public enum FullScreenMovieScalingMode { AspectFill = 2 }

	public static class Handheld
	{
		public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode) { return false; }
	}

	public enum TouchScreenKeyboardType { Default, NumberPad = 4 }

	// No keyboard appears: text stays as opened until a test sets it and marks it done.
	public class TouchScreenKeyboard
	{
		public string text;
		public bool active, done, wasCanceled;
		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType)
		{
			TouchScreenKeyboard k = new TouchScreenKeyboard();
			k.text = text;
			return k;
		}
		public static TouchScreenKeyboard Open(string text) { return Open(text, TouchScreenKeyboardType.Default); }
	}
}
