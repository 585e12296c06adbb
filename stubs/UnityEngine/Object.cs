// A plain stand-in for the Unity engine (not Unity): objects, components and the scene's look-ups.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		public string name;
		internal bool destroyed;
		
		// A destroyed object is false, as in Unity.
		public static implicit operator bool(Object obj)
		{
			return (object)obj != null && !obj.destroyed;
		}
		
		public static void Destroy(Object obj, float t = 0f)
		{
			// A component turns into null here and is ignored, unlike Unity, which destroys the
			// component.
			Engine.Destroy(obj as GameObject, t);
		}
		
		public static Object Instantiate(Object original)
		{
			return Instantiate(original, ((GameObject)original).transform.position, Quaternion.identity);
		}
		
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			// Anything but a GameObject throws InvalidCastException in this stub, while Unity also
			// instantiates components.
			GameObject prefab = (GameObject)original;
			GameObject copy = prefab.Copy(position - prefab.transform.position);
			copy.name = prefab.name + "(Clone)";
			return copy;
		}
		
		// An array of the asked element type, so that the callers' casts hold.
		public static Object[] FindObjectsOfType(Type type)
		{
			Component[] found = Engine.Components().Where(type.IsInstanceOfType).ToArray();
			Array typed = Array.CreateInstance(type, found.Length);
			Array.Copy(found, typed, found.Length);
			return (Object[])typed;
		}
		
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return (T[])FindObjectsOfType(typeof(T));
		}
		
		public static T FindObjectOfType<T>() where T : Object
		{
			return FindObjectsOfType<T>().FirstOrDefault();
		}
	}
	
	public class Component : Object
	{
		public GameObject gameObject;
		
		public Transform transform { get { return gameObject.transform; } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		
		public T GetComponent<T>() where T : Component
		{
			return gameObject.GetComponent<T>();
		}
		
		internal Component Copy(GameObject owner)
		{
			Component copy = (Component)MemberwiseClone();
			copy.gameObject = owner;
			return copy;
		}
		
		// What the "frame N:" line shows of this component; null for nothing.
		internal virtual string State()
		{
			return null;
		}
	}
	
	public class MonoBehaviour : Component
	{
		internal bool started;
	}
	
	public class Transform : Component
	{
		public Vector3 position;
		public Vector3 localScale = new Vector3(1, 1, 1);
		
		public void SetParent(Transform parent)
		{
			// Only adds to the parent's children list, whereas Unity's SetParent also detaches the
			// object from its old parent and updates the transform's parent.
			parent.gameObject.children.Add(gameObject);
		}
	}
	
	public class GameObject : Object
	{
		public int layer;
		public Transform transform;
		internal List<Component> components = new List<Component>();
		internal List<GameObject> children = new List<GameObject>();
		
		public GameObject(string name)
		{
			this.name = name;
			transform = AddComponent<Transform>();
			Engine.scene.Add(this);
		}
		
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Rigidbody2D rigidbody2D { get { return GetComponent<Rigidbody2D>(); } }
		
		public T AddComponent<T>() where T : Component, new()
		{
			T component = new T();
			component.gameObject = this;
			components.Add(component);
			return component;
		}
		
		public T GetComponent<T>() where T : Component
		{
			return components.OfType<T>().FirstOrDefault();
		}
		
		public static GameObject Find(string name)
		{
			return Engine.scene.FirstOrDefault(obj => obj.name == name);
		}
		
		internal GameObject Copy(Vector3 offset)
		{
			GameObject copy = new GameObject(name);
			copy.layer = layer;
			copy.components = components.Select(component => component.Copy(copy)).ToList();
			copy.transform = copy.GetComponent<Transform>();
			copy.transform.position += offset;
			copy.children = children.Select(child => child.Copy(offset)).ToList();
			return copy;
		}
	}
}
