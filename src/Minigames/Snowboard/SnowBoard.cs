/*
 * Runs a snowboard minigame in which z is height, so a smaller z is higher. Player steers from
 * TouchController input and moves by velocity Verlet through a CharacterController. It switches
 * between slope riding, jumps with tricks, falls ending in a tumble, and a final kill animation.
 * SlopeJump and SlopeObstacle triggers reach Player through SendMessage, which calls OnHitJump and
 * OnHitObstacle. SlopeObject and SlopeTexOffset follow a shared SlopeOffset, and ScrollBack keeps
 * four background tiles under the camera's view.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Minigames.Snowboard
{
	/// <summary>
	/// Flags pick the update each frame: killTimer above zero overrides everything, then isJumping,
	/// then isFalling (the air phase, or the ground slide when isTumbling), and otherwise slope
	/// riding.
	/// </summary>
	public class Player : MonoBehaviour
	{
		/// <summary>
		/// Heading in degrees around z; 0 faces straight down the slope (world -y), and Update
		/// writes it to the transform's z euler angle.
		/// </summary>
		float currentAng;

		[SerializeField] private TouchController _controller;
		[SerializeField] private CharacterController _char;
		[SerializeField] private Transform _gfxRoot;
		[SerializeField] private Transform _charRoot;
		[SerializeField] private Transform _boardRoot;
		[SerializeField] private Animation _anim;
		[SerializeField] private ParticleSystem _partR;
		[SerializeField] private ParticleSystem _partL;
		[SerializeField] private ParticleSystem _trickParts;
		[SerializeField] private ObjectPositioner _positioner;
		[SerializeField] private BaseQuickEffect _hitEffect;
		[SerializeField] private BaseQuickEffect _trickEffect;
		[SerializeField] private BaseQuickEffect _fallEffect;
		[SerializeField] private SoundClip _quackSnd;
		[SerializeField] private Range _quackTime;
		[SerializeField] private SoundClip _boardSound;
		[SerializeField] private float _speed = 4.0f;
		[SerializeField] private float _acc = 1.0f;
		[SerializeField] private float _turn = 2.0f;
		/// <summary>
		/// Read only by Kill and UpdateKill: the final z rotation, the offset from the killer's
		/// position and the duration of the move.
		/// </summary>
		[SerializeField] private float _killAngle = 0;
		[SerializeField] private Vector3 _killOffset = Vector3.zero;
		[SerializeField] private float _killTime = 0.5f;

		
		/// <summary>
		/// Local position captured in Awake; its z is ground height for jumps and falls, until Kill
		/// overwrites it with the world start of the kill move.
		/// </summary>
		private Vector3 startPos;

		/// <summary>
		/// Acceleration of the previous step, which VerletMove averages with the new one; the
		/// locals named acc in UpdateSlope and UpdateJump shadow it.
		/// </summary>
		private Vector3 acc = Vector3.zero;
		private Vector3 vel = Vector3.zero;
		private Quaternion startGfxRot;
		private Quaternion startCharRot;
		private Quaternion startBoardRot;
		private Vector3 startCharPos;
		private Vector3 startBoardPos;
		private Transform startBoardParent;

		private Vector3 boardVel;

		private float leanAng = 0;
		private float targetLeanAng = 0;
		private float fallAng = 0;
		private float targetFallAng = 0;
		private float tumbleAng = 0;

		private AnimationState animState;
		private float startAnimSpeed = 1;

		private float jumpHeight = 0;
		private float jumpTimer = 0;
		private float jumpTimeScale = 0;
		private bool isJumping = false;

		/// <summary>
		/// Upward speed (toward -z) in the air part of a fall; it starts at the StartFall power and
		/// loses 6 per second.
		/// </summary>
		private float fallSpeed = 0;
		private bool isFalling = false;
		private float tumbleTimer = 0;
		private bool isTumbling = false;
		private bool boardFlying = false;

		private float trickTimer = 0;
		private float trickTimeScale = 0;
		private int trickMode = 0;
		private bool isTricking = false;

		private float quackTimer;
		private ISound boardSound;
		private float oldPitch;
		Vector3 killTargetPos;
		Quaternion killStartRot;
		Quaternion killTargetRot;
		Quaternion killStartGfxRot;
		float killTimer;

		ParticleSystemSimulationSpace startTrickSpace;
		ParticleSystemSimulationSpace startPartSpace;

		void Awake()
		{
			startPos = transform.localPosition;
			startGfxRot = _gfxRoot.localRotation;
			startCharRot = _charRoot.localRotation;
			startBoardRot = _boardRoot.localRotation;
			startCharPos = _charRoot.localPosition;
			startBoardPos = _boardRoot.localPosition;
			startBoardParent = _boardRoot.parent;

			// The default clip's speed is saved so each state can scale it.
			animState = _anim[_anim.clip.name];
			startAnimSpeed = animState.speed;

			// Only _partL's space is saved, and Update restores it to both side emitters after a
			// recentering set them to Local.
			startTrickSpace = _trickParts.simulationSpace;
			startPartSpace = _partL.simulationSpace;

			quackTimer = _quackTime.randomValue;
			if (_boardSound != null) {
				boardSound = SoundPlayer.Instance.CreateTransformSound(_boardSound, _boardRoot, true, this);
				oldPitch = 1.0f;
			}

		}

		void OnHitJump(SlopeJump jump)
		{
			// Ignored while airborne or down, so a ramp cannot restart a jump in mid-air.
			if(!isJumping && !isFalling)
			{
				// The height expression reduces to v²/8: for speed 5 and Power 2, v = 2, jumpTime
				// ≈ 0.47 s and jumpHeight = 0.5.
				float g = 12.0f * 0.5f;
				float strength = jump.Power;
				float initVel = vel.magnitude * strength * 0.2f;

				float jumpTime = Mathf.Sqrt(2.0f) * initVel / g;
				float initHeight = jumpTime * 0.5f * initVel * Mathf.Sqrt (2.0f) - 0.5f * g * jumpTime * jumpTime * 0.25f;
				jumpHeight = initHeight;
				jumpTimer = jumpTime;
				jumpTimeScale = 1.0f / jumpTime;
				isJumping = true;


				PlayQuack();
			}
		}

		void OnHitObstacle(SlopeObstacle obj)
		{
			if(!isFalling)
			{
				// An obstacle launches the rider upward with 35% of the current speed.
				StartFall(vel.magnitude * 0.35f);
			}
		}

		/// <summary>
		/// Velocity Verlet: P1 uses the previous A, and V1 averages previous and new acceleration.
		/// Collisions can shorten the CharacterController's move, so the returned velocity is the
		/// mean of V1 and the displacement actually made. A0 becomes A for the next call.
		/// </summary>
		static void VerletMove(CharacterController c, Vector3 P0, Vector3 A0, ref Vector3 V, ref Vector3 A, float dt)
		{
			Vector3 P1 = P0 + (V + 0.5f * dt * A) * dt;
			Vector3 V1 = V + 0.5f * dt * (A + A0);

			A = A0;

			Vector3 d = P1 - P0;
			c.Move(d);
			d = c.transform.position - P0;


			V = (V1 + d/dt) * 0.5f;
		}

		private void PlayQuack()
		{
			quackTimer = _quackTime.randomValue;
			if(_quackSnd != null)
			{
				SoundPlayer.Instance.PlayPositionedSound(_quackSnd, transform.position, this);
			}
		}

		void UpdateSlope(float dt)
		{
			// The heading is flattened onto xy, and its dot with world down is the slope pull:
			// facing straight down gives the full _acc, and facing sideways gives none.
			Vector3 down = -transform.up;
			down.z = 0;
			Vector3 g = Vector3.down;
			Vector3 acc = Vector3.Dot(down, g) * _acc * down;

			Vector3 right = transform.right;
			right.z = 0;
			// Velocity along the board's right axis becomes a counter-force, so turning redirects
			// momentum instead of sliding sideways.
			Vector3 localV = Vector3.Dot(vel, right) * -_turn * right;

			float V = localV.x / _speed;
			targetLeanAng = V * -15;

			// Drag proportional to velocity sets the top speed: heading straight down, pull and
			// drag balance at vel = _speed, which is 4 with the defaults.
			Vector3 airDrag = -vel * (_acc / _speed);

			Vector3 P0 = transform.position;

			acc += localV + airDrag;
			VerletMove (_char, P0, acc, ref vel, ref this.acc, dt);

			// Animation runs at half speed when carving is zero and speeds up as sideways carving
			// grows.
			animState.speed = startAnimSpeed * (0.5f + 0.5f * Mathf.Abs(V));

			quackTimer -= Time.deltaTime;
			if(quackTimer < 0) PlayQuack();
		}

		void UpdateTrick(float dt)
		{
			trickTimer -= dt;
			float ang1 = Mathf.Max(0.0f, trickTimer * trickTimeScale);
			// ang1 falls from 1 to 0, so ang sweeps 0 to 360 and the rotation ends where it began.
			float ang = 360.0f * (1 - ang1);
			if(trickMode == 0)
			{
				Quaternion K = Quaternion.AngleAxis(ang, Vector3.right);
				_gfxRoot.localRotation = startGfxRot * K;
			} else if(trickMode == 1)
			{
				Quaternion K = Quaternion.AngleAxis(ang, Vector3.up);
				_gfxRoot.localRotation = startGfxRot * K;
			} else if(trickMode == 2)
			{
				Quaternion K = Quaternion.AngleAxis(ang, Vector3.right) * Quaternion.AngleAxis(ang, Vector3.forward);
				_gfxRoot.localRotation = startGfxRot * K;
			}

			if(trickTimer <= 0)
			{
				isTricking = false;
			}
		}

		void StartTrick(int mode)
		{
			trickMode = mode;
			// Durations are 0.4 s for a flip (mode 0), 0.5 s for a spin (mode 1) and 0.75 s for
			// the combined mode 2.
			if(mode == 1)
			{
				trickTimer = 0.5f;
			} else if(mode == 2)
			{
				trickTimer = 0.75f;
			} else
			{
				trickTimer = 0.4f;
			}

			trickTimeScale = 1.0f / trickTimer;
			isTricking = true;

			EffectFactory.Instance.PlayQuickEffect(_trickEffect, transform.position, this);

			quackTimer = _quackTime.randomValue;
		}

		void UpdateJump(float dt)
		{
			jumpTimer -= dt;

			if(isTricking) UpdateTrick(dt);
			else if(_controller.GotClick)
			{
				// The integer Random.Range excludes its maximum, so it picks mode 0, 1 or 2.
				StartTrick(Random.Range(0, 3));
			}

			targetLeanAng = 0;

			// r runs from 1 to 0 over the jump, and r(1-r)·4 is 0 at both ends and 1 at r = 0.5,
			// where the full jumpHeight is reached.
			float r = Mathf.Max(0.0f, jumpTimer * jumpTimeScale);
			r = r * (1 - r) * 4;

			float height = jumpHeight * r;

			Vector3 p = transform.localPosition;
			// Subtracting height lowers z, which raises the rider.
			p.z = startPos.z - height;
			transform.localPosition = p;

			Vector3 acc = -vel * 0.01f;

			VerletMove(_char, transform.position, acc, ref vel, ref this.acc, dt);

			if(jumpTimer <= 0)
			{
				isJumping = false;
				// Landing while a trick is still spinning counts as a crash with a small 0.125
				// hop.
				if(isTricking) StartFall(0.125f);
				isTricking = false;
			}

			animState.speed = startAnimSpeed * 1.25f;
		}

		void StartFall(float power)
		{
			fallSpeed = power;
			
			// The board is detached so it can fly on its own in world space; ResetCharPos
			// reparents it.
			_boardRoot.parent = null;
			boardVel = vel;
			// The board takes the rider's velocity plus lift from the power, then x and y are
			// mixed by a random r in [-0.5, 0.5] so it veers to one side.
			boardVel.z -= fallSpeed * 0.75f;
			Vector3 f = boardVel;
			float r = Random.Range(-0.5f, 0.5f);
			boardVel.x += f.y * r;
			boardVel.y += f.x * r;
			
			isJumping = false;
			isTumbling = false;
			isFalling = true;

			boardFlying = true;

			if(isTricking)
			{
				isTricking = false;
				_gfxRoot.localRotation = startGfxRot;
			}

			EffectFactory.Instance.PlayQuickEffect(_fallEffect, transform.position, this);
		}

		void StartTumble()
		{
			isFalling = true;
			isTumbling = true;
			// tumbleTimer only counts down while speed is under 0.2, so the rider must be almost
			// still for 0.25 s before getting up.
			tumbleTimer = 0.25f;
			tumbleAng = 0;
			quackTimer = _quackTime.randomValue;

			EffectFactory.Instance.PlayQuickEffect(_hitEffect, transform.position, this);
		}

		void UpdateFall(float dt)
		{
			UpdateBoard(dt);

			leanAng = 0;
			if(!isTumbling)
			{
				float gravity = 12.0f * 0.5f;

				Vector3 p = transform.localPosition;
				// fallSpeed starts positive, so z first decreases (rising) and then grows as
				// gravity makes it negative; reaching startPos.z is the landing.
				p.z -= fallSpeed * dt;
				fallSpeed -= gravity * dt;

				if(p.z >= startPos.z)
				{
					p.z = startPos.z;
					StartTumble();
				}

				transform.localPosition = p;

				Vector3 airDrag = -vel * 0.05f;
				airDrag.z = 0;

				VerletMove(_char, transform.position, airDrag, ref vel, ref this.acc, dt);

				animState.speed = startAnimSpeed * 1.25f;

				targetFallAng = -45;
			} else
			{
				targetFallAng = 0;

				animState.speed = startAnimSpeed * 0.1f;

				// Heavy drag of 1.5 per second stops the slide quickly; z is zeroed so the slide
				// stays on the ground plane.
				Vector3 airDrag = vel * -1.5f;
				airDrag.z = 0;
				VerletMove(_char, transform.position, airDrag, ref vel, ref this.acc, dt);

				float speed = vel.magnitude;
				if(speed < 0.2f)
				{
					tumbleTimer -= dt;
				}

				// The roll rate is 90 degrees per second for each unit of speed, so the roll stops
				// once the rider is still.
				tumbleAng -= 90 * speed * dt;
				Quaternion K = Quaternion.AngleAxis(tumbleAng, Vector3.right);
				_charRoot.localRotation = startCharRot * K;

				if(tumbleTimer <= 0)
				{
					isFalling = false;
					ResetCharPos();
				}
			}
		}

		void UpdateBoard(float dt)
		{
			if(boardFlying)
			{
				_boardRoot.position += boardVel * dt;
				// Board gravity pulls toward +z at 6 units per second squared, with about 15% drag
				// per second, until its world z reaches 0.
				boardVel.z += 6.0f * dt;
				boardVel -= boardVel * 0.15f * dt;
				if(_boardRoot.position.z >= 0)
				{
					boardFlying = false;
				}
			}
		}

		void ResetCharPos()
		{
			targetFallAng = 0;

			_charRoot.localRotation = startCharRot;
			_charRoot.localPosition = startCharPos;

			_boardRoot.parent = startBoardParent;
			_boardRoot.localRotation = startBoardRot;
			_boardRoot.localPosition = startBoardPos;
		}

		/// <summary>
		/// False during tumbles too, because isFalling stays set until the rider gets up.
		/// </summary>
		public bool IsOnGround()
		{
			return !isJumping && !isFalling;
		}

		public void Kill(Vector3 killerPos)
		{
			_boardRoot.gameObject.SetActive(false);
			// startPos is reused here as the world-space start of the kill move.
			startPos = transform.position;
			killTimer = _killTime;
			killTargetPos = killerPos + _killOffset;
			killTargetPos.z = transform.position.z;
			killTargetRot = Quaternion.AngleAxis(_killAngle, Vector3.forward);
			killStartRot = transform.localRotation;
			killStartGfxRot = _gfxRoot.localRotation;

			_charRoot.localRotation = startCharRot;
		}

		private void UpdateKill()
		{
			killTimer -= Time.deltaTime;
			// T runs from 0 to 1 over _killTime, and the rotations use T·2 so they settle at half
			// time: 0.25 s with the default 0.5.
			float T = Mathf.Clamp01(1.0f - killTimer / _killTime);
			transform.position = Vector3.Lerp(startPos, killTargetPos, Mathf.SmoothStep(0, 1, T));
			float B = Mathf.SmoothStep(0, 1, Mathf.Clamp01(T * 2));
			_gfxRoot.localRotation = Quaternion.Slerp(killStartGfxRot, startGfxRot, B);
			transform.localRotation = Quaternion.Slerp(killStartRot, killTargetRot, B);
			if(killTimer <= 0)
			{
				// Disabling the component stops Update, so the rider stays at the kill pose.
				enabled = false;
			}
		}

		bool didMove = false;
		void Update()
		{
			// Kill sets killTimer to _killTime, so a non-positive _killTime skips the kill
			// animation.
			if(killTimer > 0)
			{
				UpdateKill();
				return;
			}

			Vector3 oldBoardPos = _boardRoot.position;

			// Once any recentering has happened, the saved simulation spaces are restored at the
			// start of every later frame.
			if(didMove)
			{
				_trickParts.simulationSpace = startTrickSpace;
				_partR.simulationSpace = _partL.simulationSpace = startPartSpace;
			}

			Vector2 dir = _controller.MoveDir;
			
			// Without input, the heading returns to straight down (0) or straight up (180),
			// whichever is nearer.
			float targetAng = Mathf.Abs(Mathf.DeltaAngle(0, currentAng)) < 90 ? 0.0f : 180.0f;

			if(!isFalling)
			{
				if(dir.sqrMagnitude > 0.01f)
				{
					// For dir (0,-1) the heading is 0, for (1,0) it is 90, and for (0,1) it is
					// 180, because Mathf.Sign(0) is 1.
					targetAng = Mathf.Acos(-dir.y) * Mathf.Sign(dir.x) * Mathf.Rad2Deg;
				}
			} else if( isTumbling)
			{
				// While tumbling, the body eases back to face downhill at 90 degrees per second.
				targetAng = Mathf.MoveTowardsAngle(currentAng, 0, 90.0f * Time.deltaTime);
			} else
			{
				targetAng = currentAng;
			}

			// During a trick, UpdateTrick owns the graphics rotation, so heading and lean are left
			// untouched.
			if(!isTricking)
			{
				currentAng = Mathf.MoveTowardsAngle(currentAng, targetAng, 180.0f * Time.deltaTime);
				
				Vector3 ang = Vector3.zero;
				ang.z = currentAng;
				transform.localEulerAngles = ang;
			}

			if(isJumping)
			{
				UpdateJump(Time.deltaTime);

				_partL.enableEmission = false;
				_partR.enableEmission = false;
				_trickParts.enableEmission = isTricking;
			} else if(isFalling)
			{
				UpdateFall(Time.deltaTime);

				_partL.enableEmission = false;
				_partR.enableEmission = false;
				_trickParts.enableEmission = false;
			} else
			{
				UpdateSlope(Time.deltaTime);

				// Both sprays run while lean is within ±5 degrees; a strong lean shuts off one
				// side.
				_partR.enableEmission = leanAng < 5;
				_partL.enableEmission = leanAng > -5;
				_trickParts.enableEmission = false;
			}

			leanAng = Mathf.MoveTowardsAngle(leanAng, targetLeanAng, 90.0f * Time.deltaTime);

			fallAng = Mathf.MoveTowardsAngle(fallAng, targetFallAng, 60.0f * Time.deltaTime);

			if(!isTricking)
			{
				Quaternion K = Quaternion.AngleAxis(leanAng, Vector3.forward);
				Quaternion K2 = Quaternion.AngleAxis(fallAng, Vector3.right);

				_gfxRoot.localRotation = startGfxRot * K * K2;
			}

			if(boardSound != null)
			{
				// Pitch and volume come from the board's real movement: at half of _speed, pitch ≈
				// 0.75 + 0.75·0.35 ≈ 1.02 and volume 0.25.
				Vector3 boardSpeed = (_boardRoot.position - oldBoardPos) / Time.deltaTime;
				float speed = boardSpeed.magnitude / _speed;
				float pitch = Mathf.Lerp(0.75f, 1.5f, Mathf.Pow(speed, 1.5f));
				float volume = Mathf.Lerp(0.0f, 1.0f, speed * speed);
				oldPitch += (pitch - oldPitch) * 2 * Time.deltaTime;

				// More than 0.15 above ground, the board is silent and its pitch is reset.
				if(transform.position.z < startPos.z - 0.15f)
				{
					volume = 0;
					oldPitch = 1.0f;
				}

				boardSound.Pitch = oldPitch ;
				boardSound.Volume = volume;
			}

			if(_trickParts.particleCount > 0)
			{
				// The buffer doubles past the current count so it is not reallocated every frame
				// as particles are added.
				if(allTrickParts == null || allTrickParts.Length < _trickParts.particleCount)
				{
					allTrickParts = new ParticleSystem.Particle[_trickParts.particleCount * 2];
				}
				Vector3 diff = _boardRoot.position - oldBoardPos;
				int count = _trickParts.GetParticles(allTrickParts);
				for(int i = 0; i < count; i++)
				{
					// Trick particles are shifted by the board's movement this frame so they
					// travel with it.
					allTrickParts[i].position += diff;
				}

				_trickParts.SetParticles(allTrickParts, count);
			}


			Vector3 myPos = transform.position;

			float maxSize = 4096;
			bool failed = false;
			failed = myPos.y < -maxSize || myPos.y > maxSize ||
				myPos.x < -maxSize || myPos.x > maxSize;

			if(failed) //precision issues - recenter
			{
				Vector3 c = Vector3.zero;
				// Each axis beyond ±4096 shifts by 4096 toward the origin; for example, x = 4100
				// becomes 4.
				if(myPos.x < -maxSize) c.x += maxSize;
				if(myPos.x > maxSize) c.x -= maxSize;
				if(myPos.y < -maxSize) c.y += maxSize;
				if(myPos.y > maxSize) c.y -= maxSize;

				// Local space keeps existing particles with the emitters through the jump, and the
				// next frame restores the saved spaces.
				_trickParts.simulationSpace = ParticleSystemSimulationSpace.Local;
				_partR.simulationSpace = ParticleSystemSimulationSpace.Local;
				_partL.simulationSpace = ParticleSystemSimulationSpace.Local;

				transform.position += c;
				_positioner.MoveObjects(c);

				didMove = true;
			}

		}

		ParticleSystem.Particle[] allTrickParts;
	}

	/// <summary>
	/// _backObj plus three clones form a 2×2 block, holding the tile under the camera's view point
	/// and its three neighbours toward that point.
	/// </summary>
	public class ScrollBack : MonoBehaviour
	{
		[SerializeField] private GameObject _backObj;
		[SerializeField] private Transform _camTrans;
		[SerializeField] private Vector2 _size = Vector2.zero;
		List<Transform> allObjects = new List<Transform>();

		Vector3 startP;
		void Awake()
		{
			int count = 3;
			for(int n = 0; n < count; n++)
			{
				GameObject obj = (GameObject)GameObject.Instantiate(_backObj);
				obj.transform.parent = _backObj.transform.parent;
				obj.transform.localScale = _backObj.transform.localScale;
				obj.transform.position = _backObj.transform.position;
				allObjects.Add(obj.transform);
			}

			startP = _backObj.transform.position;

			// Called once here so the clones are placed before the first frame renders.
			LateUpdate();
		}

		void LateUpdate()
		{
			Vector3 pos = _backObj.transform.position;
			Vector3 normal = Vector3.forward;
			Vector3 lookDir = _camTrans.forward;
			// Distance along the camera's forward ray to the plane z = pos.z, which gives the
			// point the camera looks at on the background.
			float d = Vector3.Dot(pos - _camTrans.position, normal) / Vector3.Dot(lookDir, normal);

			Vector3 lookPos = _camTrans.position + lookDir * d;

			bool moved = false;
			if(lookPos.y > pos.y + _size.y ||
			   lookPos.y < pos.y - _size.y)
			{
				// With _size.y 10, startP.y 0 and a look point at y = 25, floor(2.5) = 2 snaps the
				// tile to y = 20.
				float scrollVert = Mathf.Floor(lookPos.y / _size.y);
				pos.y = startP.y + scrollVert * _size.y;
				moved = true;
			}

			if(lookPos.x > pos.x + _size.x ||
			   lookPos.x < pos.x - _size.x)
			{
				float scrollVert = Mathf.Floor(lookPos.x / _size.x);
				pos.x = startP.x + scrollVert * _size.x;
				moved = true;
			}

			if(moved) _backObj.transform.position = pos;

			// epos is the x neighbour, epos2 the y neighbour and epos3 the diagonal, each on the
			// side the look point lies.
			Vector3 epos = pos, epos2 = pos, epos3 = pos;
			if(lookPos.y > pos.y)
			{
				epos3.y = epos2.y = pos.y + _size.y;
			} else
			{
				epos3.y = epos2.y = pos.y - _size.y;
			}
			if(lookPos.x > pos.x)
			{
				epos3.x = epos.x = pos.x + _size.x;
			} else
			{
				epos3.x = epos.x = pos.x - _size.x;
			}

			allObjects[0].position = epos;
			allObjects[1].position = epos2;
			allObjects[2].position = epos3;
		}
	}

	public class SlopeJump : MonoBehaviour
	{
		[SerializeField] private float _power = 2.0f;

		public float Power
		{
			get { return _power; }
		}

		void OnTriggerEnter(Collider col)
		{
			// Delivers to every component on the entering object, which is how Player.OnHitJump
			// receives this ramp.
			col.gameObject.SendMessage("OnHitJump", this, SendMessageOptions.DontRequireReceiver);
		}
	}

	public class SlopeObject : MonoBehaviour
	{
		[SerializeField] private SlopeOffset _slope;
		
		Vector3 startPos;

		void Awake()
		{
			startPos = transform.position;
		}

		void LateUpdate()
		{
			// Each frame rebuilds the position from the spawn point plus the shared offset, so the
			// offset adds no drift; z is kept.
			Vector3 pos = startPos;
			Vector2 off = _slope.Offset;
			pos.x += off.x;
			pos.y += off.y;

			transform.position = pos;
		}
	}

	public class SlopeObstacle : MonoBehaviour
	{
		void OnTriggerEnter(Collider col)
		{
			col.SendMessage("OnHitObstacle", this, SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// Shared 2D offset that SlopeObject and SlopeTexOffset read each LateUpdate.
	/// </summary>
	public class SlopeOffset : MonoBehaviour
	{
		[SerializeField] private Vector2 _offset = Vector2.zero;

		public Vector2 Offset
		{
			get { return _offset; }
			set { _offset = value; }
		}
	}

	public class SlopeTexOffset : MonoBehaviour
	{
		[SerializeField] private SlopeOffset _offset;
		[SerializeField] private Vector2 _scale = Vector2.one;
		Material mat;

		void Awake()
		{
			Renderer r = GetComponentInChildren<Renderer>();
			// Renderer.material returns a per-renderer instance, which OnDestroy destroys.
			mat = r.material;
		}

		void OnDestroy()
		{
			if(mat != null)
			{
				Destroy(mat);
			}
		}

		void LateUpdate()
		{
			Vector2 off = _offset.Offset;
			off.x *= _scale.x;
			off.y *= _scale.y;

			// Keeps each component in [0,1): 2.3 becomes 0.3 and -0.25 becomes 0.75.
			off.x -= Mathf.Floor(off.x);
			off.y -= Mathf.Floor(off.y);

			mat.mainTextureOffset = off;
		}
	}

	public class TouchController : MonoBehaviour
	{
		[SerializeField] private float _deadZone = 0.05f;
		[SerializeField] private Camera _camera;
		[SerializeField] private Transform _track;
		[SerializeField] private MappedInput _input;
		[SerializeField] private InputButton _trickBtn;
		[SerializeField] private InputButton _quitBtn;

		/// <summary>
		/// Rebuilds moveDir and didClick from the mouse, or from mapped input when no button is
		/// held.
		/// </summary>
		void UpdateDir()
		{
			moveDir = Vector2.zero;
			if(Input.GetMouseButton(0))
			{
				if(_camera == null) _camera = Camera.current;

				Vector3 targetPos = _camera.WorldToViewportPoint(_track.position);

				Vector3 currentPos = _camera.ScreenToViewportPoint(Input.mousePosition);

				Vector3 diff = currentPos - targetPos;
				diff.z = 0;
				// The dead zone is in viewport units, so 0.05 is 5% of the screen from the tracked
				// transform.
				if(diff.sqrMagnitude > _deadZone * _deadZone)
				{
					diff.Normalize();
					moveDir.x = diff.x;
					moveDir.y = diff.y;
				}
			} else
			{
				moveDir = _input.GetMoveDir().normalized;
			}

			// A new mouse press or the trick button counts as a click, and Player reads it to
			// start a trick.
			didClick = Input.GetMouseButtonDown(0) || _input.IsDown(_trickBtn);

			gotInputThisFrame = true;
		}

		Vector2 moveDir;
		bool gotInputThisFrame = false;
		bool didClick = false;

		public Vector2 MoveDir{
			get
			{
				// Input is read at most once per frame, by whichever reader asks first: these
				// getters or Update.
				if(!gotInputThisFrame) UpdateDir(); 
				return moveDir;
			}
		}
		public bool GotClick
		{
			get
			{
				if(!gotInputThisFrame) UpdateDir(); 
				return didClick;
			}
		}


		void Update()
		{
			if(!gotInputThisFrame) UpdateDir();

			if(_input.IsDown(_quitBtn))
			{
				MinigameController.EndCurrentGame();
			}
		}

		void LateUpdate()
		{
			// Clearing the flag after all Updates forces a fresh read in the next frame.
			gotInputThisFrame = false;
		}
	}
}
