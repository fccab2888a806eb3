/*
 * Controls the player car: it builds the model for the selected car, follows GameManager's game
 * state through a parking/driving/crashing state machine, and slides the car between five lanes in
 * FixedUpdate. TurnLeft and TurnRight only change the target lane and play steering animations,
 * and quick direction reversals add tire squeal and debris. OnCollisionEnter separates glancing
 * hits, which spark and set the enemy chasing, from head-on crashes, which explode the car and
 * raise the Game Over event. The reset event and revival after a crash both go through OnReset to
 * restore position, physics and power-ups.
 */
using UnityEngine;
using System.Collections;

public class CarController : MonoBehaviour {

	public CarManager carManager;

	public Transform centerOfMass;
	public GameObject sparkParticle;
	public GameObject crashParticle;
	public GameObject wheelDebrisRight;
	public GameObject wheelDebrisLeft;
	public GameObject nitroParticle;
	public GameObject headstartParticle;
	public GameObject tunnelVisionParticle;
	public GameObject coinMagnetParticle;
	public GameObject go_Magnet;

	public static bool nitro = false;
	/// <summary>
	/// Static, so it is shared by every car; when set, Obstacle-tagged hits knock the obstacle away
	/// instead of crashing. OnReset clears it.
	/// </summary>
	public static bool invincible = false;

	private SkinnedMeshRenderer m_carRenderer;
	private Animation m_animation;
	private GameObject m_car;

	/// <summary>
	/// Target lane, clamped to -2..2 by the turn methods; with laneSize 3, FixedUpdate steers
	/// toward an x of -6 to 6.
	/// </summary>
	private int lane;
	
	private bool canMove;
	/// <summary>
	/// Seconds of driving since the last reversal check; it only advances in Update while the game
	/// is playing.
	/// </summary>
	private float steerTimer;
	private int lastTurn;
	private int steerCounter;
	
	private GameObject p_playerExplosion;

	public enum PlayerStates {
		parking,
		driving,
		crashing
	}

	public PlayerStates currentState;

	private float yVelocity;
	private float steerSpeed = 3;
	private float laneSize = 3;

	void Start () {
		if (centerOfMass != null)
			rigidbody.centerOfMass = centerOfMass.localPosition;
		
		BuildCar ();
	}

	/// <summary>
	/// Destroys any previous model, loads the prefab of carManager's current car under this object,
	/// and caches its skinned renderer and Animation. The revive blink and the steering animations
	/// rely on these cached references, so this must run before either one.
	/// </summary>
	public void BuildCar () {
		Car activeCar = carManager.m_cars [carManager.m_currentCar];
		if (m_car != null) Destroy (m_car);
		m_car = (GameObject)Instantiate (Resources.Load ("Prefabs/Cars/" + activeCar.m_prefab));
		m_car.transform.parent = transform;

		m_carRenderer = m_car.GetComponentInChildren<SkinnedMeshRenderer> ();
		m_animation = m_car.GetComponent<Animation> ();
	}

	void OnEnable () {
		GameManager.onReset += OnReset;
	}
	
	void OnDisable () {
		GameManager.onReset -= OnReset;
	}

	/// <summary>
	/// Parking waits for gameplay. Driving enables movement while playing and parks again on intro
	/// or main menu. Crashing parks on the score screen, or, if play resumes, resets the car and
	/// blinks it back in.
	/// </summary>
	void Update () {
		switch (currentState) {
		case PlayerStates.parking:
			if (GameManager.currentState == GameManager.GameStates.gamePlaying) {
				currentState = PlayerStates.driving;
			}
			break;
		case PlayerStates.driving:
			if (GameManager.currentState == GameManager.GameStates.gamePlaying) {	
				canMove = true;
				UpdateWheels();
				
				steerTimer += Time.deltaTime;
			} else if (GameManager.currentState == GameManager.GameStates.introPlaying || GameManager.currentState == GameManager.GameStates.mainMenu) {
				canMove = false;
				currentState = PlayerStates.parking;
			} else {
				canMove = false;
			}
			break;
		case PlayerStates.crashing:
			if (GameManager.currentState == GameManager.GameStates.scoreScreen) {
				currentState = PlayerStates.parking;
			} else if (GameManager.currentState == GameManager.GameStates.gamePlaying) {
				currentState = PlayerStates.driving;
				OnReset ();
				canMove = true;
				StartCoroutine (RevivePlayer ());
			}
			break;
		default:
			break;
		}
	}

