/*
 * Loads scene index 1 once the space key is pressed.
 */
using UnityEngine;

public class StartGame: MonoBehaviour
{
	public StartGame(){
	}
	
	void Update ()
	{
		if(Input.GetKeyDown(KeyCode.Space)){
			Application.LoadLevel(1);
		}
	}
}
