/*
 * In LateUpdate the two parallax cameras follow the foreground camera at fractions of its
 * position, keeping their own depth: back at 3/8 x and half y, front at 6/8 x and 2/3 y, so main x
 * 16 gives 6 and 12.
 */
using UnityEngine;

public class Parallax: MonoBehaviour
{
	public GameObject Background;
	public GameObject ParallaxBack;
	public GameObject ParallaxFront;
	
	public void LateUpdate()
	{
		Camera backCamera = GameObject.Find("Parallax-Back Camera").GetComponent<Camera>();
		Camera frontCamera = GameObject.Find("Parallax-Front Camera").GetComponent<Camera>();
		Camera mainCamera = GameObject.Find("Foreground Camera").GetComponent<Camera>();
		
		backCamera.transform.position = new Vector3((mainCamera.transform.position.x / 8) * 3,
			mainCamera.transform.position.y / 3 * 1.5f,
		                                            backCamera.transform.position.z);
		frontCamera.transform.position = new Vector3((mainCamera.transform.position.x / 8) * 6,
			mainCamera.transform.position.y / 3 * 2,
		                                             frontCamera.transform.position.z);
	}
}
