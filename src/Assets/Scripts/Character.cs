/*
 * Runs one fighter as a state machine. Input handlers and timers call ChangeState, which runs the
 * old state's exit actions and then the new state's entry actions (timers, sounds, collider
 * shrink), and switches to the sprite animation indexed by the new state. Update advances the
 * animation and the timed transitions (jump hold, punch, hit stun, death blink). FixedUpdate
 * applies gravity by hand, horizontal walking and the jump speed, and detects falling and landing.
 * Walking and punching use raycasts sized from the polygon collider, and walking checks
 * CameraBehaviour's bounds of the living characters so their spread stays under a limit. The
 * CharacterType setter must run before Start, since Start's first ChangeState already uses the
 * animation table it builds.
 */
using UnityEngine;

public class Character : MonoBehaviour
{
	/// <summary>
	/// Values double as indexes into the per-type tuning arrays below: BAI_FU 0, SHAOLIN 1, TAOIST
	/// 2. COUNT matches none of the setter's branches.
	/// </summary>
	public enum Type
	{
		BAI_FU = 0,
		SHAOLIN,
		TAOIST,
		COUNT
	}
	
	protected enum Facing
	{
		LEFT = 0,
		RIGHT,
	}
	
	/// <summary>
	/// IDLE through PUNCHING (0 to 6) index spriteAnimations, which has COUNT (7) entries; INIT
	/// lies past COUNT, so SetCharacterAnimation maps it onto the idle animation at index 0.
	/// </summary>
	private enum State
	{
		IDLE = 0,
		JUMPING,
		FALLING,
		WALKING,
		HIT,
		DEAD,
		PUNCHING,
		COUNT,
		INIT,
	}
	
	
	/// <summary>
	/// Seconds the upward jump speed is held: Update counts jumpTimeLeft down from this, and
	/// FixedUpdate keeps forcing the jump speed while it is above zero.
	/// </summary>
	private const float JUMP_DURATION = 0.25f;
	private const float PUNCH_DURATION = 0.375f;
	private const float GRAVITY_MULTIPLIER = 2.0f;
	private const float HIT_DURATION = 0.2f;
	
	/// <summary>
	/// Death lasts 4 seconds before NeedsRespawning turns true; in the last 2 the sprite blinks,
	/// toggling every 2/(8*2) = 0.125 s.
	/// </summary>
	private const float RESPAWN_DURATION = 4.0f;
	private const float RESPAWN_BLINK_DURATION = 2.0f;
	private const float RESPAWN_BLINK_TIMES = 8.0f;
	
	// How far can the characters go away from each other?
	private const float MAX_X_DISTANCE_BETWEEN_CHARACTERS = 13.5f;
	
	/// <summary>
	/// A falling character whose y drops below this is switched to DEAD in Update.
	/// </summary>
	private const float DEAD_Y = -20.0f;
	
	/// <summary>
	/// Gap kept between the side raycasts and the collider's edge, top and feet.
	/// </summary>
	private const float EPSILON = 0.1f;
	
	/// <summary>
	/// Per-type tuning, indexed by (int)type; for example a Taoist walks at 6.5625 and a Shaolin
	/// jumps at 15. DEFENSE_FACTOR is the share of damage absorbed.
	/// </summary>
	private float[] WALK_SPEED = new float[]{2.5f, 3.75f, 6.5625f};
	private float[] JUMP_SPEED = new float[]{9.375f, 15.0f, 9.375f};
	private float[] DEFENSE_FACTOR = new float[]{0.5f, 0.25f, 0.0f};
	private float[] PUNCH_ATTACK = new float[]{0.3f, 0.1f, 0.1f};
	private float[] DISTANCE_BETWEEN_HEALTH_BAR_AND_HEAD = new float[]{1.4f, 0.7f, 0.8f}; // Y
	
	protected Character.Facing facing = Character.Facing.RIGHT;
	
	/// <summary>
	/// Starts as INIT, which has no exit action in ChangeState; Start moves it to IDLE.
	/// </summary>
	private Character.State state = Character.State.INIT;
	
	private float jumpTimeLeft = 0.0f;
	private float punchTimeLeft = PUNCH_DURATION;
	
	private Character.Type type;
	
	private bool moving = false;
	private bool hasPunched = false;
	/// <summary>
	/// Starting health; leaving DEAD resets it to 1.0, and OnHit keeps it within 0 to 1.
	/// </summary>
	private float health = 0.75f;
	private float hitTimeLeft = 0.0f;
	