	public void ActivateHeadstart () {
		nitroParticle.particleSystem.Play ();
		tunnelVisionParticle.particleSystem.Play ();
		headstartParticle.SetActive(true);
	}
	
	public void DeactivateHeadstart () {
		nitroParticle.particleSystem.Stop ();
		tunnelVisionParticle.particleSystem.Stop ();
		headstartParticle.SetActive(false);
	}
	
	public void ActivateNitro () {
		nitroParticle.particleSystem.Play ();
		tunnelVisionParticle.particleSystem.Play ();
	}
	
	public void DeactivateNitro () {
		nitroParticle.particleSystem.Stop ();
		tunnelVisionParticle.particleSystem.Stop ();
	}

	public void ActivateMagnet () {
		coinMagnetParticle.particleSystem.Play ();
		go_Magnet.SetActive (true);
	}
	
	public void DeactivateMagnet () {
		coinMagnetParticle.particleSystem.Stop ();
		go_Magnet.SetActive (false);
	}
	
	/// <summary>
	/// Example: lane 1 gives newX 3; at game speed 20 steerSpeed is 4, so each step covers about 4
	/// * deltaTime of the remaining gap.
	/// </summary>
	void FixedUpdate () {
		if (canMove) {
			if (currentState == PlayerStates.driving)
			{
				float newX = lane * laneSize;
				float currentX = transform.position.x;
				
				if (transform.position.x != lane * laneSize) {
					steerSpeed = 2.0f + GameManager.speed * 0.1f;
					currentX = Mathf.Lerp (currentX, newX, steerSpeed * Time.deltaTime);
					// y and z are pinned to 0, so the car only moves sideways.
					transform.position = new Vector3 (currentX, 0, 0);
					
					// The target yaw is proportional to the remaining gap, so the car noses toward
					// the new lane and straightens as it arrives. The smoothing time 4 / speed
					// makes this quicker at higher speeds.
					float newAngleY = Mathf.SmoothDampAngle (transform.eulerAngles.y, (newX - currentX) * 6, ref yVelocity, 4.0f / GameManager.speed);
					transform.eulerAngles = new Vector3 (0, newAngleY, 0);
				}
			}
			  
		}
	}

	/// <summary>
	/// Disables collisions while the renderer blinks off and on four times, 0.25 s each way, then
	/// enables them again after 2 seconds.
	/// </summary>
	IEnumerator RevivePlayer () {
		rigidbody.detectCollisions = false;
		if (p_playerExplosion != null) Destroy (p_playerExplosion);
		for (var i = 0; i < 4; i++) {
			m_carRenderer.enabled = false;
			yield return new WaitForSeconds (0.25f);
			m_carRenderer.enabled = true;
			yield return new WaitForSeconds (0.25f);
		}
		rigidbody.detectCollisions = true;
	}
	
	void ExplodePlayer (Vector3 contactPoint) {
		rigidbody.freezeRotation = false;
		p_playerExplosion = Instantiate (crashParticle, transform.position, Quaternion.identity) as GameObject;

		AudioSource explosionSound = SoundManager.PlaySFX (SoundManager.Load ("crash-car"));
		if (explosionSound != null) { 
			// Pan is x / 12, so the outer lanes at x ±6 pan the sound to ±0.5.
			explosionSound.pan = transform.position.x / 12;
		}
		canMove = false;
		rigidbody.useGravity = true;
	}
	
