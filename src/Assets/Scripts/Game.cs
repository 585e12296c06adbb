/*
 * Runs a three-player match as a state machine that Update advances and OnGUI draws. It goes from
 * CONFIGURE_INPUT straight to a four-second COUNTDOWN that blends the parallax colors toward the
 * next level, then a 50-second GAME round. After that it shows either the round winner and another
 * countdown, or, after the third round, the final screen, which resets scores and starts again
 * from round one. ChangeState alone does exit and entry work: advancing the round, loading the
 * level, spawning characters and destroying the level clone.
 */
using UnityEngine;
using System.Collections.Generic;

public class Game : MonoBehaviour
{
	
	private enum State
	{
		INIT,
		CONFIGURE_INPUT,
		COUNTDOWN,
		GAME,
		SHOWING_WINNER,
		FINAL_SCREEN
	};
	private const float MIN_TIME_BETWEEN_SWITCHES = 2;
	private const float MAX_TIME_BETWEEN_SWITCHES = 20;
	private const float TIME_PER_LEVEL = 50;
	private const float SHOWING_WINNER_TIME = 5;
	private const float SHOWING_FINAL_SCREEN_TIME = 24;
	/// <summary>
	/// The final screen is cut into this many plus one equal parts: the first for the winner text,
	/// the rest for slide1 to slide4.
	/// </summary>
	private const int FINAL_SCREEN_NUM_SLIDES = 4;
	private const float COUNTDOWN_TIME = 4;
	/// <summary>
	/// Entry i serves player i+1; scores, HUD rows and winner messages all use that same index.
	/// </summary>
	private List<InputController> inputControllers;
	
	// level = [parallaxStatic, parallaxBack, parallaxFront]
	private Color[][] backgroundColors = new Color[][]{
		new Color[]{Color.white, Color.white, Color.white},
		new Color[]{
			new Color(167/255f, 87/255f, 75/255f), 
			new Color(134/255f, 63/255f, 53/255f),
			new Color(100/255f, 46/255f, 38/255f)
		},
		new Color[]{
			new Color(85/255f, 218/255f, 203/255f),
			new Color(48/255f, 145/255f, 134/255f),
			new Color(45/255f, 103/255f, 119/255f)			
		},
		new Color[]{
			new Color(206/255f, 114/255f, 165/255f),
			new Color(168/255f, 55/255f, 111/255f),
			new Color(133/255f, 22/255f, 63/255f)
		},		
	};
	
	private float timeUntilSwitch = 0;
	/// <summary>
	/// Starting at CONFIGURE_INPUT means Start's ChangeState runs no exit action and only whitens
	/// the background.
	/// </summary>
	private State state = State.CONFIGURE_INPUT;
	
	private List<Character> characters;
	private List<Vector3> spawnPositions;
	
	/// <summary>
	/// Game totals, cleared only on leaving FINAL_SCREEN; the round totals below are also cleared
	/// on leaving SHOWING_WINNER.
	/// </summary>
	private int[] playerScores;
	private int[] playerRoundScores;
	/// <summary>
	/// Zero-based round: LoadLevel loads Level(index+1), leaving GAME advances it, and index 2 is
	/// the last round.
	/// </summary>
	private int currentLevelIndex;
	private float levelTimeRemaining;
	
	private float showingWinnerTimeLeft;
	private float showingFinalScreenTimeLeft;
	private float countDownTimeLeft;
	
	/// <summary>
	/// The controllers exist from construction but have no character until SpawnCharacters binds
	/// them.
	/// </summary>
	public Game()
	{
		this.inputControllers = new List<InputController>();
		inputControllers.Add(new KeyboardController1());
		inputControllers.Add(new KeyboardController2());
		inputControllers.Add(new KeyboardController3());
		characters = new List<Character>();
		spawnPositions = new List<Vector3>();
		playerScores = new int[3];
		playerRoundScores = new int[3];
	}
	
	public void Start()
	{
		timeUntilSwitch = Random.Range(MIN_TIME_BETWEEN_SWITCHES, MAX_TIME_BETWEEN_SWITCHES);
		ChangeState(State.CONFIGURE_INPUT);
	}
	