	/// <summary>
	/// Collider shape captured in Start and put back when leaving DEAD, after DEAD's entry shrank
	/// the collider.
	/// </summary>
	private Vector2[] aliveColliderPoints;
	
	private float timeUntilRespawn;
	
	// Art
	private SpriteAnimation[] spriteAnimations;
	
	// Sound
	private AudioClip walkSound;
	
	public Character.Type CharacterType
	{
		get
		{
			return type;
		}
		
		// Builds one animation per state in enum order (idle, jump, fall, walk, hit, death,
		// punch). Start's ChangeState already plays from this table, so the type has to be set
		// before Start runs; a value outside the three types leaves the table unchanged.
		set
		{
			type = value;
			if(type == Character.Type.BAI_FU)
			{
				spriteAnimations = new SpriteAnimation[(int)Character.State.COUNT]{
					// Idle state.
					new SpriteAnimation(
						new string[] {
							"BaiFu/BaiFu_Idle01",
							"BaiFu/BaiFu_Idle02",
						},
						1.5f/*seconds*/,
						true/*loop*/),
					
					// Jump state.
					new SpriteAnimation(
						new string[] {
							"BaiFu/BaiFu_Jump01",
						},
						1f/*seconds*/,
						false/*loop*/),
					
					// Fall state
					new SpriteAnimation(
						new string[] {
							"BaiFu/BaiFu_Fall01",
						},
						1f/*seconds*/,
						true/*loop*/),
					
					// Walk state
					new SpriteAnimation(
						new string[] {
							"BaiFu/BaiFu_Walk01",
							"BaiFu/BaiFu_Walk02",
							"BaiFu/BaiFu_Walk03",
							"BaiFu/BaiFu_Walk04",
						},
						0.75f/*seconds*/,
						true/*loop*/),
					
					// Hit state
					new SpriteAnimation(
						new string[] {
							"BaiFu/BaiFu_Hit",
						},
						1f/*seconds*/,
						false/*loop*/),
					
					// Death state
					new SpriteAnimation(
						new string[] {
							"BaiFu/BaiFu_Death01"
						},
						1f/*seconds*/,
						false/*loop*/),
					
					// Punching state
					new SpriteAnimation(
						new string[] {
							"BaiFu/BaiFu_NormalAttack01",
							"BaiFu/BaiFu_NormalAttack02",
							"BaiFu/BaiFu_NormalAttack03",
							"BaiFu/BaiFu_NormalAttack02",
							"BaiFu/BaiFu_NormalAttack01",
						},
						PUNCH_DURATION,
						false/*loop*/),
				};
			}
			else if (type == Character.Type.SHAOLIN)
			{
				spriteAnimations = new SpriteAnimation[(int)Character.State.COUNT]{
					// Idle state.
					new SpriteAnimation(
						new string[] {
							"Shaolin/Shaolin_Idle01",
							"Shaolin/Shaolin_Idle02",
						},
						1.5f/*seconds*/,
						true/*loop*/),
					
					// Jump state.
					new SpriteAnimation(
						new string[] {
							"Shaolin/Shaolin_Jump",
						},
						1f/*seconds*/,
						false/*loop*/),
					
					// Fall state
					new SpriteAnimation(
						new string[] {
							"Shaolin/Shaolin_Fall",
						},
						1f/*seconds*/,
						true/*loop*/),
					
					// Walk state
					new SpriteAnimation(
						new string[] {
							"Shaolin/Shaolin_Walk01",
							"Shaolin/Shaolin_Walk02",
							"Shaolin/Shaolin_Walk03",
							"Shaolin/Shaolin_Walk04",
						},
						0.5f/*seconds*/,
						true/*loop*/),
					
					// Hit state
					new SpriteAnimation(
						new string[] {
							"Shaolin/Shaolin_Hit01",
						},
						1f/*seconds*/,
						false/*loop*/),
					
					// Death state
					new SpriteAnimation(
						new string[] {
							"Shaolin/Shaolin_Dead"
						},
						1f/*seconds*/,
						false/*loop*/),
					
					// Punching state
					new SpriteAnimation(
						new string[] {
							"Shaolin/Shaolin_Attack01",
							"Shaolin/Shaolin_Attack02",
							"Shaolin/Shaolin_Attack01",
						},
						PUNCH_DURATION,
						false/*loop*/),
				};
			}
			else if (type == Character.Type.TAOIST)
			{
				spriteAnimations = new SpriteAnimation[(int)Character.State.COUNT]{
					// Idle state.
					new SpriteAnimation(
						new string[] {
							"Taoist/Taoist-Idle",
							"Taoist/Taoist-Idle2",
						},
						1.5f/*seconds*/,
						true/*loop*/),
					
					// Jump state.
					new SpriteAnimation(
						new string[] {
							"Taoist/Taoist-Jump",
						},
						1f/*seconds*/,
						false/*loop*/),
					
					// Fall state
					new SpriteAnimation(
						new string[] {
							"Taoist/Taoist-Jump",
						},
						1f/*seconds*/,
						true/*loop*/),
					
					// Walk state
					new SpriteAnimation(
						new string[] {
							"Taoist/Taoist-Run-1",
							"Taoist/Taoist-Run-2",
						},
						0.25f/*seconds*/,
						true/*loop*/),
					
					// Hit state
					new SpriteAnimation(
						new string[] {
							"Taoist/Taoist-Attack",
						},
						1f/*seconds*/,
						false/*loop*/),
					
					// Death state
					new SpriteAnimation(
						new string[] {
							"Taoist/Taoist-Death"
						},
						1f/*seconds*/,
						false/*loop*/),
					
					// Punching state
					new SpriteAnimation(
						new string[] {
							"Taoist/Taoist-Attack",
						},
						PUNCH_DURATION,
						false/*loop*/),
				};
			}
			// Passing INIT resets the idle animation at index 0, then plays the current state's
			// animation, which is idle too while state is still INIT.
			SetCharacterAnimation(State.INIT);
		}
	}
	
