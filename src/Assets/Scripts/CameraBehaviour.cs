using UnityEngine;

public class CameraBehaviour : MonoBehaviour
{
	// The lowest the camera will go, to make sure it doesn't go all the way to the bottom.
	private const float LOWEST_FOLLOW_HEIGHT = -10.0f;

	
	/// <summary>
	///  Graphically applies the camera position and zoom based on the characters' position.
	/// </summary>
	public void Update ()
	{
		Vector3[] characterPositions = GetCharacterPositions();
		// With fewer than three Character objects the position array is empty, so the camera keeps
		// its last position and size.
		if(characterPositions.Length >= 3)
		{
			for(var i = 0; i < 3; ++i)
			{
				characterPositions[i].y = Mathf.Max(LOWEST_FOLLOW_HEIGHT, characterPositions[i].y);
			}
			
			float minX = 0.0f;
			float maxX = 0.0f;
			float minY = 0.0f;
			float maxY = 0.0f;
			// Only living characters count. If all are dead, the bounds stay at the zeros passed
			// in.
			DetermineCharacterBounds(ref minX, ref maxX, ref minY, ref maxY);
			
			// Shift the camera backwards by a little, to leave room for the left most character to move around.
			minX -= 5.0f;
			maxX += 2.0f;
			minY -= 2.0f;
			maxY += 4.0f;
			
			// Calculate the rectangle that the camera will view.
			Rect cameraRect = new Rect(minX, minY, maxX - minX, maxY - minY);
			float cameraAspectRatio = (maxX - minX) / (maxY - minY);
			
			// This widens or heightens the rect to 4:3 around its centre. For example, 12 wide and
			// 6 high gives a ratio of 2, so the height becomes 9 and y moves down by 1.5.
			if(cameraAspectRatio < 4.0f/3.0f)
			{
				float newWidth = cameraRect.height/3.0f*4.0f;
				cameraRect.x -= (newWidth - cameraRect.width)/2.0f;
				cameraRect.width = newWidth;
			}
			else
			{
				float newHeight = cameraRect.width/4.0f*3.0f;
				cameraRect.y -= (newHeight - cameraRect.height)/2.0f;
				cameraRect.height = newHeight;
			}
			
			// Do the actual camera viewport setting.
			Camera foregroundCamera = GameObject.Find("Foreground Camera").GetComponent<Camera>();
			foregroundCamera.transform.position = new Vector3(
				cameraRect.x + cameraRect.width/2.0f,
				cameraRect.y + cameraRect.height/2.0f,
				foregroundCamera.transform.position.z);
			// Orthographic size is half the visible height.
			foregroundCamera.orthographicSize = cameraRect.height/2.0f;
		}
	}
	
	/// <summary>
	/// Expects at least three Character objects; only the first three found are compared.
	/// </summary>
	public static Character GetLeftmostCharacter()
	{
		Character[] characters = (Character[])GameObject.FindObjectsOfType( typeof(Character) );
		Character leftmostCharacter = characters[0];
		
		for(int i=1; i<3; i++)
		{
			if(characters[i].transform.position.x < leftmostCharacter.transform.position.x)
			{
				leftmostCharacter = characters[i];
			}
		}
		
		return leftmostCharacter;
	}
	
	public static Character GetRightmostCharacter()
	{
		Character[] characters = (Character[])GameObject.FindObjectsOfType( typeof(Character) );
		Character rightmostCharacter = characters[0];
		
		for(int i=1; i<3; i++)
		{
			if(characters[i].transform.position.x > rightmostCharacter.transform.position.x)
			{
				rightmostCharacter = characters[i];
			}
		}
		
		return rightmostCharacter;
	}
	
	/// <summary>
	/// Determines the character bounds. Pass in floats which then the function
	/// may change. The bounds are determined by the character positions, not extent.
	/// </summary>
	/// <param name="minX">Minimum X</param>
	/// <param name="maxX">Max X</param>
	/// <param name="minY">Minimum Y</param>
	/// <param name="maxY">Max Y</param>
	public static void DetermineCharacterBounds(ref float minX, ref float maxX, ref float minY, ref float maxY)
	{
		Character[] characters = (Character[])GameObject.FindObjectsOfType( typeof(Character) );
		Vector3[] characterPositions = GetCharacterPositions();
		for(var i = 0; i < 3; ++i)
		{
			// Positions below LOWEST_FOLLOW_HEIGHT count as that height, so a falling character
			// does not drag the bounds down.
			characterPositions[i].y = Mathf.Max(LOWEST_FOLLOW_HEIGHT, characterPositions[i].y);
		}
		
		// Initialize to an alive character position.
		for(int j=0; j<3; j++)
		{
			if(!characters[j].IsDead())
			{
				minX = characterPositions[j].x;
				maxX = characterPositions[j].x;
				minY = characterPositions[j].y;
				maxY = characterPositions[j].y;
			}
		}
		
		for(int j=0; j<3; j++)
		{
			if(!characters[j].IsDead())
			{
				// minX never exceeds maxX, so no value is both below and above, and else-if misses
				// nothing.
				if(characterPositions[j].x < minX)
					minX = characterPositions[j].x;
				else if(characterPositions[j].x > maxX)
					maxX = characterPositions[j].x;

				if(characterPositions[j].y < minY)
					minY = characterPositions[j].y;
				else if(characterPositions[j].y > maxY)
					maxY = characterPositions[j].y;
			}
		}
	}
	
	
	/// <summary>
	///  Gets the characters' positions.
	/// </summary>
	/// <returns>The character positions.</returns>
	private static Vector3[] GetCharacterPositions()
	{
		Character[] characters = (Character[])GameObject.FindObjectsOfType( typeof(Character) );
		
		if(characters.Length >= 3)
			return new Vector3[]{
				characters[0].transform.position,
				characters[1].transform.position,
				characters[2].transform.position,
			};
		return new Vector3[0];
	}
}
