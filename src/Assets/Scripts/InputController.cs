/*
 * Turns keyboard state into calls on a bound Character for three players with their own keys: A,
 * D, W, E; H, K, U, I; or the arrows and Return. Game creates one controller per player, binds or
 * clears its character, and calls Update each GAME frame.
 */
using UnityEngine;

public abstract class InputController
{
	protected Character character;
	
	protected InputController()
	{
	}
	
	/// <summary>
	/// Reads through the bound character, so one must be bound first.
	/// </summary>
	public Character.Type GetCharacterType()
	{
		return character.CharacterType;
	}
	
	public void BindCharacter(Character charInst)
	{
		character = charInst;
	}
	
	/// <summary>
	/// The base version logs a warning and pauses the editor through Debug.Break; each keyboard
	/// controller overrides it.
	/// </summary>
	public virtual void Update()
	{
		Debug.LogWarning("[InputController] Hit virtual function");
		Debug.Break();
	}
}

public class KeyboardController1 : InputController
{
	public KeyboardController1() : base()
	{
	}
	
	/// <summary>
	/// Move and jump fire every frame their key is held and once on release; attack fires only on
	/// key-down. With no character bound it logs and returns.
	/// </summary>
	public override void Update()
	{
		if(character == null)
		{
			Debug.LogWarning("char is null");
			return;
		}
		if(Input.GetKey(KeyCode.A))
		{
			character.OnLeft();
		}
		if(Input.GetKey(KeyCode.D))
		{
			character.OnRight();
		}
		if(Input.GetKeyUp(KeyCode.A))
		{
			character.OnLeftUp();
		}
		if(Input.GetKeyUp(KeyCode.D))
		{
			character.OnRightUp();
		}
		if(Input.GetKey(KeyCode.W))
		{
			character.OnJump();
		}
		if(Input.GetKeyUp(KeyCode.W))
		{
			character.OnJumpUp();
		}
		if(Input.GetKeyDown(KeyCode.E))
		{
			character.OnAttack();
		}
	}
}

public class KeyboardController2 : InputController
{
	public KeyboardController2() : base()
	{
	}
	
	public override void Update()
	{
		if(character == null)
		{
			Debug.LogWarning("char is null");
			return;
		}
		if(Input.GetKey(KeyCode.H))
		{
			character.OnLeft();
		}
		if(Input.GetKey(KeyCode.K))
		{
			character.OnRight();
		}
		if(Input.GetKeyUp(KeyCode.H))
		{
			character.OnLeftUp();
		}
		if(Input.GetKeyUp(KeyCode.K))
		{
			character.OnRightUp();
		}
		if(Input.GetKey(KeyCode.U))
		{
			character.OnJump();
		}
		if(Input.GetKeyUp(KeyCode.U))
		{
			character.OnJumpUp();
		}
		if(Input.GetKeyDown(KeyCode.I))
		{
			character.OnAttack();
		}
	}
}

public class KeyboardController3 : InputController
{
	public KeyboardController3() : base()
	{
	}
	
	public override void Update()
	{
		if(character == null)
		{
			Debug.LogWarning("char is null");
			return;
		}
		if(Input.GetKey(KeyCode.LeftArrow))
		{
			character.OnLeft();
		}
		if(Input.GetKey(KeyCode.RightArrow))
		{
			character.OnRight();
		}
		if(Input.GetKeyUp(KeyCode.LeftArrow))
		{
			character.OnLeftUp();
		}
		if(Input.GetKeyUp(KeyCode.RightArrow))
		{
			character.OnRightUp();
		}
		if(Input.GetKey(KeyCode.UpArrow))
		{
			character.OnJump();
		}
		if(Input.GetKeyUp(KeyCode.UpArrow))
		{
			character.OnJumpUp();
		}
		if(Input.GetKeyDown(KeyCode.Return))
		{
			character.OnAttack();
		}
	}
}