	/// <summary>
	/// IDLE's entry action only stops movement, so the collider points read next still have their
	/// unmodified shape.
	/// </summary>
	public void Start ()
	{
		ChangeState(Character.State.IDLE);
		aliveColliderPoints = GetComponent<PolygonCollider2D>().points;
	}
	
	public void Update ()
	{
		// Update current animation.
		spriteAnimations[(int)state].Update(this);
		
		// JUMPING
		if(state == Character.State.JUMPING)
		{
			// Counts the jump hold down; FixedUpdate reads it, and OnJumpUp can cut it to zero
			// early.
			jumpTimeLeft -= Time.deltaTime;
		}
		// FALLING
		else if(state == Character.State.FALLING)
		{
			if(transform.position.y < DEAD_Y)
			{
				ChangeState(Character.State.DEAD);
			}
		}
		// PUNCHING
		else if(state == Character.State.PUNCHING)
		{
			// hasPunched limits each punch to one hit; the ray runs along the front edge, and the
			// RaycastHit2D converts to true when it hit a collider.
			if(!hasPunched && GetFacingDirectionCollision())
			{
				var hitResult = GetFacingDirectionCollision();
				if(hitResult.transform.GetComponent<Character>())
				{
					// The victim is turned opposite to the attacker's facing, so toward it, and
					// takes this type's punch strength, reduced by its own defense in OnHit.
					hitResult.transform.GetComponent<Character>().OnHit(PUNCH_ATTACK[(int)type], GetOtherFacing(facing), this);
					hasPunched = true;
				}
			}
			
			// After 0.375 s the punch ends in IDLE, whether or not anything was hit.
			punchTimeLeft -= Time.deltaTime;
			if(punchTimeLeft < 0.0f)
			{
				ChangeState(Character.State.IDLE);
			}
		}
		// HIT
		else if(state == Character.State.HIT)
		{
			hitTimeLeft -= Time.deltaTime;
			// OnHit clamps health, so a lethal hit leaves exactly 0 and the stun ends in DEAD
			// instead of IDLE after HIT_DURATION.
			if(health <= 0.0f)
			{
				ChangeState(Character.State.DEAD);
			}
			else if(hitTimeLeft < 0.0f)
			{
				ChangeState(Character.State.IDLE);
			}
		}
		// DEAD
		else if(state == Character.State.DEAD)
		{
			timeUntilRespawn -= Time.deltaTime;
			
			// Make it "blink" until it respawns.
			if(timeUntilRespawn < RESPAWN_BLINK_DURATION)
			{
				// timeUntilRespawn/2*8*2 equals timeUntilRespawn*8, truncated: at 1.9 s it is 15
				// (odd, shown) and at 1.8 s it is 14 (even, hidden). ChangeState turns the
				// renderer back on when leaving DEAD.
				if((int)(timeUntilRespawn/RESPAWN_BLINK_DURATION*RESPAWN_BLINK_TIMES*2.0f) % 2 == 0)
				{
					GetComponent<SpriteRenderer>().enabled = false;
				}
				else
				{
					GetComponent<SpriteRenderer>().enabled = true;
				}
			}
		}
	}
	
