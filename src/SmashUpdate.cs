/*
 * Runs the whole fight simulation once per physics step. For every pawn under the pawns object it
 * reads input, picks animations, advances attack frames and moves the pawn against the wall
 * colliders. Hits are only written into the target's take fields during that pass. A second pass
 * applies them once every pawn has acted, and a third destroys expired or marked pawns before the
 * camera is framed between players 0 and 1. Most fields below are scratch values reused for each
 * pawn within one step.
 */
using UnityEngine;

public class SmashUpdate : MonoBehaviour {
	public Camera Cam;
	public GameObject pawns;
	public GameObject walls;
	/// <summary>
	/// Largest chunk a pawn moves before its bounds are tested against walls; at zero or below, and
	/// for noClip pawns, the stepped loop is skipped and the pawn is not translated at all.
	/// </summary>
	public float movestep;
	/// <summary>
	/// Overwritten from each pawn's forceFalloff on every axis, so a value set in the Inspector is
	/// replaced.
	/// </summary>
	public float falloff;
	/// <summary>
	/// Indices used are 0 for ground jumps, 1 for air jumps, 2 for run dust and 4 for hit sparks,
	/// so the array needs at least five entries.
	/// </summary>
	public ParticleSystem[] fx;
	Vector3 previousposition;
	BoxCollider[] colliders;
	SmashPawn[] pawnlist;
	/// <summary>
	/// Centre and size of the wall box being tested (b) and of the pawn's bounds (p), rebuilt after
	/// every movement chunk.
	/// </summary>
	float bx;
	float by;
	float bw;
	float bh;
	float px;
	float py;
	float pw;
	float ph;
	/// <summary>
	/// Distance still to move on the current axis; origforce keeps its starting value so the sign
	/// of the whole move is known after totalforce reaches zero.
	/// </summary>
	float totalforce;
	float origforce;
	float origY;
	bool collided;
	bool busy;
	bool moving;
	/// <summary>
	/// Counts loop passes so one axis never takes more than about a thousand chunks.
	/// </summary>
	int safety;
	/// <summary>
	/// Alternates between 0 and 1 so the camera renders only on every second step.
	/// </summary>
	int fps;
	int temp;
	// tmp
	Vector3[] playerPos;
	/// <summary>
	/// Index 0 holds the active attack box centre and index 1 the target hitbox centre, both in x
	/// and y only.
	/// </summary>
	Vector2[] hitPos;
	float playerDistance;
	void Start() {
		playerPos = new Vector3[4];
		hitPos = new Vector2[2];
		// Walls are collected once, so colliders added under walls later are never tested.
		colliders = walls.GetComponentsInChildren<BoxCollider> ();
		// The camera is disabled and drawn only through the explicit Render call at the end of
		// FixedUpdate.
		Cam.enabled = false;
	}
	void FixedUpdate () {
		// Re-fetched every step so pawns spawned or destroyed during the last step are included.
		pawnlist = pawns.GetComponentsInChildren<SmashPawn> ();
		foreach (SmashPawn pawn in pawnlist) {
			Animation anim = pawn.GetComponentInChildren<Animation>();
			// set keys to no input
			pawn.keyH = 0; pawn.keyV = 0; pawn.keyB = 0;
			// set input given the controller the player has: player
			if(pawn.controller == SmashPawn.Controllers.player && pawn.player == 0) {
				// Records the position for camera framing; keyH 4 or 6 and keyV 8 or 2 follow a
				// number-pad layout, and keyB 1 is the attack button.
				playerPos[0] = pawn.transform.position;
				if(Input.GetKey (KeyCode.LeftArrow)) pawn.keyH = 4;
				if(Input.GetKey (KeyCode.RightArrow)) pawn.keyH = 6;
				if(Input.GetKey (KeyCode.UpArrow))  pawn.keyV = 8;
				if(Input.GetKey (KeyCode.DownArrow)) pawn.keyV = 2;
				if(Input.GetKey (KeyCode.Keypad1)) pawn.keyB = 1;
			}
			if(pawn.controller == SmashPawn.Controllers.player && pawn.player == 1) {
				playerPos[1] = pawn.transform.position;
				if(Input.GetKey (KeyCode.A)) pawn.keyH = 4;
				if(Input.GetKey (KeyCode.D)) pawn.keyH = 6;
				if(Input.GetKey (KeyCode.W))  pawn.keyV = 8;
				if(Input.GetKey (KeyCode.S)) pawn.keyV = 2;
				if(Input.GetKey (KeyCode.G)) pawn.keyB = 1;
			}
			if (pawn.controller == SmashPawn.Controllers.forward)					// moves the character in the "forward" direction, if any
				pawn.keyH = 4;

			// busy - when an animation that is considered busy is playing
			busy = false;
			// The hurt clip is not in this list, so a hit pawn is kept busy only through its stun
			// count.
			if (anim.IsPlaying ("jab") || anim.IsPlaying ("forward") || anim.IsPlaying ("up") || anim.IsPlaying ("down") || anim.IsPlaying ("nair") || anim.IsPlaying ("fair") || anim.IsPlaying ("uair") || anim.IsPlaying ("dair"))
				busy = true;

			// stun is for getting hit
			if (pawn.stun > 0) {
				// Stun drops by one per step; stun 12 keeps the pawn busy for 12 steps.
				pawn.stun--;
				busy = true;
			}

			// busy assignment
			if (busy == false) {
				// reset attack and special moves
				pawn.frame = 0;
				// While free, the frame counter and busyType return to rest, and hit memory is
				// cleared so the next attack can hit every target again.
				pawn.busyType = -1;		// -1 for normal
				// reset attack boxes
				for (int m=0; m<5; m++) {
					// The spent arrays are indexed by the target's player number, so player
					// numbers must stay between 0 and 4.
					pawn.atk1Spent[m] = false;
					pawn.atk2Spent[m] = false;
				}
			}

			// jumpLock? (is the jump button still being pressed)
			if (pawn.keyV != 8)
				pawn.jumpLock = false;

			// grounded:
			moving = false;
			// grounded comes from the previous step's collision pass, because the movement section
			// resets it before moving.
			if (pawn.grounded == true && busy == false) {
				pawn.airTime = 0;											// air time: 0, so a player can't be grounded
				// The vertical move is force[1] plus forceSmash[1] minus gravity, so this leaves a
				// net push of -0.01 each step that keeps the floor touching and grounded true.
				pawn.force[1] = pawn.gravity - 0.01f;							// down force for when the player is grounded
				pawn.jumps = 0;												// how many jumps the player has (reset)
				pawn.helpless = false;										// reset helpless
				// horizontal movement
				if (pawn.keyH == 0) {										// idling
					anim.Play("idle");
					pawn.spinJump = false;
					pawn.runPace = 0;
				}
				if (pawn.keyH == 4) {										// move right
					// With walkSpeed 0.1, each step adds 0.02 and the cap is reached after five
					// steps.
					pawn.force [0] = pawn.force [0] + pawn.walkSpeed / 5;
					if(pawn.force[0] > pawn.walkSpeed) pawn.force[0] = pawn.walkSpeed;
					pawn.dir = 0;											// face direction: right
					moving = true;
					anim.Play("run");
					pawn.spinJump = false;
					pawn.runPace++;
					// After a puff runPace restarts at 0, 1 or 2, so the next puff comes five to
					// seven steps later.
					if (pawn.runPace > 6) {
						ParticleSystem particle = Instantiate(fx[2], pawn.transform.position, Quaternion.identity) as ParticleSystem;
						particle.transform.Translate(0,0.1f,0.3f);
						Destroy (particle.gameObject,1);
						pawn.runPace = Random.Range(0,3);
					}	
				}
				if (pawn.keyH == 6) {										// move left
					pawn.force [0] = pawn.force [0] - pawn.walkSpeed / 5;
					if(pawn.force[0] < -pawn.walkSpeed) pawn.force[0] = -pawn.walkSpeed;
					pawn.dir = 1;											// face direction: left
					moving = true;
					anim.Play("run");
					pawn.spinJump = false;
					pawn.runPace++;
					if (pawn.runPace > 6) {
						ParticleSystem particle = Instantiate(fx[2], pawn.transform.position, Quaternion.identity) as ParticleSystem;
						particle.transform.Translate(0,0.1f,0.3f);
						Destroy (particle.gameObject,1);
						pawn.runPace = Random.Range(0,3);
					}	
				}
				// The ground jump does not check jumpLock; it sets it so the same held press
				// cannot also fire the air jump, and airTime 10 lets the jump animation start on
				// the next step.
				if (pawn.keyV == 8) {
					if (pawn.keyH == 4) pawn.force [0] = pawn.walkSpeed;
					if (pawn.keyH == 6) pawn.force [0] = -pawn.walkSpeed;
					pawn.force [1] = pawn.jumpPower;
					pawn.jumps++;
					pawn.jumpLock = true;
					pawn.airTime = 10;
					pawn.spinJump = false;
					ParticleSystem particle = Instantiate(fx[0], pawn.transform.position, Quaternion.identity) as ParticleSystem;
					particle.transform.Translate(0,0.4f,0.3f);
					Destroy (particle.gameObject,1.5f);

				}
				// Attack index 0 is neutral, 1 either side and 3 down; other key mixes, such as
				// up, leave busyType at -1 and start no attack, and atk must hold each chosen
				// index.
				if (pawn.keyB == 1) {
					pawn.busyType = -1;
					if (pawn.keyH == 0 && pawn.keyV == 0) pawn.busyType = 0;					// neutral
					if (pawn.keyH == 4 && pawn.keyV == 0) pawn.busyType = 1;					// forward
					if (pawn.keyH == 6 && pawn.keyV == 0) pawn.busyType = 1;					// forward
					if (pawn.keyH == 0 && pawn.keyV == 2) pawn.busyType = 3;					// down

					// busy turns true mid-step, so the airborne block is skipped and the
					// busy-frames section runs this same step starting at frame 0.
					if (pawn.busyType > -1) {                                                   // attacks
						anim.Play(pawn.atk[pawn.busyType].anim);
						busy = true;
						pawn.frame = 0;
						pawn.spinJump = false;
					}
				}
			}
			// NOT grounded (jump, spinjump, fall)
			if (pawn.grounded == false && busy == false) {
				// A jump sets airTime to 10, so its animation shows at once, while walking off a
				// ledge waits ten steps; "jump" plays while force[1] exceeds gravity, ignoring
				// forceSmash.
				pawn.airTime++;											// air time for not grounded
				if (pawn.airTime > 10) {
					if (pawn.spinJump == false) {
						if (pawn.force[1] > pawn.gravity) anim.Play("jump");
						else anim.Play("fall");
					}
					if (pawn.spinJump == true) anim.Play("jump2");
				}
				// horizontal movement
				if (pawn.keyH == 0) {										// idling
					pawn.runPace = 0;
				}
				if (pawn.keyH == 4) {										// move right
					// Air control adds a tenth of airSpeed per step, against a fifth of walkSpeed
					// on the ground.
					pawn.force [0] = pawn.force [0] + pawn.airSpeed / 10;
					if(pawn.force[0] > pawn.airSpeed) pawn.force[0] = pawn.airSpeed;
					pawn.dir = 0;
					moving = true;
				}
				if (pawn.keyH == 6) {										// move left
					pawn.force [0] = pawn.force [0] - pawn.airSpeed / 10;
					if(pawn.force[0] < -pawn.airSpeed) pawn.force[0] = -pawn.airSpeed;
					pawn.dir = 1;
					moving = true;
				}
				if (pawn.keyV == 8) {
					// in air: jump
					if (pawn.keyV == 8 && pawn.jumpLock == false && pawn.jumps < 2) {
						if (pawn.keyH == 4) pawn.force [0] = pawn.walkSpeed;
						if (pawn.keyH == 6) pawn.force [0] = -pawn.walkSpeed;
						pawn.force [1] = pawn.jumpPower;
						pawn.jumps++;
						pawn.jumpLock = true;
						pawn.airTime = 10;
						pawn.spinJump = true;
						ParticleSystem particle = Instantiate (fx [1], pawn.transform.position, Quaternion.identity) as ParticleSystem;
						particle.transform.Translate (0, 1, 0.3f);
						Destroy (particle.gameObject, 1.5f);
					}
				}
				// Air attacks use index 4 for neutral and 6 for up; helpless blocks them, and
				// helpless is cleared only on the ground.
				if (pawn.keyB == 1 && pawn.helpless == false) {
					pawn.busyType = -1;
					if (pawn.keyH == 0 && pawn.keyV == 0) pawn.busyType = 4;					// neutral
					if (pawn.keyH == 0 && pawn.keyV == 8) pawn.busyType = 6;					// up

					if (pawn.busyType > -1) {                                                   // attacks
						anim.Play(pawn.atk[pawn.busyType].anim);
						busy = true;
						pawn.frame = 0;
						pawn.spinJump = false;
					}
				}
			}

			// rotate direction given the current command
			if (pawn.dir == 0) pawn.transform.localScale = new Vector3(1,1,1);
			else pawn.transform.localScale = new Vector3(-1,1,1);

			// busy frames
			if (busy == true && pawn.busyType > -1) {
				// helpless allows you to do certain actions.
				if (pawn.atk[pawn.busyType].helpless == true)
					pawn.helpless = true;
				// self force
				if (pawn.atk[pawn.busyType].forceX > 0.01f || pawn.atk[pawn.busyType].forceX < -0.01f) {
					// The push holds for frames 0 through forceFrames inclusive and is mirrored by
					// dir; values within 0.01 of zero count as no push.
					if (pawn.frame <= pawn.atk[pawn.busyType].forceFrames) {
						if (pawn.dir == 0) pawn.force[0] = pawn.atk[pawn.busyType].forceX;
						if (pawn.dir == 1) pawn.force[0] = -pawn.atk[pawn.busyType].forceX;
					}
				}
				// Vertical attack force replaces force[1] on every busy step, with no frame limit.
				if (pawn.atk[pawn.busyType].forceY > 0.01f || pawn.atk[pawn.busyType].forceY < -0.01f)
					pawn.force[1] = pawn.atk[pawn.busyType].forceY;
				// hit detection
				if (pawn.atk[pawn.busyType].atkBox1 != null) {
					// Layer 9 marks the box active and layer 8 inactive; if box1Start equals
					// box1End, the end check runs second and the box never turns on.
					if (pawn.frame == pawn.atk[pawn.busyType].box1Start) pawn.atk[pawn.busyType].atkBox1.layer = 9;
					if (pawn.frame == pawn.atk[pawn.busyType].box1End) pawn.atk[pawn.busyType].atkBox1.layer = 8;
					// reset attack box hit detection
					if (pawn.atk[pawn.busyType].atkBox1.layer != 9) {
						// Clearing hit memory while the box is off lets each activation window hit
						// every target once.
						pawn.atk1Spent[0] = false;
						pawn.atk1Spent[1] = false;
						pawn.atk1Spent[2] = false;
						pawn.atk1Spent[3] = false;
						pawn.atk1Spent[4] = false;
					}
					// attack 1 vs all target bodies
					if (pawn.atk[pawn.busyType].atkBox1.layer == 9) {
						hitPos[0].x = pawn.atk[pawn.busyType].atkBox1.transform.position.x;
						hitPos[0].y = pawn.atk[pawn.busyType].atkBox1.transform.position.y;
						foreach (SmashPawn check in pawnlist) {
							// Same-team pawns, including the attacker, invincible pawns and
							// targets already hit by this box are skipped.
							if (check.team != pawn.team && check.invincible == false && pawn.atk1Spent[check.player] == false) {
								for (int i=0; i<3; i++) {
									if (i < check.hitBox.Length && check.hitBox[i] != null && pawn.atk1Spent[check.player] == false) {
										hitPos[1].x = check.hitBox[i].transform.position.x;
										hitPos[1].y = check.hitBox[i].transform.position.y;
										playerDistance = Vector2.Distance(hitPos[0], hitPos[1]);
										// Both boxes are treated as circles whose diameter is
										// their x scale; with scales 1 and 0.6, a hit needs
										// centres closer than 0.8.
										playerDistance -= pawn.atk[pawn.busyType].atkBox1.transform.localScale.x / 2;
										playerDistance -= check.hitBox[i].transform.localScale.x / 2;
										if (playerDistance < 0) {
											// Take values are assigned, not added, so when two
											// hits land in one step the last one wins.
											check.takeDamage = pawn.atk[pawn.busyType].box1Damage;
											// Knockback grows with target damage: XPow 40 at
											// damage 50 gives 40 + 20 = 60, and the sign flips
											// when the attacker is right of the target.
											check.takeXPow = pawn.atk[pawn.busyType].box1XPow + Mathf.RoundToInt(pawn.atk[pawn.busyType].box1XPow	* (check.damage/100f));
											if (pawn.transform.position.x > check.transform.position.x)
												check.takeXPow *= -1;
											check.takeYPow = pawn.atk[pawn.busyType].box1YPow + Mathf.RoundToInt(pawn.atk[pawn.busyType].box1YPow	* (check.damage/100f));
											check.takeStun = pawn.atk[pawn.busyType].box1Stun + Mathf.RoundToInt(pawn.atk[pawn.busyType].box1Stun * (check.damage/100f));
											pawn.atk1Spent[check.player] = true;
											// With boxSame set, a box1 hit also uses up box2
											// against that target.
											if (pawn.atk[pawn.busyType].boxSame == true) pawn.atk2Spent[check.player] = true;
											// FX
											temp = 3;
											ParticleSystem particle = Instantiate (fx[temp+1], Vector3.Lerp(pawn.atk[pawn.busyType].atkBox1.transform.position, check.hitBox[i].transform.position, 0.5f), Quaternion.identity) as ParticleSystem;
											particle.transform.Translate(0,0,0.3f);
											Destroy (particle.gameObject,1);
										}
									}
								}
							}
						}
					}
				}
				// Frame advances after the hit checks, so box1Start and box1End are compared
				// against the pre-increment count.
				pawn.frame++;
				// reset attack and special boxes to movable for hits
				if (pawn.atk[pawn.busyType].resetAtkFrame == pawn.frame) {
					for (int m=0; m<5; m++) {
						pawn.atk1Spent[m] = false;
						pawn.atk2Spent[m] = false;
					}
				}
			}

			// movable
			pawn.bumped = false;
			// bumped and grounded reflect only this step's collisions.
			pawn.grounded = false;
			// Axis 0 is horizontal and moves first, so the vertical pass tests against the updated
			// x.
			for (int i=0; i<2; i++) {
				totalforce = pawn.force[i] + pawn.forceSmash[i];
				// Vertical movement is measured against gravity: force[1] equal to gravity gives
				// no vertical motion.
				if (i == 1) totalforce -= pawn.gravity;
				origforce = totalforce;
				// Reference height taken before moving, used to decide whether the pawn started
				// below a thin platform.
				origY = pawn.boundBox.transform.position.y - 0.06f;
				if (pawn.noClip == false && movestep > 0) {
					safety = 0;
					// Moves in chunks of at most movestep, testing walls after each pass; a
					// blocked chunk is undone but the remaining distance is still tried. With
					// movestep 0.1, a move of 0.25 goes 0.1, then 0.1 plus 0.05 in the next pass.
					while (totalforce != 0) {
						previousposition = pawn.transform.position;
						if (totalforce > movestep) {
							if (i == 0) pawn.transform.Translate(movestep,0,0);
							if (i == 1) pawn.transform.Translate(0,movestep,0);
							totalforce -= movestep;
						}
						if (totalforce < -movestep) {
							if (i == 0) pawn.transform.Translate(-movestep,0,0);
							if (i == 1) pawn.transform.Translate(0,-movestep,0);
							totalforce += movestep;
						}
						if (totalforce >= -movestep && totalforce <= movestep) {
							if (i == 0) pawn.transform.Translate(totalforce,0,0);
							if (i == 1) pawn.transform.Translate(0,totalforce,0);
							totalforce = 0;
						}
						collided = false;
						px = pawn.boundBox.transform.position.x + pawn.boundBox.center.x;
						py = pawn.boundBox.transform.position.y + pawn.boundBox.center.y;
						// Facing left sets the x scale to -1, so the width is made positive.
						pw = pawn.boundBox.size.x * pawn.transform.localScale.x;
						ph = pawn.boundBox.size.y * pawn.transform.localScale.y;
						if (pw < 0) pw *= -1;
						foreach (BoxCollider boundcheck in colliders) {
							bx = boundcheck.transform.position.x + boundcheck.center.x;
							by = boundcheck.transform.position.y + boundcheck.center.y;
							bw = boundcheck.size.x * boundcheck.transform.localScale.x;
							bh = boundcheck.size.y * boundcheck.transform.localScale.y;
							// when moving up or down
							if (i == 1 && origforce > 0 && bh < 0.15f)
								bx = 10000;
							// Walls thinner than 0.15 act as one-way platforms: pushed far away
							// when rising, or when moving down or sideways from below their
							// centre.
							if (i == 1 && origforce < 0 && bh < 0.15f && origY < by)
								bx = 10000;
							// when moving left or right
							if (i == 0 && bh < 0.15f && origY < by) bx = 10000;

							if (bw < 0) bw *= -1;
							if (bh < 0) bh *= -1;
							// Box overlap uses strict comparisons, so boxes that only touch edges
							// do not collide.
							if (px + pw / 2 > bx - bw / 2 && px - pw / 2 < bx + bw / 2 && py + ph / 2 > by - bh / 2 && py - ph / 2 < by + bh / 2) {
								collided = true;
								if (i == 0) pawn.bumped = true;
								// Only a downward move lands the pawn; hitting something while
								// rising sets force[1] to gravity, which cancels upward motion.
								if (i == 1 && origforce < 0) pawn.grounded = true;
								if (i == 1 && origforce > 0) pawn.force[i] = pawn.gravity;
								// Any wall contact marks such pawns for removal at the end of the
								// step.
								if (pawn.destroyOnCollide) pawn.markedForDestroy = true;
							}
						}
						if (collided == true) {
							pawn.transform.position = previousposition;
						}
						safety++;
						if (safety > 1000) break;
					}
				}
				// With forceFalloff 0.015, a force of 0.05 goes 0.035, 0.02, then 0, because the
				// remainder below falloff is zeroed; horizontal drag stops while moving and halves
				// while busy.
				falloff = pawn.forceFalloff;
				if (moving == true && i == 0) falloff = 0;
				if (busy == true && i == 0) falloff /= 2;
				// smash force (x and y forcing) do a slow falloff. grounded friction
				if (i == 0) pawn.forceSmash[i] -= pawn.forceSmash[i] * 0.02f;
				if (i == 1) pawn.forceSmash[i] -= pawn.forceSmash[i] * 0.08f;
				if (pawn.forceSmash[i] < 0.01f && pawn.forceSmash[i] > -0.01f) pawn.forceSmash[i] = 0;
				// forcing
				if (pawn.force[i] >= falloff) pawn.force[i] -= falloff;
				if (pawn.force[i] <= -falloff) pawn.force[i] += falloff;
				if (pawn.force[i] < falloff && pawn.force[i] > -falloff) pawn.force[i] = 0;
			}

			// grounded: stop the y forcing
			if (pawn.grounded == true) {
				// Landing removes sideways knockback; downward knockback is flipped up, reduced by
				// gravity and dropped within 0.1, making a bounce.
				pawn.forceSmash[0] = 0;
				if (pawn.forceSmash[1] < 0) {
					pawn.forceSmash[1] *= -1;
					pawn.forceSmash[1] += pawn.gravity;
					if (pawn.forceSmash[1] < 0.1f && pawn.forceSmash[1] > -0.1f) pawn.forceSmash[1] = 0;
				}				if (pawn.forceSmash[1] > 0) {
					if (pawn.forceSmash[1] < pawn.gravity) pawn.forceSmash[1] = 0;
				}
			}
		}
		// takeDamage
		foreach (SmashPawn pawn in pawnlist) {										// this part is seperate because we want to zero the take proccess
			// The separate pass applies hits only after every attacker has run, so all pawns act
			// on the same step's state.
			Animation anim = pawn.GetComponentInChildren<Animation>();
			// A hit is applied only if at least one take value is positive.
			if (pawn.takeDamage > 0 || pawn.takeXPow > 0 || pawn.takeYPow > 0 || pawn.takeStun > 0) {
				// defense removes that share of the damage: 10 damage at defense 0.2 adds 8.
				pawn.damage += pawn.takeDamage - Mathf.RoundToInt(pawn.takeDamage * pawn.defense);
				// Knockback replaces any existing forceSmash; XPow 60 becomes a push of 0.6.
				pawn.forceSmash[0] = pawn.takeXPow/100f;						// damage dealt with force[0]
				pawn.forceSmash[1] = pawn.takeYPow/100f;						// this one is force[1]
				pawn.stun = pawn.takeStun;										// hitlag
				// reset take values
				pawn.takeDamage = 0;
				pawn.takeXPow = 0;
				pawn.takeYPow = 0;
				pawn.takeStun = 0;
				// anim & busy values
				anim.Play("hurt");
				busy = true;
				pawn.frame = 0;
				pawn.spinJump = true;
			}
			
		}
		// delete character the end of frame
		foreach (SmashPawn pawn in pawnlist) {
			// Counts down once per step, so a value of 3 marks the pawn on the third step; 0 or
			// below disables it.
			if (pawn.autoDestroyTime > 0) {
				pawn.autoDestroyTime--;
				if (pawn.autoDestroyTime < 1)
					pawn.markedForDestroy = true;
			}
			if (pawn.markedForDestroy == true) {
				if (pawn.deathSpawn != null) {
					GameObject spawn = Instantiate(pawn.deathSpawn, pawn.transform.position, Quaternion.identity) as GameObject;
					spawn.transform.parent = transform.root;
					// The spawn is parented to the root and raised by half the bound box centre
					// height.
					spawn.transform.Translate(0,pawn.boundBox.center.y/2,0);
				}
				// Destruction takes effect after the step, and the pawn is absent from the next
				// step's list.
				Destroy(pawn.gameObject);
			}
		}
		//temp
		playerDistance = Vector3.Distance(playerPos[0], playerPos[1]);
		playerDistance /= 1.8f;
		if (playerDistance < 400)
			playerDistance = 400;
		Cam.transform.position = Vector3.Lerp (playerPos[0], playerPos[1], 0.5f);
		// Raises the camera 0.8 and pulls it 22 units back from the midpoint.
		Cam.transform.Translate (0,0.8f,-22);
		Cam.orthographicSize = playerDistance;
		if (fps == 0) {
			Cam.Render();
		}
		fps++;
		if (fps > 1) fps = 0;
	}
}
