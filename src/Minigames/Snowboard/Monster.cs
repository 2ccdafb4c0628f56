/*
 * Drives a pursuer in the snowboard minigame as a timed state machine. It waits hidden for a
 * countdown, appears near the player and steers toward it. If it comes close enough, it kills the
 * player, moves the camera in and loads the return scene. An obstacle hit knocks it out for a
 * while, and then it resets to waiting.
 */
using System;
using UnityEngine;

namespace Minigames.Snowboard {
	
	public class Monster : MonoBehaviour {
		
		void Start () {
			Reset();
		}
		
		private void Reset () {
			
			// The first wait uses _countdown.max; later waits use _countdown.randomValue.
			if (first) {
				timer = _countdown.max;
				first = false;
			} else {
				timer = _countdown.randomValue;
			}
			
			_gfx.gameObject.SetActive(false);
			_controller.enabled = false;
			
			state = 0;
		}
		
		/// <summary>
		/// States: 0 waiting, 1 chasing, 5 killing, 10 knocked out; StartKill leads to 100, which
		/// matches no case, so nothing more runs.
		/// </summary>
		void Update () {
			switch (state) {
			case 0:
				UpdateWait();
				break;
				
			case 1:
				UpdateChase();
				break;
				
			case 5:
				UpdateKill();
				break;
				
			case 10:
				UpdateBroken();
				break;
				
			default:
				break;
			}
		}
		
		/// <summary>
		/// Applies in any state and lasts 4 seconds, after which UpdateBroken calls Reset.
		/// </summary>
		private void OnHitObstacle (SlopeObstacle obj) {
			
			state = 10;
			timer = 4;
			
			EffectFactory.Instance.PlayQuickEffect(_hitObstacleEffect, transform.position,
				this);
			
			if (_anim != null) {
				_anim.PlayAnim(_hitAnim, 0);
			}
		}
		
		/// <summary>
		/// Keeps pace with the shifted world when listed as a listener of
		/// ObjectPositioner.MoveObjects.
		/// </summary>
		private void OnObjectMove (Vector3 D) {
			
			transform.position += D;
		}
		
		private void UpdateWait () {
			
			timer -= Time.deltaTime;
			
			if (timer <= 0) {
				StartChase();
			}
		}
		
		private void StartChase () {
			
			// Appears 10 units above the target, 20 to the left 40% of the time, 20 to the right
			// 40% of the time, otherwise straight above, keeping its own z.
			Vector3 p = transform.position;
			Vector3 tP = _target.transform.position;
			tP.y += 10;
			
			float val = UnityEngine.Random.value;
			if (val < 0.4f) {
				tP.x -= 20;
			} else if (val > 0.6f) {
				tP.x += 20;
			}
			
			tP.z = p.z;
			
			transform.position = tP;
			
			_gfx.gameObject.SetActive(true);
			_controller.enabled = true;
			
			if (_anim != null) {
				_anim.PlayAnim(_chaseAnim, 0);
			}
			
			vel = Vector3.zero;
			
			state = 1;
		}
		
		private void UpdateChase () {
			
			// Desired velocity points at the target in the x-y plane with length _speed: 3 across
			// and 4 up gives mag 5, which becomes (9, 12) at speed 15.
			Vector3 D = _target.transform.position - transform.position;
			D.z = 0;
			
			float mag = D.magnitude;
			D *= _speed / mag;
			
			// Velocity turns toward the desired one by at most _acc per second, so with _acc 5
			// reaching speed 15 from rest takes 3 seconds.
			vel = Vector3.MoveTowards(vel, D, _acc * Time.deltaTime);
			_controller.Move(vel * Time.deltaTime);
			
			if (mag < _killRadius) {
				StartKill();
			}
		}
		
		private void UpdateBroken () {
			
			timer -= Time.deltaTime;
			
			if (timer <= 0) {
				Reset();
			}
		}
		
		private void StartKill () {
			
			state = 5;
			timer = _killTime;
			_target.Kill(transform.position);
			
			// The follow camera is disabled so UpdateKill can move it, toward a point with 0.75 of
			// its z, 3 right of and 5 below the monster.
			startCamPos = _camera.transform.position;
			endCamPos = startCamPos;
			endCamPos.z *= 0.75f;
			endCamPos.y = transform.position.y - 5;
			endCamPos.x = transform.position.x + 3;
			_camera.enabled = false;
			
			if (_anim != null) {
				_anim.PlayAnim(_killAnim, 0);
			}
		}
		
		private void UpdateKill () {
			
			timer -= Time.deltaTime;
			
			// The camera travels from start to end over the first 80% of _killTime and holds for
			// the last fifth; with _killTime 5 and 2.5 left, val is about 0.68.
			float val = Mathf.Clamp01(timer / _killTime * 1.25f - 0.25f);
			val = 1 - Mathf.SmoothStep(0, 1, val);
			_camera.transform.position = Vector3.Lerp(startCamPos, endCamPos, val);
			
			if (timer <= 0) {
				state = 100;
				Application.LoadLevel(_returnScene);
			}
		}
		
		
		[SerializeField]
		private Range _countdown;
		
		[SerializeField]
		private float _speed = 15;
		
		[SerializeField]
		private float _acc = 5;
		
		[SerializeField]
		private Player _target;
		
		[SerializeField]
		private float _killRadius = 2;
		
		[SerializeField]
		private float _killTime = 5;
		
		[SerializeField]
		private Transform _gfx;
		
		[SerializeField]
		private EntityAnimator _anim;
		
		[SerializeField]
		private string _chaseAnim;
		
		[SerializeField]
		private string _hitAnim;
		
		[SerializeField]
		private string _killAnim;
		
		[SerializeField]
		private CharacterController _controller;
		
		[SerializeField]
		private BaseQuickEffect _hitObstacleEffect;
		
		[SerializeField]
		private string _returnScene;
		
		[SerializeField]
		private FollowCamera _camera;
		
		
		private bool first = true;
		private int state;
		private float timer;
		private Vector3 vel;
		
		private Vector3 startCamPos;
		private Vector3 endCamPos;
		
	}
}
