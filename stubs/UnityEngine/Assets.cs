// A plain stand-in for the Unity engine (not Unity): assets from the output's Resources/ folder,
// prefabs registered by the host, and audio printed as "sound <clip path>" lines.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public class Texture : Object
	{
		public int width;
		public int height;
	}
	
	public class Texture2D : Texture
	{
	}
	
	public class Sprite : Object
	{
	}
	
	public class Font : Object
	{
	}
	
	public class AudioClip : Object
	{
	}
	
	public class AudioSource : Component
	{
		public AudioClip clip;
		public bool loop;
		
		public void PlayOneShot(AudioClip clip)
		{
			Console.WriteLine("sound " + clip.name);
		}
		
		public void Play()
		{
			PlayOneShot(clip);
		}
		
		public void Stop()
		{
		}
	}
	
	public static class Resources
	{
		static Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
		static Dictionary<string, Object> loaded = new Dictionary<string, Object>();
		
		// A prefab is kept out of the scene; Instantiate puts copies of it there.
		public static void Register(string path, GameObject prefab)
		{
			prefabs[path] = prefab;
			LeaveScene(prefab);
		}
		
		static void LeaveScene(GameObject obj)
		{
			Engine.scene.Remove(obj);
			obj.children.ForEach(LeaveScene);
		}
		
		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}
		
		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}
		
		static Object Load(string path, Type type)
		{
			GameObject prefab;
			if(prefabs.TryGetValue(path, out prefab))
			{
				return prefab;
			}
			string key = type.Name + ":" + path;
			if(!loaded.ContainsKey(key))
			{
				loaded[key] = LoadFile(path, type);
			}
			return loaded[key];
		}
		
		static Object LoadFile(string path, Type type)
		{
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
			Object asset = null;
			if(File.Exists(file + ".png") && type == typeof(Sprite))
			{
				asset = new Sprite();
			}
			else if(File.Exists(file + ".png"))
			{
				// Width and height from the PNG header.
				byte[] png = File.ReadAllBytes(file + ".png");
				asset = new Texture2D { width = BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(16)),
					height = BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(20)) };
			}
			else if(File.Exists(file + ".wav"))
			{
				asset = new AudioClip();
			}
			else if(File.Exists(file + ".ttf"))
			{
				asset = new Font();
			}
			if(asset != null)
			{
				asset.name = path;
			}
			return asset;
		}
	}
}