	/// <summary>
	/// The bar is drawn in every state except DEAD and INIT, so it disappears while dead.
	/// </summary>
	public void OnGUI ()
	{
		if(state == Character.State.IDLE)
		{
			DrawHealthBar();
		}
		else if(state == Character.State.JUMPING)
		{
			DrawHealthBar();
		}
		else if(state == Character.State.FALLING)
		{
			DrawHealthBar();
		}
		else if(state == Character.State.WALKING)
		{
			DrawHealthBar();
		}
		else if(state == Character.State.HIT)
		{
			DrawHealthBar();
		}
		else if(state == Character.State.PUNCHING)
		{
			DrawHealthBar();
		}
	}
	
	/// <summary>
	/// Gravity is applied by hand in each state from IDLE to PUNCHING, while horizontal movement is
	/// skipped in HIT and DEAD, whose entry already zeroed the x velocity.
	/// </summary>
	public void FixedUpdate()
	{
		// Apply gravity.
		if(state == Character.State.IDLE)
		{
			ApplyGravity();
			ApplyMovement();
			StartFallingIfNeeded();
		}
		else if(state == Character.State.JUMPING)
		{
			ApplyGravity();
			ApplyMovement();
			// Holds the upward speed while the hold time lasts, overriding the gravity just
			// applied; afterwards gravity slows the rise.
			if(jumpTimeLeft > 0.0f)
			{
				GetComponent<Rigidbody2D>().velocity = new Vector2(
					GetComponent<Rigidbody2D>().velocity.x, JUMP_SPEED[(int)type]);
			}
			// Once vertical velocity goes below -1 the jump becomes FALLING, and FALLING returns
			// to IDLE when grounded.
			StartFallingIfNeeded();
		}
		else if(state == Character.State.FALLING)
		{
			ApplyGravity();
			ApplyMovement();
			if(IsGrounded())
			{
				ChangeState(Character.State.IDLE);
			}
		}
		else if(state == Character.State.WALKING)
		{
			ApplyGravity();
			ApplyMovement();
			StartFallingIfNeeded();
		}
		else if(state == Character.State.HIT)
		{
			ApplyGravity();
		}
		else if(state == Character.State.DEAD)
		{
			ApplyGravity();
		}
		else if(state == Character.State.PUNCHING)
		{
			ApplyGravity();
			ApplyMovement();
		}
	}
	
	/// <summary>
	/// Starts walking only from a grounded IDLE, but the unconditional block below still sets
	/// moving and facing in any live state, so a character can steer in the air or turn while
	/// punching.
	/// </summary>
	public void OnLeft()
	{
		if(IsGrounded() &&
		   state == Character.State.IDLE)
		{
			ChangeState(Character.State.WALKING);
		}
		{
			if(state != Character.State.DEAD)
			{
				SetMoving(true);
				SetFacing(Character.Facing.LEFT);
			}
		}
	}
	
	/// <summary>
	/// Returns to IDLE only from a grounded JUMPING, FALLING, WALKING or INIT state; movement is
	/// cleared and the x velocity zeroed in every case, dead or not.
	/// </summary>
	public void OnLeftUp()
	{
		if(IsGrounded() &&
		   state != Character.State.IDLE &&
		   state != Character.State.HIT &&
		   state != Character.State.PUNCHING &&
		   state != Character.State.DEAD)
		{
			ChangeState(Character.State.IDLE);
		}
		SetMoving(false);
		StopMovement();
	}
	
	public void OnRight()
	{
		if(IsGrounded() &&
		   state == Character.State.IDLE)
		{
			ChangeState(Character.State.WALKING);
		}
		{
			if(state != Character.State.DEAD)
			{
				SetMoving(true);
				SetFacing(Character.Facing.RIGHT);
			}
		}
	}

	public void OnRightUp()
	{
		if(IsGrounded() &&
		   state != Character.State.IDLE &&
		   state != Character.State.HIT &&
		   state != Character.State.PUNCHING &&
		   state != Character.State.DEAD)
		{
			ChangeState(Character.State.IDLE);
		}
		SetMoving(false);
		StopMovement();
	}
	
