/*
 * Drives the game through Host.Setup and Engine.RunFrame and checks it by the console lines it
 * prints (sound, gui and state changes) and by the scene's objects. Each test gets its own output
 * writer, loads the title scene anew and steps frames while holding keys. Helpers find characters
 * by their clone names, put them at set x, and learn which character each key layout drives by
 * watching which one turns. The tests share the static engine and the process-wide console, so
 * they run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts the game as the example does (title scene first) and drives it frame by frame.
public class GameTests
{
	/// <summary>
	/// Frame counts of the countdown, a round and the winner screen, used to step straight to those
	/// phases.
	/// </summary>
	private const int COUNTDOWN_FRAMES = 200;
	private const int ROUND_FRAMES = 2500;
	private const int WINNER_FRAMES = 250;
	private static readonly string[] NAMES = { "BaiFu", "Shaolin", "Taoist" };
	/// <summary>
	/// xUnit builds a new instance for each test, so Count and LastGui see only this test's output.
	/// </summary>
	private readonly StringWriter output = new StringWriter();
	
	public GameTests()
	{
		Console.SetOut(output);
		// Setup loads scene 0, so each test begins on the title screen.
		Host.Setup();
		// No key held from the test before.
		Frames(1);
	}
	
	private static void Frames(int count, params KeyCode[] keys)
	{
		for(int i = 0; i < count; i++)
		{
			// The same keys are held on every frame; with no keys given, nothing is held.
			Engine.RunFrame(keys);
		}
	}
	
	private static GameObject Find(string name)
	{
		return GameObject.Find(name);
	}
	
	private static Transform Character(string name)
	{
		// Instantiated prefabs carry the suffix "(Clone)", as in "BaiFu(Clone)".
		return Find(name + "(Clone)").transform;
	}
	
	// Puts the characters on the ground at these x and lets them settle.
	private static void Place(float baiFuX, float shaolinX, float taoistX)
	{
		float[] xs = { baiFuX, shaolinX, taoistX };
		for(int i = 0; i < 3; i++)
		{
			// y 0 is the ground's top in Host.BuildLevel.
			Character(NAMES[i]).position = new Vector3(xs[i], 0, 0);
		}
		Frames(20);
	}
	
	// The character that a key layout drives: the one that it turns from facing right to facing left.
	private static string Bound(KeyCode left, KeyCode right)
	{
		// Holds the right key for two frames, then none for one, so that the left key that follows
		// is a fresh press.
		Frames(2, right);
		Frames(1);
		string[] facingRight = NAMES.Where(name => Character(name).localScale.x > 0).ToArray();
		Frames(2, left);
		Frames(1);
		// Single throws unless exactly one character turned, so a layout that drives none or
		// several fails the test.
		return facingRight.Single(name => Character(name).localScale.x < 0);
	}
	
	// The characters that players 1, 2 and 3 drive.
	private static string[] Bindings()
	{
		// Players 1, 2 and 3 in order: A/D, H/K, then the arrow keys.
		return new[] { Bound(KeyCode.A, KeyCode.D), Bound(KeyCode.H, KeyCode.K), Bound(KeyCode.LeftArrow, KeyCode.RightArrow) };
	}
	
	// A health bar as the GUI line shows it.
	private static string Bar(float health)
	{
		// Fixed to two decimals with the invariant culture, so Bar(0.75f) always ends in "0.75".
		return " | UI/healthBar_empty | UI/healthBar_full " + health.ToString("F2", CultureInfo.InvariantCulture);
	}
	
	private int Count(string text)
	{
		// Splitting gives one more piece than there are matches: two matches give three pieces and
		// a count of 2, and no match gives 0.
		return output.ToString().Split(text).Length - 1;
	}
	
	// Space on the title, the countdown, then the characters spawn and land.
	private static void StartRound()
	{
		Frames(1, KeyCode.Space);
		Frames(COUNTDOWN_FRAMES + 30);
	}
	
	private string LastGui()
	{
		// Last throws if no gui line has been printed yet.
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
		// Over 300 frames the alpha has to reach both ends of its pulse, to within 0.03.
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
		// With the constructor's frame this makes 995 frames, 19.9 s at the 50 frames a second
		// that the idle test's 750 frames for 15 s imply; 10 more make 20.1 s.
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
		// Halfway through the countdown the colour is still part way to its final value.
		Assert.InRange(halfway.g, 0.5f, 0.8f);
		Frames(COUNTDOWN_FRAMES / 2 + 2);
		// After the whole countdown the backgrounds hold these exact colours.
		Assert.Equal(new Color(167 / 255f, 87 / 255f, 75 / 255f).ToString(), Find("Parallax-Static").renderer.material.color.ToString());
		Assert.Equal(new Color(100 / 255f, 46 / 255f, 38 / 255f).ToString(), Find("Parallax-Front").renderer.material.color.ToString());
		Assert.StartsWith("gui: UI/P1", LastGui());
	}
	
	[Fact]
	public void RoundStartSpawnsTheThreeCharactersAtDifferentSpawnPoints()
	{
		StartRound();
		Assert.NotNull(Find("Level1(Clone)"));
		float[] xs = NAMES.Select(name => Find(name + "(Clone)").transform.position.x).ToArray();
		// Three different x, each one of the four spawn points.
		Assert.Equal(3, xs.Distinct().Count());
		Assert.All(xs, x => Assert.Contains(x, new float[] { -6, -3, 4, 7 }));
	}
	
	[Fact]
	public void HudShowsScoresCountdownAndHealthBars()
	{
		StartRound();
		string bar = Bar(0.75f);
		// The two 64-pixel digits read 50 at the start and 44 after 300 frames (6 s); every score
		// is 0 and every bar 0.75.
		Assert.Contains("gui: UI/P1 | UI/0_32 | UI/P2 | UI/0_32 | UI/P3 | UI/0_32 | UI/5_64 | UI/0_64" + bar + bar + bar, output.ToString());
		Frames(300);
		Assert.Contains("gui: UI/P1 | UI/0_32 | UI/P2 | UI/0_32 | UI/P3 | UI/0_32 | UI/4_64 | UI/4_64" + bar + bar + bar, output.ToString());
	}
	
	[Fact]
	public void RoundsEndWithTheWinnerThenTheFinalScreenThenANewGame()
	{
		Frames(1, KeyCode.Space);
		// Three countdowns and rounds, two winner screens between them, 1200 frames for the end of
		// the game, and 10 to spare.
		Frames(3 * (COUNTDOWN_FRAMES + ROUND_FRAMES) + 2 * WINNER_FRAMES + 1200 + 10);
		string text = output.ToString();
		string[] expected = { "gui: ROUND 1", "won the round!", "gui: ROUND 2", "won the round!", "gui: ROUND 3\\n\\nFINAL ROUND!",
			"won the game.", "gui: slide1", "gui: slide2", "gui: slide3", "gui: slide4", "gui: ROUND 1" };
		int at = 0;
		foreach(string message in expected)
		{
			// Each search starts at the previous match, so the messages must come in this order;
			// "\\n" matches a backslash and an n in the printed text.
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
		// The idle loop (1.5 s) keeps its length: ten loops take 750 frames.
		List<int> changes = new List<int>();
		for(int i = 0; i < 830; i++)
		{
			string last = baiFu.sprite.name;
			Frames(1);
			if(last != baiFu.sprite.name)
			{
				changes.Add(i);
			}
		}
		// Allows a frame either way for rounding.
		Assert.InRange(changes[20] - changes[0], 749, 751);
		Frames(1, KeyCode.E);
		Frames(8);
		Assert.Contains("sound Sounds/BaiFu/Attack", output.ToString());
		// E is player 1's punch; eight frames in, the sprite is the third of the attack.
		Assert.Equal("Characters/BaiFu/BaiFu_NormalAttack03", baiFu.sprite.name);
		// Letting go of a walk key in the punch does not cut it.
		Frames(20);
		// D is held with E for one frame, then let go during the punch.
		Frames(1, KeyCode.D, KeyCode.E);
		Frames(8);
		Assert.Equal("Characters/BaiFu/BaiFu_NormalAttack03", baiFu.sprite.name);
	}
	
	[Fact]
	public void EachKeyLayoutDrivesItsOwnCharacter()
	{
		StartRound();
		Assert.Equal(NAMES, Bindings());
	}
	
	[Fact]
	public void WalkingMovesAtWalkSpeedTurnsAndStops()
	{
		StartRound();
		Place(-6, 4, 7);
		// Both walks move 0.05 a frame after one still frame: 50 × 0.05 = 2.5 and 10 × 0.05 = 0.5.
		Frames(51, KeyCode.D);
		Assert.Equal(-3.5f, Character("BaiFu").position.x, 2);
		Assert.Contains("sound Sounds/BaiFu/Walk", output.ToString());
		// Two frames for the walk to come to rest after the key is let go.
		Frames(2);
		float stopped = Character("BaiFu").position.x;
		Frames(10);
		Assert.Equal(stopped, Character("BaiFu").position.x);
		Frames(11, KeyCode.A);
		Assert.Equal(-1f, Character("BaiFu").localScale.x);
		Assert.Equal(stopped - 0.5f, Character("BaiFu").position.x, 2);
	}
	
	[Fact]
	public void JumpRisesThroughTheOneWayPlatformAndLandsOnIt()
	{
		StartRound();
		// x 1 is over the platform, which spans x -1 to 3.
		Place(1, -6, 7);
		Frames(15, KeyCode.W);
		Frames(100);
		// The platform's top is 3.3 and the character's box begins 0.05 above its position, so it
		// rests at 3.25.
		Assert.Equal(3.25f, Character("BaiFu").position.y, 2);
		string text = output.ToString();
		int jumped = text.IndexOf("to: JUMPING");
		Assert.True(jumped > 0 && text.IndexOf("to: FALLING", jumped) > jumped && text.IndexOf("to: IDLE", jumped) > jumped);
	}
	
	[Fact]
	public void PunchHitsTheFacedNeighbourOnceByAttackTimesOneLessDefence()
	{
		StartRound();
		// BaiFu faces Shaolin at 0, with Taoist behind at -2.
		Place(-1, 0, -2);
		Frames(1, KeyCode.E);
		Frames(30);
		Assert.Equal(1, Count("sound Sounds/Shaolin/Hit"));
		Assert.Contains("to: HIT", output.ToString());
		// BaiFu's attack 0.3 on Shaolin's defence 0.25, then on Taoist's 0.
		string shaolin = Bar(0.75f - 0.3f * (1f - 0.25f));
		// Bars in the order BaiFu, Shaolin, Taoist; only Shaolin's drops, by 0.225 to 0.525.
		Assert.EndsWith(Bar(0.75f) + shaolin + Bar(0.75f), LastGui().TrimEnd());
		// Two frames of A turn BaiFu to face Taoist.
		Frames(2, KeyCode.A);
		Frames(1, KeyCode.E);
		Frames(30);
		Assert.Equal(1, Count("sound Sounds/Taoist/Hit"));
		// Defence 0 lets the whole 0.3 through: 0.75 - 0.3 = 0.45.
		Assert.EndsWith(shaolin + Bar(0.75f - 0.3f), LastGui().TrimEnd());
	}
	
	[Fact]
	public void PunchWithNobodyInReachHitsNothingAndAWalkerStopsBesideAnother()
	{
		StartRound();
		Place(-4, 0, 7);
		Frames(1, KeyCode.E);
		Frames(30);
		Assert.DoesNotContain("/Hit", output.ToString());
		Frames(100, KeyCode.D);
		// BaiFu stops one unit from Shaolin, the two half-widths of the character box, and does
		// not push it.
		Assert.Equal(-1f, Character("BaiFu").position.x, 2);
		Assert.Equal(0f, Character("Shaolin").position.x, 2);
	}
	
	[Fact]
	public void KnockOutScoresForTheAttackersPlayerThenSwitchesAndRespawns()
	{
		StartRound();
		Place(-1, 0, 7);
		// Each punch takes 0.225 from 0.75, so three leave 0.075 and the fourth knocks Shaolin
		// out.
		for(int i = 0; i < 4; i++)
		{
			Frames(1, KeyCode.E);
			Frames(30);
		}
		Assert.Contains("gui: UI/P1 | UI/1_32 | UI/P2 | UI/0_32 | UI/P3 | UI/0_32", output.ToString());
		// The gong line comes right after the death line.
		Assert.Contains("sound Sounds/Shaolin/Death\nsound Sounds/Gong", output.ToString());
		Frames(200);
		Assert.Contains("sound Sounds/Shaolin/Spawn", output.ToString());
		string[] bound = Bindings();
		// After the knock-out, every player drives a character other than the one it drove at the
		// start.
		Assert.All(Enumerable.Range(0, 3), player => Assert.NotEqual(NAMES[player], bound[player]));
	}
	
	[Fact]
	public void AKnockedOutCharacterDiesThoughItsPlayerLetsGoOfAWalkKey()
	{
		StartRound();
		// Turns Taoist, player 3's character, to face right, toward BaiFu once placed.
		Frames(1, KeyCode.RightArrow);
		Place(-1, 7, -2);
		// Return is player 3's punch while player 1 holds D for that one frame; the loop stops at
		// the first death, after at most 20 punches.
		for(int i = 0; i < 20 && Count("sound Sounds/BaiFu/Death") == 0; i++)
		{
			Frames(1, KeyCode.Return, KeyCode.D);
			Frames(30);
		}
		Assert.Contains("sound Sounds/BaiFu/Death", output.ToString());
		Assert.StartsWith("gui: UI/P1 | UI/0_32 | UI/P2 | UI/0_32 | UI/P3 | UI/1_32", LastGui());
	}
	
	[Fact]
	public void FallingBelowTheLevelKillsBlinksAndRespawnsWithFullHealth()
	{
		StartRound();
		// x 25 is beyond the ground's right edge at 20, so Taoist falls.
		Place(-6, -3, 25);
		bool blinked = false;
		for(int i = 0; i < 300; i++)
		{
			Frames(1);
			// Counts as a blink if the renderer is off on any frame.
			blinked |= !Character("Taoist").GetComponent<SpriteRenderer>().enabled;
		}
		Assert.True(blinked);
		Assert.Contains("sound Sounds/Taoist/Death", output.ToString());
		Assert.Contains("sound Sounds/Gong", output.ToString());
		Assert.Contains("sound Sounds/Taoist/Spawn", output.ToString());
		Assert.Contains(Character("Taoist").position.x, new float[] { -6, -3, 4, 7 });
		// Taoist's bar, the last one, is back at 1.00.
		Assert.EndsWith(Bar(1f), LastGui().TrimEnd());
	}
	
	[Fact]
	public void CameraFramesTheCharactersAndNoneWalksMoreThanTheLimitAway()
	{
		StartRound();
		Place(-6, -3, 4);
		Transform camera = Find("Foreground Camera").transform;
		// x is the midpoint of -6 and 4.
		Assert.Equal("(-2.50, 0.95, -10.00)", camera.position.ToString());
		Assert.Equal(6.375f, Find("Foreground Camera").GetComponent<Camera>().orthographicSize, 3);
		// The parallax cameras follow at 3/8 and 6/8 of the foreground camera's x.
		Assert.Equal(-2.5f * 3 / 8, Find("Parallax-Back Camera").transform.position.x, 3);
		Assert.Equal(-2.5f * 6 / 8, Find("Parallax-Front Camera").transform.position.x, 3);
		Frames(200, KeyCode.A);
		Assert.InRange(4 - Character("BaiFu").position.x, 13.5f, 14f);
	}
	
	[Fact]
	public void TheRoundsWinnerMessageReadsTheRoundsScores()
	{
		StartRound();
		Game game = Find("Game").GetComponent<Game>();
		// Two direct points for player 1 decide round 1 when its time runs out.
		game.IncreaseScore(Character("BaiFu").GetComponent<Character>());
		game.IncreaseScore(Character("BaiFu").GetComponent<Character>());
		Frames(ROUND_FRAMES);
		Assert.Contains("gui: Player 1 won the round!", output.ToString());
		Frames(WINNER_FRAMES + COUNTDOWN_FRAMES + 30);
		// One point in round 2 makes player 2 the winner there, so the message reads the round's
		// scores alone.
		game.IncreaseScore(Character("Shaolin").GetComponent<Character>());
		Frames(ROUND_FRAMES);
		Assert.Contains("gui: Player 2 won the round!", output.ToString());
	}
	
	[Fact]
	public void EverySwitchHandsEachPlayerAnotherCharacter()
	{
		StartRound();
		// A copy, so that the first switch is checked against characters bound by name order.
		string[] bound = (string[])NAMES.Clone();
		for(int i = 0; i < 30; i++)
		{
			Find("Game").GetComponent<Game>().Switch();
			string[] before = bound;
			bound = Bindings();
			// Each switch leaves the three players on three different characters.
			Assert.Equal(3, bound.Distinct().Count());
			Assert.All(Enumerable.Range(0, 3), player => Assert.NotEqual(before[player], bound[player]));
		}
	}
}
