// A plain stand-in for the Unity engine (not Unity): the scene, the frame loop and the level loading.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		internal static List<GameObject> scene = new List<GameObject>();
		internal static int pendingLevel = -1;
		static Dictionary<GameObject, int> destroyFrames = new Dictionary<GameObject, int>();
		
		// The scene builders, registered by the host: level 0 the title, level 1 the game.
		public static Dictionary<int, Action> levels = new Dictionary<int, Action>();
		
		internal static IEnumerable<Component> Components()
		{
			return scene.SelectMany(obj => obj.components).ToList();
		}
		
		// Clears the scene and builds the level at once.
		public static void Load(int level)
		{
			pendingLevel = -1;
			foreach(GameObject obj in scene.ToList())
			{
				Kill(obj);
			}
			levels[level]();
		}
		
		internal static void Destroy(GameObject obj, float t)
		{
			if(obj == null)
			{
				return;
			}
			int frame = Time.frameCount + (int)Math.Round(t / Time.deltaTime);
			int due;
			if(!destroyFrames.TryGetValue(obj, out due) || frame < due)
			{
				destroyFrames[obj] = frame;
			}
		}
		
		static void Kill(GameObject obj)
		{
			obj.destroyed = true;
			obj.components.ForEach(component => component.destroyed = true);
			scene.Remove(obj);
			destroyFrames.Remove(obj);
			obj.children.ForEach(Kill);
		}
		
		// One frame (1/50 s) with these keys held.
		public static void RunFrame(params KeyCode[] keys)
		{
			Input.SetKeys(keys);
			Time.frameCount++;
			List<MonoBehaviour> behaviours = Components().OfType<MonoBehaviour>().ToList();
			foreach(MonoBehaviour behaviour in behaviours.Where(behaviour => !behaviour.started))
			{
				behaviour.started = true;
				Call(behaviour, "Start");
			}
			// FixedUpdate runs exactly once per frame here, whereas Unity may run it zero or more
			// times per frame.
			behaviours.ForEach(behaviour => Call(behaviour, "FixedUpdate"));
			Physics2D.Step();
			behaviours.ForEach(behaviour => Call(behaviour, "Update"));
			behaviours.ForEach(behaviour => Call(behaviour, "LateUpdate"));
			behaviours.ForEach(behaviour => Call(behaviour, "OnGUI"));
			GUI.EndFrame();
			foreach(GameObject obj in destroyFrames.Where(due => due.Value <= Time.frameCount).Select(due => due.Key).ToList())
			{
				Kill(obj);
			}
			if(pendingLevel >= 0)
			{
				Load(pendingLevel);
			}
			if(Time.frameCount % 50 == 0)
			{
				IEnumerable<string> states = Components().Select(component => component.State()).Where(state => state != null);
				Console.WriteLine("frame " + Time.frameCount + ": " + string.Join(" | ", states));
			}
		}
		
		static void Call(MonoBehaviour behaviour, string callback)
		{
			MethodInfo method = behaviour.GetType().GetMethod(callback,
				BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			try
			{
				method?.Invoke(behaviour, null);
			}
			catch(TargetInvocationException e)
			{
				Console.WriteLine("exception in " + behaviour.GetType().Name + "." + callback + ": " + e.InnerException);
			}
		}
	}
	
	public static class Application
	{
		public static void LoadLevel(int index)
		{
			Engine.pendingLevel = index;
		}
	}
	
	public static class Time
	{
		public static int frameCount;
		/// <summary>
		/// Always 0.02 in this stub, unlike Unity, where deltaTime follows the real frame time
		/// outside FixedUpdate.
		/// </summary>
		public static float deltaTime { get { return 0.02f; } }
	}
	
	public enum KeyCode
	{
		Space, Return, UpArrow, LeftArrow, RightArrow, A, D, E, H, I, K, U, W
	}
	
	public static class Input
	{
		static HashSet<KeyCode> held = new HashSet<KeyCode>();
		static HashSet<KeyCode> heldBefore = new HashSet<KeyCode>();
		
		internal static void SetKeys(IEnumerable<KeyCode> keys)
		{
			heldBefore = held;
			held = new HashSet<KeyCode>(keys);
		}
		
		public static bool GetKey(KeyCode key)
		{
			return held.Contains(key);
		}
		
		public static bool GetKeyDown(KeyCode key)
		{
			return held.Contains(key) && !heldBefore.Contains(key);
		}
		
		public static bool GetKeyUp(KeyCode key)
		{
			return !held.Contains(key) && heldBefore.Contains(key);
		}
	}
	
	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}
		
		public static void LogWarning(object message)
		{
			Console.WriteLine("warning: " + message);
		}
		
		/// <summary>
		/// Does nothing in this stub, where Unity pauses the editor.
		/// </summary>
		public static void Break()
		{
		}
	}
	
	public static class Random
	{
		static System.Random random = new System.Random();
		
		public static float Range(float min, float max)
		{
			// Never returns max, since NextDouble stays below 1, while Unity's float Range can
			// return max.
			return min + (float)random.NextDouble() * (max - min);
		}
		
		public static int Range(int min, int max)
		{
			return random.Next(min, max);
		}
	}
}
