/*
 * Steps a character's SpriteRenderer through named sprites over a set duration, once or looping,
 * after Play; Update must be called each frame.
 */
using UnityEngine;

public class SpriteAnimation
{
	private string[] frames;
	private float duration;
	private bool looping;
	
	private float timeRemaining;
	private bool playing;
	
	public SpriteAnimation(string[] frames, float duration, bool looping) 
	{
		this.frames = frames;
		this.duration = duration;
		this.looping = looping;
	}
	
	public void Play()
	{
		this.playing = true;
		this.timeRemaining = duration;
	}
	
	public void Stop()
	{
		this.playing = false;
	}
	
	public void Reset()
	{
		this.playing = false;
		this.timeRemaining = duration;
	}
	
	public void Update(Character character)
	{
		if(playing)
		{
			timeRemaining -= Time.deltaTime;
			if(timeRemaining < 0f)
			{
				if(looping)
				{
					timeRemaining = duration + timeRemaining;
					playing = true;
				}
				else
				{
					playing = false;
					timeRemaining = duration;
				}
			}
			
			// Elapsed fraction times frame count, capped at the last frame: duration 1, four
			// frames, 0.6 seconds elapsed gives index 2.
			int index = Mathf.Min((int)((duration - timeRemaining) / duration * frames.Length), frames.Length - 1);
			
			character.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Characters/" + frames[index]);
		}
	}
}