	/// <summary>
	/// jumpTimeLeft &lt;= 0 blocks a new jump while a held jump is still running.
	/// </summary>
	public void OnJump()
	{
		if(jumpTimeLeft <= 0.0f &&
		   state != Character.State.JUMPING &&
		   IsGrounded() &&
		   state != Character.State.DEAD)
		{
			ChangeState(Character.State.JUMPING);
		}
	}
	
	public void OnJumpUp()
	{
		// Ending the hold makes FixedUpdate stop forcing the jump speed, so a short press gives a
		// lower jump.
		jumpTimeLeft = 0.0f;
	}
	
	public void OnAttack()
	{
		// Any live state can punch, including mid-punch, where re-entering PUNCHING restarts the
		// timer and allows another hit.
		if(state != Character.State.DEAD)
		{
			ChangeState(Character.State.PUNCHING);
		}
	}
	
	/// <summary>
	/// Puts a live character back in IDLE and releases every input, leaving it still with no jump
	/// hold pending.
	/// </summary>
	public void ResetStates()
	{
		if(state != Character.State.DEAD)
		{
			ChangeState(Character.State.IDLE);
		}
		OnJumpUp();
		OnRightUp();
		OnLeftUp();
	}
	
	public void OnSpecialAttack()
	{
		
	}
	
	/// <summary>
	/// Damage is attack times (1 - defense): a Shaolin punch of 0.1 on Bai Fu (defense 0.5) removes
	/// 0.05, on a Taoist 0.1. Facing changes even when dead. The attacker is credited before
	/// clamping, when this hit takes health to zero or below.
	/// </summary>
	protected void OnHit(float attack, Character.Facing newFacing, Character attacker)
	{
		SetFacing(newFacing);
		if (state != Character.State.DEAD)
		{
			health -= attack * (1.0f - DEFENSE_FACTOR[(int)type]);
			if (health <= 0.0f)
			{
				GameObject.FindObjectOfType<Game> ().IncreaseScore (attacker);
			}
			health = Mathf.Clamp01 (health);
			ChangeState (Character.State.HIT);
		}
	}
	
	/// <summary>
	/// Does nothing unless dead; leaving DEAD through ChangeState restores the collider, full
	/// health and visibility before the spawn sound plays.
	/// </summary>
	public void OnRespawn(Vector3 newPosition)
	{
		if(state == Character.State.DEAD)
		{
			transform.position = newPosition;
			ChangeState(Character.State.IDLE);
			
			// Play character spawn sound.
			if(type == Character.Type.SHAOLIN)
			{
				audio.PlayOneShot((AudioClip)Resources.Load("Sounds/Shaolin/Spawn"));
			}
			else if (type == Character.Type.TAOIST)
			{
				audio.PlayOneShot((AudioClip)Resources.Load("Sounds/Taoist/Spawn"));
			}
			else if(type == Character.Type.BAI_FU)
			{
				audio.PlayOneShot((AudioClip)Resources.Load("Sounds/BaiFu/Spawn"));
			}
		}
	}
	
	
	/// <summary>
	/// True once the 4-second death timer has run out; blinking goes on until OnRespawn is called.
	/// </summary>
	public bool NeedsRespawning()
	{
		return (state == Character.State.DEAD && timeUntilRespawn < 0.0f);
	}
	
	
	public bool IsDead()
	{
		return state == Character.State.DEAD;
	}
	
	
	
	
	private Character.Facing GetOtherFacing(Character.Facing facing)
	{
		if(facing == Character.Facing.LEFT)
		{
			return Character.Facing.RIGHT;
		}
		else
		{
			return Character.Facing.LEFT;
		}
	}
	
