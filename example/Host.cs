// The host's part, which Unity's editor and player would do: the title and game scenes, the prefabs,
// the keys from standard input and the frame loop. No scene or prefab files: only the objects that
// the scripts look up, built in code.
using System;
using System.Linq;
using UnityEngine;

public static class Host
{
	private static readonly string[] CHARACTERS = { "BaiFu", "Shaolin", "Taoist" };
	
	// A box over the character's position: its bottom a little above it, so that the character's own
	// rays (IsGrounded, left and right) never meet it.
	private static readonly Vector2[] CHARACTER_BOX = { new Vector2(-0.5f, 0.05f), new Vector2(0.5f, 0.05f),
		new Vector2(0.5f, 2f), new Vector2(-0.5f, 2f) };
	
	// Each line holds the names of the keys held for one frame, after an optional count of frames.
	public static void Main()
	{
		Setup();
		string line;
		while((line = Console.ReadLine()) != null)
		{
			string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			int frames = 1;
			bool counted = words.Length > 0 && int.TryParse(words[0], out frames);
			if(!counted)
			{
				frames = 1;
			}
			KeyCode[] keys = words.Skip(counted ? 1 : 0).Select(Enum.Parse<KeyCode>).ToArray();
			for(int i = 0; i < frames; i++)
			{
				Engine.RunFrame(keys);
			}
		}
	}
	
	// Registers the scenes and prefabs, and loads the title.
	public static void Setup()
	{
		Engine.levels[0] = BuildTitle;
		Engine.levels[1] = BuildGame;
		for(int i = 0; i < 3; i++)
		{
			GameObject character = new GameObject(CHARACTERS[i]);
			character.layer = 12 + i;
			character.AddComponent<SpriteRenderer>();
			character.AddComponent<Rigidbody2D>();
			character.AddComponent<PolygonCollider2D>().points = CHARACTER_BOX;
			character.AddComponent<AudioSource>();
			character.AddComponent<Character>();
			Resources.Register("Prefabs/Characters/" + CHARACTERS[i], character);
		}
		// One layout serves all three rounds.
		for(int level = 1; level <= 3; level++)
		{
			Resources.Register("Prefabs/Level" + level, BuildLevel("Level" + level));
		}
		Engine.Load(0);
	}
	
	private static void BuildTitle()
	{
		new GameObject("Title").AddComponent<StartGame>();
		GameObject pressSpace = new GameObject("Press Space");
		pressSpace.AddComponent<TextMesh>();
		AlfaChange alfaChange = pressSpace.AddComponent<AlfaChange>();
		alfaChange.Speed = 1f;
		alfaChange.Max = 1f;
		GameObject intro = new GameObject("Intro");
		intro.AddComponent<SpriteRenderer>();
		intro.AddComponent<SelfDestruct>();
	}
	
	private static void BuildGame()
	{
		GameObject game = new GameObject("Game");
		game.AddComponent<AudioSource>();
		game.AddComponent<Game>();
		BuildCamera("Foreground Camera").AddComponent<CameraBehaviour>();
		BuildCamera("Parallax-Back Camera");
		BuildCamera("Parallax-Front Camera");
		Parallax parallax = new GameObject("Parallax").AddComponent<Parallax>();
		parallax.Background = BuildBackground("Parallax-Static");
		parallax.ParallaxBack = BuildBackground("Parallax-Back");
		parallax.ParallaxFront = BuildBackground("Parallax-Front");
	}
	
	private static GameObject BuildCamera(string name)
	{
		GameObject camera = new GameObject(name);
		camera.transform.position = new Vector3(0, 0, -10);
		camera.AddComponent<Camera>();
		return camera;
	}
	
	private static GameObject BuildBackground(string name)
	{
		GameObject background = new GameObject(name);
		background.AddComponent<SpriteRenderer>();
		return background;
	}
	
	// Ground from x -20 to 20 with its top at y 0, a one-way platform (layer 11) from x -1 to 3 at
	// y 3 to 3.3, and four spawn points within 13 of each other.
	private static GameObject BuildLevel(string name)
	{
		GameObject level = new GameObject(name);
		BuildBox(level, "Ground", 0, new Rect(-20, -1, 40, 1));
		BuildBox(level, "Platform", 11, new Rect(-1, 3, 4, 0.3f));
		float[] spawnXs = { -6, -3, 4, 7 };
		for(int i = 0; i < spawnXs.Length; i++)
		{
			GameObject spawn = new GameObject("Spawn0" + (i + 1));
			spawn.transform.position = new Vector3(spawnXs[i], 0.5f, 0);
			spawn.transform.SetParent(level.transform);
		}
		return level;
	}
	
	private static void BuildBox(GameObject level, string name, int layer, Rect box)
	{
		GameObject obj = new GameObject(name);
		obj.layer = layer;
		obj.AddComponent<PolygonCollider2D>().points = new Vector2[] { new Vector2(box.x, box.y),
			new Vector2(box.xMax, box.y), new Vector2(box.xMax, box.yMax), new Vector2(box.x, box.yMax) };
		obj.transform.SetParent(level.transform);
	}
}