	public void Update()
	{
		if(state == State.CONFIGURE_INPUT)
		{
			ChangeState(State.COUNTDOWN);
		}
		else if(state == State.COUNTDOWN) 
		{
			countDownTimeLeft -= Time.deltaTime;
			if(countDownTimeLeft < 0f)
			{
				// The frame that switches to GAME still blends with alpha above 1; Color.Lerp
				// clamps it, so the colors land on the next level's row.
				ChangeState(State.GAME);
			}

			// alpha rises from 0 to 1; with 1 second left it is (4 - 1) / 4 = 0.75.
			float alpha = (COUNTDOWN_TIME - countDownTimeLeft) / COUNTDOWN_TIME;
			
			// Rows cycle modulo 4: round index 2 blends row 2 into row 3, and after the reset to 0
			// white blends into row 1.
			int index1 = currentLevelIndex % 4;
			int index2 = (currentLevelIndex + 1) % 4;
			
			SetBackgroundColors(
				Color.Lerp(backgroundColors[index1][0], backgroundColors[index2][0], alpha), 
				Color.Lerp(backgroundColors[index1][1], backgroundColors[index2][1], alpha), 
				Color.Lerp(backgroundColors[index1][2], backgroundColors[index2][2], alpha));
		}
		else if(state == State.GAME)
		{
			// Collision between layer 11 and each character layer is restored every frame, then
			// turned off again for any type whose body is moving up, so a rising character passes
			// through layer 11 and collides again once it stops rising. BAI_FU uses layer 12,
			// SHAOLIN 13, TAOIST 14.
			Physics2D.IgnoreLayerCollision(12, 11, false);
			Physics2D.IgnoreLayerCollision(13, 11, false);
			Physics2D.IgnoreLayerCollision(14, 11, false);
			foreach(Character character in characters)
			{
				if(character.gameObject.rigidbody2D.velocity.y > 0)
				{
					if(character.CharacterType == Character.Type.BAI_FU) {
						Physics2D.IgnoreLayerCollision(12, 11, true);
					}
					else if(character.CharacterType == Character.Type.SHAOLIN) {
						Physics2D.IgnoreLayerCollision(13, 11, true);
					}
					else if(character.CharacterType == Character.Type.TAOIST) {
						Physics2D.IgnoreLayerCollision(14, 11, true);
					}
				}
			}
			
			levelTimeRemaining -= Time.deltaTime;
			
			if(levelTimeRemaining < 0f)
			{
				levelTimeRemaining = 0;
				
				// Round index 2 is the third round, so it ends in the final screen instead of a
				// round winner.
				if(currentLevelIndex == 2)
				{
					ChangeState(State.FINAL_SCREEN);
				}
				else
				{
					ChangeState(State.SHOWING_WINNER);
				}
			}
			
			timeUntilSwitch -= Time.deltaTime;
			if(timeUntilSwitch <= 0f)
			{
				timeUntilSwitch = Random.Range(MIN_TIME_BETWEEN_SWITCHES, MAX_TIME_BETWEEN_SWITCHES);
			}
			
			UpdateInput();
			
			// Scans the whole scene; a character needing a respawn goes to a random spawn point,
			// possibly one already in use.
			foreach(Character character in GameObject.FindObjectsOfType<Character>())
			{
				if(character.NeedsRespawning())
				{
					character.OnRespawn(spawnPositions[Random.Range(0, spawnPositions.Count)]);
				}
			}
		}
		else if(state == State.SHOWING_WINNER)
		{
			showingWinnerTimeLeft -= Time.deltaTime;
			
			if(showingWinnerTimeLeft < 0f)
			{
				ChangeState(State.COUNTDOWN);
			}
		}
		
		else if(state == State.FINAL_SCREEN)
		{
			showingFinalScreenTimeLeft -= Time.deltaTime;
			
			if(showingFinalScreenTimeLeft < 0f)
			{
				ChangeState(State.COUNTDOWN);
			}
		}
	}
	
