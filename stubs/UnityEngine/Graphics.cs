// A plain stand-in for the Unity engine (not Unity): cameras, renderers, text, the screen and the GUI,
// drawn as lines of text on standard output.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
	public static class Screen
	{
		/// <summary>
		/// Fixed at 800 by 600 in this stub, unlike Unity, which reports the real screen or window
		/// size.
		/// </summary>
		public static int width { get { return 800; } }
		public static int height { get { return 600; } }
	}
	
	public class Camera : Component
	{
		public float orthographicSize = 5f;
		
		// Orthographic, from the camera's position; y up from the bottom of the screen.
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 at = transform.position;
			float halfWidth = orthographicSize * Screen.width / Screen.height;
			return new Vector3((position.x - at.x) / halfWidth * Screen.width / 2f + Screen.width / 2f,
				(position.y - at.y) / orthographicSize * Screen.height / 2f + Screen.height / 2f,
				position.z - at.z);
		}
		
		internal override string State()
		{
			return gameObject.name + " " + transform.position + " size " + orthographicSize.ToString("F2", CultureInfo.InvariantCulture);
		}
	}
	
	public class Material : Object
	{
		public Color color = Color.white;
	}
	
	public class Renderer : Component
	{
		public bool enabled = true;
		Material ownMaterial;
		
		public Material material { get { return ownMaterial ?? (ownMaterial = new Material()); } }
		
		internal override string State()
		{
			SpriteRenderer spriteRenderer = this as SpriteRenderer;
			string sprite = spriteRenderer != null && spriteRenderer.sprite != null ? " " + spriteRenderer.sprite.name : "";
			return enabled ? gameObject.name + sprite + " " + transform.position + " " + material.color : null;
		}
	}
	
	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
	}
	
	public class TextMesh : Component
	{
		public Color color = Color.white;
		
		internal override string State()
		{
			return gameObject.name + " " + color;
		}
	}
	
	public enum TextAnchor
	{
		UpperLeft, MiddleCenter
	}
	
	public enum ScaleMode
	{
		StretchToFill, ScaleAndCrop
	}
	
	public class GUIStyle
	{
		public TextAnchor alignment;
	}
	
	public class GUISkin
	{
		public GUIStyle label = new GUIStyle();
		public Font font;
	}
	
	// What a frame draws is printed as one "gui:" line, when it differs from the frame before.
	public static class GUI
	{
		public static Color color = Color.white;
		public static GUISkin skin = new GUISkin();
		static List<string> drawn = new List<string>();
		static string drawnBefore = "";
		
		public static void Label(Rect position, string text)
		{
			drawn.Add(text.Replace("\n", "\\n"));
		}
		
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode = ScaleMode.StretchToFill)
		{
			// Position and scale mode are ignored and only the texture's name is recorded for the
			// gui line, where Unity draws the texture in the rectangle.
			Draw(image, "");
		}
		
		public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords)
		{
			Draw(image, " " + texCoords.width.ToString("F2", CultureInfo.InvariantCulture));
		}
		
		static void Draw(Texture image, string detail)
		{
			if(image == null)
			{
				Debug.LogWarning("GUI: no texture to draw");
				return;
			}
			drawn.Add(image.name + detail);
		}
		
		internal static void EndFrame()
		{
			string frame = string.Join(" | ", drawn);
			drawn.Clear();
			if(frame != drawnBefore)
			{
				Console.WriteLine("gui: " + frame);
				drawnBefore = frame;
			}
		}
	}
}