	/// <summary>
	/// Only reacts while driving. A contact normal with a dot product below -0.1 against forward
	/// counts as a head-on crash; anything else is a glancing hit.
	/// </summary>
	void OnCollisionEnter (Collision collision) {
		if (currentState == PlayerStates.driving)
		{
			if (collision.gameObject.CompareTag ("Obstacle")) {
				if (!invincible) {
					Vector3 hitNormal = collision.contacts [0].normal;
					float normalDot = Vector3.Dot (hitNormal, Vector3.forward);
					
					if (normalDot < -0.1f) {
						ExplodePlayer (collision.contacts [0].point);
						
						// The obstacle's animation is read from its collider's parent, so the
						// collider must have a parent transform.
						if (collision.collider.transform.parent.animation != null) {
							collision.collider.transform.parent.animation.Stop ();
							collision.collider.transform.parent.animation.enabled = false;
						}
						
						// Turning the obstacle's body non-kinematic with gravity lets the impulse
						// below throw it, and that impulse grows by 100 per unit of game speed.
						collision.collider.rigidbody.isKinematic = false;
						collision.collider.rigidbody.useGravity = true;
						rigidbody.AddForce (new Vector3 (0, 1, 1) * (1 + GameManager.speed * 0.2f), ForceMode.VelocityChange);
						rigidbody.AddTorque (-hitNormal);
						collision.collider.rigidbody.AddForceAtPosition (new Vector3 (0, 1, 1) * (4000 + 100*GameManager.speed), collision.contacts[0].point, ForceMode.Impulse);
						GameManager.Instance.CameraShake (1, 0.5f, true);
						currentState = PlayerStates.crashing;
						
						EnemyController.instance.Overtake ();
						GameManager.gameManagerFSM.Fsm.Event ("Game Over");
					} else {
						CarHit (collision);
						EnemyController.instance.StartChasing ();
					}
				} else {
					// While invincible, a head-on or side hit just pops the obstacle upward and
					// sparks; the enemy is not set chasing.
					if (collision.collider.transform.parent.animation != null) {
						collision.collider.transform.parent.animation.Stop ();
						collision.collider.transform.parent.animation.enabled = false;
					}

					collision.collider.rigidbody.isKinematic = false;
					collision.collider.rigidbody.useGravity = true;
					collision.collider.rigidbody.AddForceAtPosition (new Vector3 (0, 1, 0) * (1 + GameManager.speed*0.5f), collision.contacts[0].point, ForceMode.VelocityChange);
					CarHit (collision);
				}
			} else if (collision.gameObject.CompareTag ("StaticObstacle")) {
				Vector3 hitNormal = collision.contacts [0].normal;
				float normalDot = Vector3.Dot (hitNormal, Vector3.forward);
				
				if (normalDot < -0.1f) {
					ExplodePlayer (collision.contacts [0].point);

					rigidbody.AddForce (new Vector3 (0, 1, 1) * (1 + GameManager.speed*0.2f), ForceMode.VelocityChange);
					rigidbody.AddTorque (-hitNormal);
					GameManager.Instance.CameraShake (0.15f, 1f, false);
					currentState = PlayerStates.crashing;
					
					EnemyController.instance.Overtake ();
					GameManager.gameManagerFSM.Fsm.Event ("Game Over");
				} else {
					CarHit (collision);
					if (!invincible) {
						EnemyController.instance.StartChasing ();
					}
				}
			}
		}
	}

	IEnumerator SpawnParticle (GameObject particle, Vector3 position, float delay) {
		yield return new WaitForSeconds (delay);
		Instantiate (particle, position, Quaternion.identity);
	}

