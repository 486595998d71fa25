// Stand-in for the Unity engine: time, log, resources, input and screen, holding only what the project
// calls. The host registers the assets and sets the input and the screen.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Time
	{
		public static float deltaTime = 0.02f;
		public static float fixedDeltaTime = 0.02f;
		public static float time;
	}

	public static class Debug
	{
		public static void Log(object aMessage)
		{
			System.Console.WriteLine(aMessage);
		}

		public static void DrawLine(Vector3 aStart, Vector3 aEnd, Color aColor)
		{
		}
	}

	public static class Resources
	{
		internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

		/// <summary>
		/// What the host registered under that path, else null.
		/// </summary>
		public static Object Load(string aPath)
		{
			Object tAsset;
			return assets.TryGetValue(aPath, out tAsset) ? tAsset : null;
		}

		/// <summary>
		/// The host's side: a GameObject registered here leaves the scene and is only instantiated.
		/// </summary>
		public static void Register(string aPath, Object aAsset)
		{
			if (aAsset is GameObject)
			{
				Host.Unlist((GameObject)aAsset);
			}
			assets[aPath] = aAsset;
		}
	}

	public enum KeyCode
	{
		Space = 32,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		LeftShift = 304
	}

	public struct Touch
	{
		public Vector2 position;
	}

	/// <summary>
	/// Keys held, touches and acceleration, as the host sets them.
	/// </summary>
	public static class Input
	{
		public static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
		public static Touch[] touches = new Touch[0];
		public static Vector3 acceleration;

		public static bool GetKey(KeyCode aKey)
		{
			return keys.Contains(aKey);
		}
	}

	public static class Screen
	{
		public static int width = 1280;
		public static int height = 720;
	}
}