	public void OnGUI()
	{
		
		if(state == State.CONFIGURE_INPUT)
		{
		}
		else if(state == State.COUNTDOWN)
		{
			string message = "ROUND " + (currentLevelIndex + 1);
			if(currentLevelIndex == 2)
			{
				message = message + "\n\nFINAL ROUND!";
			}
			ShowMessage(message);
		}
		else if(state == State.GAME)
		{
			DrawPlayerScores();
			DrawCountdown();
		}
		else if(state == State.SHOWING_WINNER)
		{
			
			// Each match overwrites the message, and every ordering of three scores meets exactly
			// one condition: 2, 2, 1 matches only the player 1 and 2 case.
			string message = "Winner unknown (bug)";
			
			if(playerRoundScores[0] > playerRoundScores[1] && playerRoundScores[0] > playerRoundScores[2])
			{
				message = "Player 1 won the round!";
			}
			if(playerRoundScores[1] > playerRoundScores[0] && playerRoundScores[1] > playerRoundScores[2])
			{
				message = "Player 2 won the round!";
			}
			if(playerRoundScores[2] > playerRoundScores[0] && playerRoundScores[2] > playerRoundScores[1])
			{
				message = "Player 3 won the round!";
			}
			
			if(playerRoundScores[0] == playerRoundScores[1] && playerRoundScores[0] > playerRoundScores[2])
			{
				message = "Player 1 and 2 won the round!";
			}
			if(playerRoundScores[1] == playerRoundScores[2] && playerRoundScores[1] > playerRoundScores[0])
			{
				message = "Player 2 and 3 won the round!";
			}
			if(playerRoundScores[0] == playerRoundScores[2] && playerRoundScores[0] > playerRoundScores[1])
			{
				message = "Player 1 and 3 won the round!";
			}
			
			if(playerRoundScores[0] == playerRoundScores[1] && playerRoundScores[1] == playerRoundScores[2])
			{
				message = "Everyone won the round!";
			}
			
			ShowMessage(message);
		}
		else if(state == State.FINAL_SCREEN)
		{
			// Elapsed time over 24 seconds times 5 gives parts of 4.8 seconds: 0 to 4.8 shows the
			// winner text, 4.8 to 9.6 slide1, up to slide4; the clamp keeps the index within 0 to
			// 5.
			int index = Mathf.Clamp((int)((SHOWING_FINAL_SCREEN_TIME - showingFinalScreenTimeLeft) / SHOWING_FINAL_SCREEN_TIME * (FINAL_SCREEN_NUM_SLIDES + 1)), 0, FINAL_SCREEN_NUM_SLIDES + 1);
			
			if(index == 0)
			{
				string message = "Winner unknown (bug)";

				if(playerScores[0] > playerScores[1] && playerScores[0] > playerScores[2])
				{
					message = "Player 1 won the game.\nCongratulations!";
				}
				if(playerScores[1] > playerScores[0] && playerScores[1] > playerScores[2])
				{
					message = "Player 2 won the game.\nCongratulations!";
				}
				if(playerScores[2] > playerScores[0] && playerScores[2] > playerScores[1])
				{
					message = "Player 3 won the game.\nCongratulations!";
				}
				
				if(playerScores[0] == playerScores[1] && playerScores[0] > playerScores[2])
				{
					message = "Player 1 and 2 won the game.\nCongratulations!";
				}
				if(playerScores[1] == playerScores[2] && playerScores[1] > playerScores[0])
				{
					message = "Player 2 and 3 won the game.\nCongratulations!";
				}
				if(playerScores[0] == playerScores[2] && playerScores[0] > playerScores[1])
				{
					message = "Player 1 and 3 win the game.\nCongratulations!";
				}
				
				if(playerScores[0] == playerScores[1] && playerScores[1] == playerScores[2])
				{
					message = "Everyone won the game.\nCongratulations!";
				}
				
				ShowMessage(message);
			}
			else
			{
				GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), Resources.Load("slide"+index) as Texture2D);
			}
		}
	}

	/// <summary>
	/// Draws the text centered on the screen, white shifted one pixel right and down, then black on
	/// top as a shadow. GUI.skin and GUI.color are shared by all OnGUI code, so alignment, font and
	/// color are put back afterward.
	/// </summary>
	private void ShowMessage(string winnerMessage)
	{
		TextAnchor oldAnchor = GUI.skin.label.alignment;
		Font oldFont = GUI.skin.font;
		Color oldColor = GUI.color;
		GUI.skin.label.alignment = TextAnchor.MiddleCenter;
		GUI.skin.font = Resources.Load("Karate") as Font;
		GUI.color = Color.white;
		GUI.Label(new Rect(0 + 1,
				0 + 1,
				Screen.width, 
				Screen.height), winnerMessage);
		GUI.color = Color.black;
		GUI.Label(new Rect(0,
				0,
				Screen.width,
				Screen.height), winnerMessage);
		GUI.color = oldColor;
		GUI.skin.font = oldFont;
		GUI.skin.label.alignment = oldAnchor;
	}
	
	/// <summary>
	/// Credits the first controller bound to a character of this type, so after Switch the point
	/// goes to whoever now steers it. Both totals rise by one; with no match nothing changes. Every
	/// controller needs a bound character, since GetCharacterType reads through it.
	/// </summary>
	public void IncreaseScore(Character character)
	{
		int playerIndex = 0;
		for(bool found = false; !found && playerIndex < inputControllers.Count; playerIndex++)
		{
			if(inputControllers[playerIndex].GetCharacterType() == character.CharacterType)
			{
				playerScores[playerIndex]++;
				playerRoundScores[playerIndex]++;
				found = true;
			}
		}
	}
	
	private void DrawPlayerScores()
	{
		for(int i = 0; i < 3; i++)
		{
			GUI.DrawTexture(new Rect(10, 10 + (i + 1) * 74, 64, 64), Resources.Load("UI/P" + (i+1)) as Texture2D);
			GUI.DrawTexture(new Rect(79, 10 + (i + 1) * 70 + 32, 32, 32), Resources.Load("UI/" + playerScores[i] + "_32") as Texture2D);
		}
	}
	
	private void DrawCountdown()
	{
		// Adding 0.99 before truncating rounds up: 12.3 shows 13, 0.005 shows 0, 50 shows digits 5
		// and 0.
		int timeRemainingInSeconds = (int)(levelTimeRemaining + 0.99f);
		int tensDigit = Mathf.Clamp(timeRemainingInSeconds / 10, 0, 9);
		int onesDigit = Mathf.Clamp(timeRemainingInSeconds - tensDigit * 10, 0, 9);
		
		// The two 64-pixel digits meet at the horizontal center, overlapping by 10 pixels.
		GUI.DrawTexture(new Rect(Screen.width / 2f - 64 + 5, 10, 64, 64), Resources.Load("UI/" + tensDigit + "_64") as Texture2D);
		GUI.DrawTexture(new Rect(Screen.width / 2f - 5, 10, 64, 64), Resources.Load("UI/" + onesDigit + "_64") as Texture2D);
	}
	
	private void UpdateInput()
	{
		foreach(InputController controller in inputControllers)
		{
			controller.Update();
		}
	}
	
	/// <summary>
	/// Reassigns characters so every controller ends up with a type different from its previous
	/// one. characters[i] must have type i, as SpawnCharacters sets, because the recorded type is
	/// compared with i.
	/// </summary>
	public void Switch()
	{
		audio.PlayOneShot(Resources.Load("Sounds/Gong") as AudioClip);
		
		bool[] boundCharacters = new bool[3];
		List<Character.Type> charTypes = new List<Character.Type>();
		for(int i = 0; i < 3; i++)
		{
			boundCharacters[i] = false;
			charTypes.Add(inputControllers[i].GetCharacterType());
			inputControllers[i].BindCharacter(null);
		}
		for(int i = 0; i < 3; i++)
		{
			int randomIndex = Random.Range(0, inputControllers.Count);
			// If only the last controller remains and it previously had character 2, no valid pick
			// exists, so all bindings are cleared and the loop restarts at character 0; previous
			// types 0, 1, 2 with picks 1 then 0 force this.
			while(boundCharacters[randomIndex] || (int)charTypes[randomIndex] == i)
			{
				if(i == 2)
				{
					i = 0;
					for(int j = 0; j < 3; j++)
					{
						boundCharacters[j] = false;
						inputControllers[j].BindCharacter(null);
					}
				}
				randomIndex = Random.Range(0, inputControllers.Count);
			}
			inputControllers[randomIndex].BindCharacter(characters[i]);
			boundCharacters[randomIndex] = true;
			characters[i].ResetStates();
		}
	}
	
	/// <summary>
	/// Runs the current state's exit action, then the new state's entry action, then stores it.
	/// Leaving GAME advances currentLevelIndex first, so after round 0 loads Level1 the index is 1
	/// and Level1(Clone) is found and destroyed.
	/// </summary>
	private void ChangeState(State newState)
	{
		if(state == State.INIT)
		{
		}
		else if(state == State.GAME)
		{
			currentLevelIndex++;
		}
		else if(state == State.SHOWING_WINNER)
		{
			for(int i = 0; i < 3; i++)
			{
				playerRoundScores[i] = 0;
			}
		}
		else if(state == State.FINAL_SCREEN)
		{
			for(int i = 0; i < 3; i++)
			{
				playerScores[i] = 0;
				playerRoundScores[i] = 0;
			}
			currentLevelIndex = 0;
		}
		
		if(newState == State.CONFIGURE_INPUT)
		{
			SetBackgroundColors(Color.white, Color.white, Color.white);
		}
		else if(newState == State.COUNTDOWN)
		{
			countDownTimeLeft = COUNTDOWN_TIME;
		}
		else if(newState == State.GAME)
		{
			// Every Character in the scene is destroyed before the level loads, so each round
			// starts with three fresh ones.
			foreach(Character character in GameObject.FindObjectsOfType<Character>())
			{
				Destroy(character.gameObject);
			}
			
			LoadLevel();
			SpawnCharacters();
			levelTimeRemaining = TIME_PER_LEVEL;
		}
		else if(newState == State.SHOWING_WINNER)
		{
			showingWinnerTimeLeft = SHOWING_WINNER_TIME;
			
			GameObject level = GameObject.Find("Level" + currentLevelIndex + "(Clone)");
			
			Destroy(level);
		}
		else if(newState == State.FINAL_SCREEN)
		{
			showingFinalScreenTimeLeft = SHOWING_FINAL_SCREEN_TIME;
			
			GameObject level = GameObject.Find("Level" + currentLevelIndex + "(Clone)");
			
			Destroy(level);
		}
		
		state = newState;
	}
	
	/// <summary>
	/// Spawn points are gathered as Spawn01, Spawn02 and so on, stopping at the first name
	/// GameObject.Find does not find, so a gap hides all later ones.
	/// </summary>
	private void LoadLevel()
	{
		Instantiate(Resources.Load<GameObject>("Prefabs/Level" + (currentLevelIndex + 1)));
		
		spawnPositions.Clear();
		int index = 0;
		GameObject spawnPoint = GameObject.Find("Spawn0" + (index + 1));
		while(spawnPoint != null)
		{
			spawnPositions.Add(spawnPoint.transform.position);
			index++;
			spawnPoint = GameObject.Find("Spawn0" + (index + 1));
		}
	}
	
	/// <summary>
	/// True when the list is empty or any character differs from the given type; false only when
	/// all share it.
	/// </summary>
	private bool IsValidCharacter(Character.Type type)
	{
		if(characters.Count == 0)
		{
			return true;
		}
		foreach(Character character in characters)
		{
			if(character.CharacterType != type)
			{
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Places three characters at distinct random spawn points, so at least three positions are
	/// needed for the redraw loop to finish. Character i gets prefab and type i and is bound to
	/// controller i, which Switch and IncreaseScore rely on.
	/// </summary>
	private void SpawnCharacters()
	{
		characters.Clear();
		List<int> spawnPositionIndices = new List<int>();
		for(int i = 0; i < 3; i++)
		{
			int randomIndex = Random.Range(0, spawnPositions.Count);

			while(spawnPositionIndices.Contains(randomIndex))
			{
				randomIndex = Random.Range(0, spawnPositions.Count);
			}
			spawnPositionIndices.Add(randomIndex);
			
			Character character;
			if(i == 0) {
				character = ((GameObject)Instantiate(Resources.Load<GameObject>("Prefabs/Characters/BaiFu"), spawnPositions[randomIndex], Quaternion.identity))
					.GetComponent<Character>();
			}
			else if(i == 1) {
				character = ((GameObject)Instantiate(Resources.Load<GameObject>("Prefabs/Characters/Shaolin"), spawnPositions[randomIndex], Quaternion.identity))
					.GetComponent<Character>();
			}
			else {
				character = ((GameObject)Instantiate(Resources.Load<GameObject>("Prefabs/Characters/Taoist"), spawnPositions[randomIndex], Quaternion.identity))
					.GetComponent<Character>();
			}
			
			character.CharacterType = (Character.Type)i;
			inputControllers[i].BindCharacter(character);
			characters.Add(character);
		}
	}

	private void SetBackgroundColors(Color parallaxStaticColor, Color parallaxBackColor, Color parallaxFrontColor)
	{
		GameObject.Find("Parallax-Static").renderer.material.color = parallaxStaticColor;
		GameObject.Find("Parallax-Back").renderer.material.color = parallaxBackColor;
		GameObject.Find("Parallax-Front").renderer.material.color = parallaxFrontColor;
	}
}
