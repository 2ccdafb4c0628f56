using UnityEngine;

/// <summary>
/// Per-pawn state that SmashUpdate reads and changes every fixed step; the only logic here is
/// allocating the arrays in Awake.
/// </summary>
public class SmashPawn : MonoBehaviour {
	public enum Controllers { none, player, ai, forward };
	public int player;
	public BoxCollider boundBox;
	public bool noClip;
	public float gravity;							// -0.3 is good
	public float forceFalloff;						// 0.015 is traditional
	public GameObject[] hitBox;						// hitboxes. 0 is body hitbox, 1 and 2 are body parts
	/// <summary>
	/// Taken damage is reduced by round(damage * defense), so defense 0.25 turns a 20 hit into 15.
	/// </summary>
	public float defense;							// affects damage taken. 0 would diable damage reduction
	public bool invincible;
	public int team;
	/// <summary>
	/// Counted down once per fixed step. Values of 0 or less never trigger destruction.
	/// </summary>
	public int autoDestroyTime;
	/// <summary>
	/// Any wall overlap during movement marks the pawn for destruction at the end of that step.
	/// </summary>
	public bool destroyOnCollide;
	public GameObject deathSpawn;
	public Controllers controller;
	public float walkSpeed;
	public float airSpeed;
	public float jumpPower;
	[System.Serializable]
	public class AttackObj {                        // to work properly, attack boxes MUST be inside the character's prefab
		public string anim;                         // animation to play (must have "attack" prefix. acceptable suffixes are "2, 3,4" but they're annoying to see)
		/// <summary>
		/// forceX is applied for frames 0 through forceFrames, so forceFrames 3 gives 4 steps.
		/// forceY ignores forceFrames and is applied on every busy step. Values within 0.01 of zero
		/// are ignored.
		/// </summary>
		public float forceX, forceY;                // force in the x and y direction (you can use negative and positive values)
		public int forceFrames;                     // how many frames the force should be applied
		public GameObject atkBox1;
		/// <summary>
		/// Both are matched against frame by equality. If start equals end the box turns on and off
		/// in the same step and never hits.
		/// </summary>
		public int box1Start, box1End;              // 1st attack collider turns ON on box1Start frame, and turns off on box1End frame
		public int box1Damage, box1XPow, box1YPow;  // damage and knockback power on the x and y
		public int box1Stun;                        // stun/hitlag the target receives
		public GameObject atkBox2;
		public int box2Start, box2End;              // same as 1st attack collider, but for the 2nd attack collider
		public int box2Damage, box2XPow, box2YPow;  // damage and x,y knockback
		public int box2Stun;                        // stun/hitlag the target receives
		public bool boxSame;                        // attack box 1 and 2 share the same hit detection (the first to collide will hit)
		public bool helpless;                       // can the player do more moves while the move is active? false: player cannot use anymoves, true: player can
		public int resetAtkFrame;                   // resets all atk1Spent/atk2Spent to false on this frame (for special moves)
	}
	[SerializeField]
	public AttackObj[] atk;
	public int damage { get; set; }                 // damage % of the player. starts at 0
	public int dir { get; set; }                    // direction the player is facing (0 right, 1 left)
	public bool grounded { get; set; }              // is the player grounded?
	public bool bumped { get; set; }                // did the player bump a wall or another player?
	public float[] force { get; set; }              // real time force
	public int keyH { get; set; }                   // command key for horizontal movement (left and right)
	public int keyV { get; set; }                   // command key for vertical movement (up and down)
	public int keyB { get; set; }                   // command key for buttons (fixed for now, this will matter more later)
	public bool[] keyLocked { get; set; }           // locks specific keys to prevent spamming
	public bool markedForDestroy { get; set; }      // when true, player is deleted (being dead is planned)
	public int jumps { get; set; }                  // how many times the player has jumped
	public bool jumpLock { get; set; }              // is the jump lock on ? (prevents jumping past the max number of jumps)
	public int airTime { get; set; }                // how long the player is in the air
	public int busyType { get; set; }               // -1: normal. 0: neutral. 1: special (1-n). negative values are fitting for hurt, aerials, death and other. (WIP)
	public int frame { get; set; }                  // this is for attack and special (busy) frames. when we're busy, this increases
	public bool spinJump { get; set; }              // did the player spin jump to get a little distance?
	public int runPace { get; set; }                // how long we've been running
	public int takeDamage { get; set; }             // from hits, this +=
	public int takeXPow { get; set; }               // from hits, this +=
	public int takeYPow { get; set; }               // from hits, this +=
	public int takeStun { get; set; }				// from attack hits, this+=
	/// <summary>
	/// Indexed by the target's player number, not a count, so with the 5-slot arrays from Awake
	/// every pawn's player must be 0 to 4.
	/// </summary>
	public bool[] atk1Spent { get; set; }			// how many players have we inflicted atk box1 damage to?
	public bool[] atk2Spent { get; set; }			// how many players have we inflicted atk box2 damage to?
	public int stun { get; set; }					// stun duration
	public bool helpless { get; set; }				// was the player just hit? if true, the player cannot use air specials or aerials
	public float[] forceSmash { get; set; }			// real time force and weight. forces up/down and left/right due to certain attacks. throw etc. (negative removes aerial abilities, downward removes grounded abilities)
	/// <summary>
	/// Array sizes are fixed here: keyLocked 10, attack flags 5, force and forceSmash 2 (x then y).
	/// </summary>
	void Awake() {
		force = new float[2];
		forceSmash = new float[2];
		keyLocked = new bool[10];
		atk1Spent = new bool[5];
		atk2Spent = new bool[5];
		damage = 0;
		takeDamage = 0;
		takeXPow = 0;
		takeYPow = 0;
	}
	void Update () {
	}
}