	/// <summary>
	/// Places the bar above the collider's highest point plus a per-type gap, spanning the
	/// collider's width, projected through the Foreground Camera into screen pixels.
	/// </summary>
	private void DrawHealthBar()
	{
		Camera foregroundCamera = GameObject.Find("Foreground Camera").GetComponent<Camera>();
		var healthBarFull = (Texture)Resources.Load("UI/healthBar_full");
		var healthBarEmpty = (Texture)Resources.Load("UI/healthBar_empty");
		Vector3 leftPosition = transform.position;
		leftPosition.y += GetExtents().y*2.0f + DISTANCE_BETWEEN_HEALTH_BAR_AND_HEAD[(int)type];
		leftPosition.x -= GetExtents().x;
		leftPosition = foregroundCamera.WorldToScreenPoint(leftPosition);
		Vector3 rightPosition = transform.position;
		rightPosition.y += GetExtents().y*2.0f + DISTANCE_BETWEEN_HEALTH_BAR_AND_HEAD[(int)type];
		rightPosition.x += GetExtents().x;
		rightPosition = foregroundCamera.WorldToScreenPoint(rightPosition);
		var width = rightPosition.x - leftPosition.x;
		// Height keeps the texture's aspect ratio at the projected width.
		var height = width / healthBarFull.width * healthBarFull.height;
		// GUI coordinates grow downward, so the projected y is flipped with Screen.height.
		Rect healthBarRect = new Rect(leftPosition.x, Screen.height - (leftPosition.y - height/2.0f), width, height);
		GUI.DrawTexture(healthBarRect, healthBarEmpty, ScaleMode.ScaleAndCrop);
		Color prevColor = GUI.color;
		// Health scales the fill's width and texture coordinates and tints it from black to red;
		// at 0.5, half the bar and half the texture are drawn, half-way in colour. The previous
		// GUI colour is restored afterward.
		GUI.color = Color.Lerp(Color.black, Color.red, health);
		GUI.DrawTextureWithTexCoords(new Rect(
			healthBarRect.x, healthBarRect.y, healthBarRect.width*health, healthBarRect.height),
			healthBarFull,
			new Rect(0, 0, health, 1));
		GUI.color = prevColor;
	}
	
	private void SetMoving(bool newMoving)
	{
		moving = newMoving;
	}
	
	/// <summary>
	/// Adds 9.81 * 2 = 19.62 units per second downward; inside FixedUpdate, Time.deltaTime is the
	/// fixed step.
	/// </summary>
	private void ApplyGravity()
	{
		GetComponent<Rigidbody2D>().velocity = new Vector2(
			GetComponent<Rigidbody2D>().velocity.x, GetComponent<Rigidbody2D>().velocity.y - 9.81f*GRAVITY_MULTIPLIER*Time.deltaTime);
	}
	
	private void StartFallingIfNeeded()
	{
		if( GetComponent<Rigidbody2D>().velocity.y < -1.0f )
		{
			ChangeState(Character.State.FALLING);
		}
	}
	
	/// <summary>
	/// Sets x velocity only while moving and only when the side ahead is clear of colliders.
	/// </summary>
	private void ApplyMovement()
	{
		if(moving)
		{
			float minX = 0.0f;
			float maxX = 0.0f;
			float minY = 0.0f;
			float maxY = 0.0f;
			CameraBehaviour.DetermineCharacterBounds(ref minX, ref maxX, ref minY, ref maxY);
			
			Character leftmostCharacter = CameraBehaviour.GetLeftmostCharacter();
			Character rightmostCharacter = CameraBehaviour.GetRightmostCharacter();
			
			// Limits the spread of living characters: with them at x 0, 5 and 14 the spread 14 is
			// not below 13.5, so the one at 14 may not walk right, but the others still may. Dead
			// characters are left out of the bounds, while the leftmost and rightmost lookups take
			// the first three characters regardless.
			if(!HasRightCollision() && facing == Character.Facing.RIGHT)
			{
				// Check if character is too far away from the other.
				if((maxX-minX < MAX_X_DISTANCE_BETWEEN_CHARACTERS) ||
					this != CameraBehaviour.GetRightmostCharacter())
				{
					GetComponent<Rigidbody2D>().velocity = new Vector2(
						WALK_SPEED[(int)type], GetComponent<Rigidbody2D>().velocity.y);
				}
			}
			else if(!HasLeftCollision() && facing == Character.Facing.LEFT)
			{
				// Check if character is too far away from the other.
				if((maxX-minX < MAX_X_DISTANCE_BETWEEN_CHARACTERS) ||
					this != CameraBehaviour.GetLeftmostCharacter())
				{
					GetComponent<Rigidbody2D>().velocity = new Vector2(
						-WALK_SPEED[(int)type], GetComponent<Rigidbody2D>().velocity.y);
				}
			}
		}
	}
	
	private void StopMovement()
	{
		GetComponent<Rigidbody2D>().velocity = new Vector2(0.0f, GetComponent<Rigidbody2D>().velocity.y);
	}
	
