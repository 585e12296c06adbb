/*
 * Schedules destruction of its game object twenty seconds out, renewed every frame.
 */
using UnityEngine;

public class SelfDestruct: MonoBehaviour
{
	
	public SelfDestruct()
	{
	}
	
	void Update ()
	{
		Destroy(gameObject,20.0f);
	}
}