	/// <summary>
	/// Takes sparks from the CFX pool one unit above the contact point and plays a capped hit sound
	/// with pitch 0.75 to 1.25.
	/// </summary>
	void CarHit (Collision collision) {
		GameManager.Instance.CameraShake (0.3f, 0.5f, false);
		GameObject sparks = CFX_SpawnSystem.GetNextObject (sparkParticle, true);
		sparks.transform.position = collision.contacts[0].point + Vector3.up;
		AudioSource hitSound = SoundManager.PlayCappedSFX (SoundManager.LoadFromGroup ("carHit"), "carHit", 1, 0.75f + Random.value / 2);
		if (hitSound != null) {
			hitSound.pan = transform.position.x / 12;
		}
	}
	
	/// <summary>
	/// Clears physics and places the car at the origin in lane 0. It also turns off invincibility
	/// and the nitro and magnet effects, but leaves the headstart particle alone.
	/// </summary>
	public void OnReset () {
		rigidbody.useGravity = false;
		rigidbody.velocity = Vector3.zero;
		transform.position = Vector3.zero;
		transform.rotation = Quaternion.identity;
		rigidbody.freezeRotation = true;
		
		invincible = false;

		lane = 0;

		DeactivateNitro ();
		DeactivateMagnet ();
	}
	
	void UpdateWheels () {
	}
	
	/// <summary>
	/// Moves the target lane one step left. If the previous turn went right, this is a reversal and
	/// is handled by SteerOppositeDirection; otherwise it counts another same-direction turn.
	/// </summary>
	public void TurnLeft () 
	{
		if (canMove) {
			lane--;
			lane = Mathf.Clamp (lane, -2, 2);
			GameManager.Instance.enginePitchModifier = 0.1f;
			if (lastTurn == 1) {
				SteerOppositeDirection (true);
			} else {
				steerCounter++;
				if (!m_animation.IsPlaying ("car-steerLeftTurn")) {
					m_animation.Play ("car-steerLeft");
				}
			}
			lastTurn = -1;
		}
	}
	
	public void TurnRight () 
	{
		if (canMove) {
			lane++;
			lane = Mathf.Clamp (lane, -2, 2);
			GameManager.Instance.enginePitchModifier = 0.1f;
			if (lastTurn == -1) {
				SteerOppositeDirection (false);
			} else {
				steerCounter++;
				if (!m_animation.IsPlaying ("car-steerRightTurn")) {
					m_animation.Play ("car-steerRight");
				}
			}
			lastTurn = 1;
		}
	}
	
	/// <summary>
	/// A reversal within 1.25 s after at least one same-direction turn gives debris, a turn
	/// animation, a full squeal and a higher engine pitch. A bare reversal within 0.5 s gives the
	/// same effects with a quieter squeal. Either way the counter and timer restart.
	/// </summary>
	void SteerOppositeDirection (bool left) 
	{
		if (steerTimer < 1.25f && steerCounter > 0) {
			if (left) {
				wheelDebrisRight.particleSystem.Play ();
				m_animation.Play ("car-steerLeftTurn");
			} else {
				wheelDebrisLeft.particleSystem.Play ();
				m_animation.Play ("car-steerRightTurn");
			}
			AudioSource tireSound = SoundManager.PlaySFX (SoundManager.Load ("tireSquealLight"));
			if (tireSound != null) { 
				tireSound.pan = transform.position.x / 12;
			}
			GameManager.Instance.enginePitchModifier = 0.2f;
		} else if (steerTimer < 0.5f) {
			if (left) {
				wheelDebrisRight.particleSystem.Play ();
				m_animation.Play ("car-steerLeftTurn");
			} else {
				wheelDebrisLeft.particleSystem.Play ();
				m_animation.Play ("car-steerRightTurn");
			}
			AudioSource tireSound = SoundManager.PlaySFX (SoundManager.Load ("tireSquealLight"), 0.85f, 0.85f);
			if (tireSound != null) { 
				tireSound.pan = transform.position.x / 12;
			}
		}
		steerCounter = 0;
		steerTimer = 0;
	}

	/// <summary>
	/// The null check allows calls before BuildCar has cached the Animation.
	/// </summary>
	public void PlayAnimation (string animName) {
		if (m_animation != null) {
			m_animation.Play (animName);
		}
	}
}
