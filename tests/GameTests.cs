using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts the game as the example does (title scene first) and drives it frame by frame.
public class GameTests
{
	private const int COUNTDOWN_FRAMES = 200;
	private const int ROUND_FRAMES = 2500;
	private const int WINNER_FRAMES = 250;
	private readonly StringWriter output = new StringWriter();
	
	public GameTests()
	{
		Console.SetOut(output);
		Host.Setup();
		// No key held from the test before.
		Frames(1);
	}
	
	private static void Frames(int count, params KeyCode[] keys)
	{
		for(int i = 0; i < count; i++)
		{
			Engine.RunFrame(keys);
		}
	}
	
	private static GameObject Find(string name)
	{
		return GameObject.Find(name);
	}
	
	// Space on the title, the countdown, then the characters spawn and land.
	private static void StartRound()
	{
		Frames(1, KeyCode.Space);
		Frames(COUNTDOWN_FRAMES + 30);
	}
	
	private string LastGui()
	{
		return output.ToString().Split('\n').Last(line => line.StartsWith("gui: "));
	}
	
	[Fact]
	public void TitlePulsesAndSpaceLoadsTheGame()
	{
		TextMesh pressSpace = Find("Press Space").GetComponent<TextMesh>();
		float lowest = 1f;
		float highest = 0f;
		for(int i = 0; i < 300; i++)
		{
			Frames(1);
			lowest = Math.Min(lowest, pressSpace.color.a);
			highest = Math.Max(highest, pressSpace.color.a);
		}
		Assert.InRange(lowest, -0.03f, 0.03f);
		Assert.InRange(highest, 0.97f, 1.03f);
		Assert.Null(Find("Game"));
		Frames(1, KeyCode.Space);
		Assert.Null(Find("Press Space"));
		Assert.NotNull(Find("Game"));
	}
	
	[Fact]
	public void SelfDestructRemovesItsObjectAfterTwentySeconds()
	{
		Frames(994);
		Assert.NotNull(Find("Intro"));
		Frames(10);
		Assert.Null(Find("Intro"));
	}
	
	[Fact]
	public void CountdownShowsTheRoundWhileTheBackgroundFades()
	{
		Frames(1, KeyCode.Space);
		Frames(COUNTDOWN_FRAMES / 2);
		Assert.Contains("gui: ROUND 1 | ROUND 1", output.ToString());
		Color halfway = Find("Parallax-Static").renderer.material.color;
		Assert.InRange(halfway.g, 0.5f, 0.8f);
		Frames(COUNTDOWN_FRAMES / 2 + 2);
		Assert.Equal(new Color(167 / 255f, 87 / 255f, 75 / 255f).ToString(), Find("Parallax-Static").renderer.material.color.ToString());
		Assert.Equal(new Color(100 / 255f, 46 / 255f, 38 / 255f).ToString(), Find("Parallax-Front").renderer.material.color.ToString());
		Assert.StartsWith("gui: UI/P1", LastGui());
	}
	
	[Fact]
	public void RoundStartSpawnsTheThreeCharactersAtDifferentSpawnPoints()
	{
		StartRound();
		Assert.NotNull(Find("Level1(Clone)"));
		float[] xs = new[] { "BaiFu", "Shaolin", "Taoist" }.Select(name => Find(name + "(Clone)").transform.position.x).ToArray();
		Assert.Equal(3, xs.Distinct().Count());
		Assert.All(xs, x => Assert.Contains(x, new float[] { -6, -3, 4, 7 }));
	}
	
	[Fact]
	public void HudShowsScoresCountdownAndHealthBars()
	{
		StartRound();
		string bar = " | UI/healthBar_empty | UI/healthBar_full 0.75";
		Assert.Contains("gui: UI/P1 | UI/0_32 | UI/P2 | UI/0_32 | UI/P3 | UI/0_32 | UI/5_64 | UI/0_64" + bar + bar + bar, output.ToString());
		Frames(300);
		Assert.Contains("gui: UI/P1 | UI/0_32 | UI/P2 | UI/0_32 | UI/P3 | UI/0_32 | UI/4_64 | UI/4_64" + bar + bar + bar, output.ToString());
	}
	
	[Fact]
	public void RoundsEndWithTheWinnerThenTheFinalScreenThenANewGame()
	{
		Frames(1, KeyCode.Space);
		Frames(3 * (COUNTDOWN_FRAMES + ROUND_FRAMES) + 2 * WINNER_FRAMES + 1200 + 10);
		string text = output.ToString();
		string[] expected = { "gui: ROUND 1", "won the round!", "gui: ROUND 2", "won the round!", "gui: ROUND 3\\n\\nFINAL ROUND!",
			"won the game.", "gui: slide1", "gui: slide2", "gui: slide3", "gui: slide4", "gui: ROUND 1" };
		int at = 0;
		foreach(string message in expected)
		{
			at = text.IndexOf(message, at);
			Assert.True(at >= 0, message);
		}
	}
	
	[Fact]
	public void SpritesFollowTheStateAndTheAttackPlaysItsSound()
	{
		StartRound();
		SpriteRenderer baiFu = Find("BaiFu(Clone)").GetComponent<SpriteRenderer>();
		Assert.Equal("Characters/BaiFu/BaiFu_Idle01", baiFu.sprite.name);
		Frames(40);
		Assert.Equal("Characters/BaiFu/BaiFu_Idle02", baiFu.sprite.name);
		Frames(1, KeyCode.E);
		Frames(8);
		Assert.Contains("sound Sounds/BaiFu/Attack", output.ToString());
		Assert.Equal("Characters/BaiFu/BaiFu_NormalAttack03", baiFu.sprite.name);
	}
}
