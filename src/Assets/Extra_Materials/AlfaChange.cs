/*
 * Pulses the white text of a TextMesh by moving its alpha between zero and Max at Speed per
 * second, reversing direction at each end.
 */
using UnityEngine;

public class AlfaChange : MonoBehaviour {
	
	public float Speed;
	public float Max;
	
	float Alfa;
	bool up;
	
	void Start () {
	 
		Alfa = 0;
		up = false;
	}
	
	void Update()
	{
		GetComponent<TextMesh>().color = new Color(1, 1, 1, pulse(Max));
	}
	
	float pulse(float max)
	{		
		if(up)
		{
			Alfa += Time.deltaTime * Speed;
		}
		else
		{
			Alfa -= Time.deltaTime * Speed;
		}
		
		if(Alfa>=max)
		{
			up=false;
		}
		if(Alfa<=0)
		{
			up=true;
		}
		
		return Alfa;
	}
}
