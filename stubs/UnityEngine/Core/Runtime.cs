// Stands in for UnityEngine.Time, Debug/ILogger, Application, QualitySettings, Resources, Input and the script attributes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Time
	{
		internal static double s_time, s_realtime;
		static float s_delta, s_unscaledDelta, s_timeScale = 1f;
		static int s_frame;

		public static float deltaTime { get { return s_delta; } }
		public static float time { get { return (float)s_time; } }
		public static float unscaledDeltaTime { get { return s_unscaledDelta; } }
		/// <summary>
		/// Counts only the steps handed to Advance, not wall-clock time as in Unity.
		/// </summary>
		public static float realtimeSinceStartup { get { return (float)s_realtime; } }
		public static int frameCount { get { return s_frame; } }

		public static float timeScale
		{
			get { return s_timeScale; }
			set { s_timeScale = Math.Max(0f, value); }
		}

		internal static void Advance(float step)
		{
			s_frame++;
			s_unscaledDelta = step;
			s_delta = step * s_timeScale;
			s_time += s_delta;
			s_realtime += step;
		}

		internal static void ResetClock()
		{
			s_time = s_realtime = 0;
			s_delta = s_unscaledDelta = 0;
			s_timeScale = 1f;
			s_frame = 0;
			Input.s_tapFrame = Input.s_touchFrame = Input.s_scrollFrame = -1;
		}
	}

	internal enum LogType { Error, Warning, Log, Exception }

	public interface ILogger
	{
		bool logEnabled { get; set; }
	}

	internal class Logger : ILogger
	{
		public bool logEnabled { get; set; }

		public Logger() { logEnabled = true; }

		internal void Log(LogType logType, object message)
		{
			if (!logEnabled)
				return;
			string text = message == null ? "Null" : message.ToString();
			if (logType == LogType.Log)
				Console.WriteLine(text);
			else
				Console.WriteLine(logType + ": " + text);
		}
	}

	public static class Debug
	{
		static readonly Logger s_logger = new Logger();

		public static ILogger unityLogger { get { return s_logger; } }
		public static ILogger logger { get { return s_logger; } }

		public static void Log(object message) { s_logger.Log(LogType.Log, message); }
		public static void LogFormat(string format, params object[] args) { s_logger.Log(LogType.Log, string.Format(format, args)); }
		public static void LogWarning(object message) { s_logger.Log(LogType.Warning, message); }
		public static void LogError(object message) { s_logger.Log(LogType.Error, message); }
		internal static void LogException(Exception exception) { s_logger.Log(LogType.Exception, exception); }
		/// <summary>
		/// Draws nothing here, while Unity draws the line in the editor's Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		/// <summary>
		/// Does nothing here, while Unity pauses the editor.
		/// </summary>
		public static void Break() { }
	}

	public enum RuntimePlatform { OSXPlayer = 1, IPhonePlayer = 8, LinuxPlayer = 13 }

	public static class Application
	{
		/// <summary>
		/// Always LinuxPlayer here, whatever the host, while Unity reports the platform it runs on.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		/// <summary>
		/// Fixed true here, while Unity gives false in the editor outside play mode.
		/// </summary>
		public static bool isPlaying { get { return true; } }

		public static string persistentDataPath
		{
			get
			{
				string path = EngineLoop.DataPath;
				System.IO.Directory.CreateDirectory(path);
				return path;
			}
		}
	}

	public static class QualitySettings
	{
		public static float shadowDistance { get; set; }
	}

	// Art is blank in the stand-in: Load answers a blank asset of the type asked for, named after its path (the same
	// one for the same path and type).
	public static class Resources
	{
		static readonly Dictionary<string, Object> s_loaded = new Dictionary<string, Object>();

		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		internal static Object Load(string path, Type type)
		{
			Object asset;
			string key = type.FullName + ":" + path;
			if (s_loaded.TryGetValue(key, out asset) && Object.Alive(asset))
				return asset;
			// Never null here, since any path yields a blank asset, whereas Unity returns null for
			// a path with no resource.
			if (typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject))
			{
				GameObject go = Placeholders.NewObject(path, 1, null);
				Object.DontDestroyOnLoad(go);
				asset = type == typeof(GameObject) ? (Object)go : go.GetComponent(type);
			}
			else
				asset = Placeholders.NewAsset(type, path);
			return s_loaded[key] = asset;
		}

		internal static void Forget() { s_loaded.Clear(); }
	}

	public struct Touch
	{
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
	}

	// No pointer device: a click only where the host or a test taps (EngineLoop.Tap), at the pointer's last position;
	// the fingers and the wheel that they feed (EngineLoop.Touch, EngineLoop.Scroll). The first finger moves the pointer.
	public static class Input
	{
		internal static int s_tapFrame = -1, s_touchFrame = -1, s_scrollFrame = -1;
		internal static Vector2 s_position, s_scroll;
		internal static Vector2[] s_touches = new Vector2[0], s_previous = new Vector2[0];
		public static int touchCount { get { return s_touches.Length; } }
		public static Vector3 mousePosition { get { return s_position; } }
		public static Vector2 mouseScrollDelta { get { return s_scrollFrame == Time.frameCount ? s_scroll : Vector2.zero; } }
		/// <summary>
		/// Only button 0 ever reports down here, and only on a tap frame, while Unity reads the
		/// real buttons.
		/// </summary>
		public static bool GetMouseButtonDown(int button) { return button == 0 && s_tapFrame == Time.frameCount; }
		public static Touch GetTouch(int index)
		{
			if (index >= s_touches.Length)
				throw new ArgumentException("Index out of bounds.");
			bool moved = s_touchFrame == Time.frameCount && index < s_previous.Length;
			return new Touch { position = s_touches[index], deltaPosition = moved ? s_touches[index] - s_previous[index] : Vector2.zero };
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class HeaderAttribute : Attribute
	{
		public readonly string header;
		public HeaderAttribute(string header) { this.header = header; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class TooltipAttribute : Attribute
	{
		public readonly string tooltip;
		public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class RangeAttribute : Attribute
	{
		public readonly float min;
		public readonly float max;
		public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute { }
}