	/// <summary>
	/// Casts three 0.1-unit rays down from the left edge, centre and right edge of the feet; a hit
	/// from any one counts as grounded.
	/// </summary>
	public bool IsGrounded()
	{
		bool leftGrounded;
		bool middleGrounded;
		bool rightGrounded;
		
		var rayCastStartPosition = transform.position;
		rayCastStartPosition.x = transform.position.x - GetExtents().x;
		
		{
			RaycastHit2D hitInfo = Physics2D.Raycast(rayCastStartPosition, -Vector2.up, 0.1f);
			leftGrounded = (hitInfo.collider != null);
		}
		
		{
			RaycastHit2D hitInfo = Physics2D.Raycast(transform.position, Vector3.down, 0.1f);
			middleGrounded = (hitInfo.collider != null);
		}
		
		{
			var rightRayCastPosition = transform.position;
			rightRayCastPosition.x = transform.position.x + GetExtents().x;
			RaycastHit2D hitInfo = Physics2D.Raycast(rightRayCastPosition, -Vector2.up, 0.1f);
			rightGrounded = (hitInfo.collider != null);
		}
		
		return leftGrounded || middleGrounded || rightGrounded;
	}
	
	
	private bool HasLeftCollision()
	{
		var hitResult = GetLeftCollision();
		return hitResult.collider != null;
	}
	
	
	private bool HasRightCollision()
	{
		var hitResult = GetRightCollision();
		return hitResult.collider != null;
	}
	
	
	/// <summary>
	/// Vertical ray 0.1 outside the left edge, from 0.1 below the top down to 0.1 above the feet:
	/// with a collider top at 2 it starts at y+1.9 and runs 1.8 units.
	/// </summary>
	private RaycastHit2D GetLeftCollision()
	{
		var extents = GetExtents();
		return Physics2D.Raycast(new Vector2(transform.position.x-extents.x-EPSILON,
			transform.position.y + extents.y*2.0f - EPSILON),
			-Vector2.up,
			extents.y*2.0f - 2.0f*EPSILON);
	}
	
	
	/// <summary>
	/// Mirror of GetLeftCollision on the right edge.
	/// </summary>
	private RaycastHit2D GetRightCollision()
	{
		var extents = GetExtents();
		return Physics2D.Raycast(new Vector2(transform.position.x+extents.x+EPSILON,
			transform.position.y + extents.y*2.0f - EPSILON),
			-Vector2.up,
			extents.y*2.0f - 2.0f*EPSILON);
	}
	
	
	private RaycastHit2D GetFacingDirectionCollision()
	{
		if(facing == Character.Facing.LEFT)
		{
			return GetLeftCollision();
		}
		else
		{
			return GetRightCollision();
		}
	}
	
	/// <summary>
	/// Reads the collider's local points: x is the largest x, used as the half-width on both sides,
	/// and y is half the highest y, so callers' extents.y*2 is the top. Both start at zero, so
	/// negative coordinates never lower them.
	/// </summary>
	private Vector2 GetExtents()
	{
		Vector2 extents = Vector2.zero;
		
		Vector2[] points = GetComponent<PolygonCollider2D>().points;
		for(var i = 0; i < points.Length; ++i)
		{
			if(points[i].x > extents.x)
			{
				extents.x = points[i].x;
			}
			
			if(points[i].y/2.0f > extents.y)
			{
				extents.y = points[i].y/2.0f;
			}
		}
		
		return extents;
	}
	
	/// <summary>
	/// Runs the old state's exit actions, then the new state's entry actions, then stores the new
	/// state before swapping animations, since SetCharacterAnimation reads state. Re-entering the
	/// current state runs both again.
	/// </summary>
	private void ChangeState(Character.State newState)
	{
		Debug.Log("ChangeState from " + state + " to: " + newState + " at frame " + Time.frameCount);
		
		if(state == Character.State.JUMPING)
		{
			// Do nothing
		}
		else if(state == Character.State.DEAD)
		{
			// Restore collider.
			GetComponent<PolygonCollider2D>().points = aliveColliderPoints;
			health = 1.0f;
			
			GetComponent<SpriteRenderer>().enabled = true;
		}
		else if(state == Character.State.WALKING)
		{
			// Stops the looping walk clip started on entering WALKING.
			audio.Stop();
		}
		
		if(newState == Character.State.JUMPING)
		{
			jumpTimeLeft = JUMP_DURATION;
			
			// Play character jump sound.
			if(type == Character.Type.SHAOLIN)
			{
			}
			else if (type == Character.Type.TAOIST)
			{
				audio.PlayOneShot((AudioClip)Resources.Load("Sounds/Taoist/Jump"));
			}
			else if(type == Character.Type.BAI_FU)
			{
			}
		}
		else if(newState == Character.State.IDLE)
		{
			StopMovement();
		}
		else if(newState == Character.State.HIT)
		{
			hitTimeLeft = HIT_DURATION;
			StopMovement();
			
			// Play character hit sound.
			if(type == Character.Type.SHAOLIN)
			{
				// Random.Range with ints excludes the upper bound, so this picks Hit1 to Hit3.
				audio.PlayOneShot((AudioClip)Resources.Load("Sounds/Shaolin/Hit" + Random.Range(1, 4)));
			}
			else if (type == Character.Type.TAOIST)
			{
				audio.PlayOneShot((AudioClip)Resources.Load("Sounds/Taoist/Hit" + Random.Range(1, 4)));
			}
			else if(type == Character.Type.BAI_FU)
			{
				audio.PlayOneShot((AudioClip)Resources.Load("Sounds/BaiFu/Hit" + Random.Range(1, 4)));
			}
		}
		else if(newState == Character.State.DEAD)
		{
			// Shrinks the collider to a small triangle, so GetExtents yields tiny extents; the
			// alive shape returns on leaving DEAD.
			timeUntilRespawn = RESPAWN_DURATION;
			
			// Make the collider really small.
			GetComponent<PolygonCollider2D>().points = new Vector2[]{
				new Vector2(-0.1f, 0.0f),
				new Vector2(0.0f, 0.1f),
				new Vector2(0.1f, 0.0f)
			};
			
			StopMovement();
			
			// Play character death sound.
			if(type == Character.Type.SHAOLIN)
			{
				audio.PlayOneShot((AudioClip)Resources.Load("Sounds/Shaolin/Death"));
			}
			else if (type == Character.Type.TAOIST)
			{
				audio.PlayOneShot((AudioClip)Resources.Load("Sounds/Taoist/Death"));
			}
			else if(type == Character.Type.BAI_FU)
			{
				audio.PlayOneShot((AudioClip)Resources.Load("Sounds/BaiFu/Death"));
			}

			GameObject.Find("Game").GetComponent<Game>().Switch();
		}
		else if(newState == State.PUNCHING)
		{
			// Clears hasPunched so this punch can land one hit.
			hasPunched = false;
			punchTimeLeft = PUNCH_DURATION;
			
			// Play character attack sound.
			if(type == Character.Type.SHAOLIN)
			{
				audio.PlayOneShot((AudioClip)Resources.Load("Sounds/Shaolin/Attack"));
			}
			else if (type == Character.Type.TAOIST)
			{
				audio.PlayOneShot((AudioClip)Resources.Load("Sounds/Taoist/Attack" + Random.Range(1, 3)));
			}
			else if(type == Character.Type.BAI_FU)
			{
				audio.PlayOneShot((AudioClip)Resources.Load("Sounds/BaiFu/Attack"));
			}
		}
		else if(newState == State.WALKING)
		{
			// Play character walk sound.
			if(type == Character.Type.SHAOLIN)
			{
				walkSound = (AudioClip)Resources.Load("Sounds/Shaolin/Walk");
			}
			else if (type == Character.Type.TAOIST)
			{
				walkSound = (AudioClip)Resources.Load("Sounds/Taoist/Walk");
			}
			else if(type == Character.Type.BAI_FU)
			{
				walkSound = (AudioClip)Resources.Load("Sounds/BaiFu/Walk");
			}
			
			// The walk clip plays looping on the AudioSource itself rather than as a one-shot, so
			// leaving WALKING can stop it.
			audio.clip = walkSound;
			audio.loop = true;
			audio.Play();
		}
		
		Character.State prevState = state;
		state = newState;
		// Animation is swapped only for states that have a table entry.
		if(state < Character.State.COUNT)
			SetCharacterAnimation(prevState);
	}
	
	/// <summary>
	/// Mirrors the sprite by flipping localScale.x; the whole scale is overwritten with unit size.
	/// </summary>
	private void SetFacing(Character.Facing newFacing)
	{
		if(newFacing != facing)
		{
			if(newFacing == Character.Facing.LEFT)
			{
				transform.localScale = new Vector3(-1.0f, 1.0f, 1.0f);
			}
			else
			{
				transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			}
			
			facing = newFacing;
		}
	}
	
	/// <summary>
	/// Resets the animation being left and plays the current one; states at or past COUNT use index
	/// 0.
	/// </summary>
	private void SetCharacterAnimation(Character.State previousState)
	{
		if(previousState >= Character.State.COUNT)
			spriteAnimations[0].Reset();
		else
			spriteAnimations[(int)previousState].Reset();
		if(state >= Character.State.COUNT)
			spriteAnimations[0].Play();
		else
			spriteAnimations[(int)state].Play();
	}
}
