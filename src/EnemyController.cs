/*
 * A pursuing truck driven by a state machine in Update. It holds fixed negative z depths and
 * follows the player's x position. StartChasing brings it forward to chaseDistance, chases for
 * five seconds, then backs off to idleDistance and goes idle. StopChasing ends an approach or
 * chase early. Overtake hands movement to an animation instead. While it is active, any collision
 * with an obstacle or the player knocks that body away and triggers particles, sound and a camera
 * shake. Start must run first, because it finds the player and creates the helper object.
 */
using UnityEngine;
using System.Collections;
using System .Collections .Generic;

public class EnemyController : MonoBehaviour {
	
	public static EnemyController instance;
	
	public GameObject hitParticle;
	
	private GameObject animationHelper;
	private enum EnemyStates { idle, approaching, chasing, backingAway, overtake}
	private float chaseTimer = 0f;
	
	private GameObject player;
	private EnemyStates currentState;
	
	private float damping = 1.5f;
	
	private float chaseDistance = -4f;
	private float idleDistance = -7f;
	private float menuDistance = -80f;
	
	
	/// <summary>
	/// The first instance claims the static field, and any later one destroys its own component.
	/// </summary>
	void Awake(){ // Destroyable Singleton
		if (instance != null){
			Destroy(this);
		}
		else{
			instance = this;
		}
		DontDestroyOnLoad(this);	
	}
	
	// Use this for initialization
	void Start () {
		player = GameObject.FindGameObjectWithTag("Player");
		// Overtake parents the truck to this empty object.
		animationHelper = new GameObject("Helper");
		
	}
	
	// Update is called once per frame
	void Update () {
		switch(currentState){
		case EnemyStates.idle:
			
			break;
		case EnemyStates.approaching:
			// Lerp only ever closes part of the gap, so a 0.01 tolerance ends the approach. At 60
			// fps, t is about 0.025, so a 3-unit gap from -7 to -4 takes roughly 225 frames, or
			// about 3.75 s.
			if (transform.position.z < chaseDistance - 0.01f){
				transform.position = Vector3.Lerp(transform.position, new Vector3(player.transform.position.x, 0, chaseDistance), Time.deltaTime * damping);
			}
			else{
				currentState = EnemyStates.chasing;
				chaseTimer = 0f;
			}
			
			break;
		case EnemyStates.chasing:
			// StartChasing resets this timer, which extends the chase beyond five seconds.
			if (chaseTimer < 5f){
				chaseTimer += Time.deltaTime;
				// Only x eases toward the player, while z stays pinned at chaseDistance.
				float x = Mathf.Lerp(transform.position.x, player.transform.position.x, Time.deltaTime * damping);
				transform.position = new Vector3(x, 0, chaseDistance);
			}
			else{
				currentState = EnemyStates.backingAway;
				chaseTimer = 0f;
			}
			break;
		case EnemyStates.backingAway:
			if (transform.position.z > idleDistance + 0.01f){
				transform.position = Vector3.Lerp(transform.position, new Vector3(transform.position.x, 0, idleDistance), Time.deltaTime * damping);
			}
			else{
				currentState = EnemyStates.idle;
			}
			break;
			
		// The overtake animation moves the truck, so Update does nothing here.
		case EnemyStates.overtake:
			
			break;
		}
	}
	
	void OnCollisionEnter(Collision collision){
		// Collisions while idle or backing away have no effect.
		if (currentState == EnemyStates.chasing || currentState == EnemyStates.approaching || currentState == EnemyStates.overtake){
			if (collision.gameObject.CompareTag("Obstacle")){ // Obstacle!

				if (GameManager.currentState == GameManager.GameStates.gamePlaying){
					GameManager.Instance.CameraShake(0.3f, 0.3f, false);
				}
				else{
					GameManager.Instance.CameraShake(0.3f, 0.3f, true);
				}
			
				// The obstacle's parent animation is stopped so physics can take over. The
				// collider must have a parent and a rigidbody.
				if (collision.collider.transform.parent.animation != null){
					collision.collider.transform.parent.animation.Stop();
					collision.collider.transform.parent.animation.enabled = false;
				}
				collision.collider.rigidbody.isKinematic = false;
				collision.collider.rigidbody.useGravity = true;
				// Disabling the collider stops the flung obstacle from colliding again.
				collision.collider.enabled = false;
				
				collision.collider.rigidbody.AddForceAtPosition(new Vector3(0f, 1f, 2f) * 15000f, collision.contacts[0].point, ForceMode.VelocityChange);
	
				GameObject particle = CFX_SpawnSystem.GetNextObject(hitParticle, true);
				particle.transform.position = collision.contacts[0].point + Vector3.up;
				// Volume falls as the hit moves away from z=0, so a point at z=-15 gives 0.7.
				// Pitch varies between 0.66 and 1.16. Pan is x/12, so x=6 pans 0.5.
				AudioSource source = SoundManager.PlayCappedSFX(SoundManager.LoadFromGroup("carHit"), "carHit", 0.9f - Mathf.Abs(collision.contacts[0].point.z/75f), 0.66f + Random.value/2);
				if (source != null){
					source.pan = transform.position.x/12;
				}
			}
			else if (collision.gameObject.CompareTag("Player")){
				GameManager.Instance.CameraShake(0.3f, 0.5f, true);
				collision.collider.rigidbody.AddForceAtPosition(new Vector3(0f, 1f, 2f) * 15000f, collision.contacts[0].point, ForceMode.VelocityChange);
				GameObject particle = CFX_SpawnSystem.GetNextObject(hitParticle, true);
				particle.transform.position = collision.contacts[0].point + Vector3.up;
				
				AudioSource source = SoundManager.PlayCappedSFX( SoundManager.LoadFromGroup("carHit"), "carHit",  1,0.75f + Random.value/2f);
				if (source != null){
					source.pan = transform.position.x/12;
				}
			}
		}
	}
	
	
	/// <summary>
	/// Calling this while chasing restarts the five-second timer. Calling it while backing away
	/// turns the truck around, and calling it while idle respawns it behind the player. In the
	/// overtake state it does nothing.
	/// </summary>
	public void StartChasing(){
		if (currentState == EnemyStates.chasing){
			chaseTimer = 0f;
		}
		else if (currentState == EnemyStates.backingAway){
			currentState = EnemyStates.approaching;
			AudioSource source = SoundManager.PlaySFX(SoundManager.Load("truck-airbrake"));
			if (source!=null){
				source.pan = transform.position.x/12;
			}
		}
		else if (currentState == EnemyStates.idle){
			currentState = EnemyStates.approaching;
			transform.position = new Vector3(player.transform.position.x,0, idleDistance);
			StartCoroutine(PlaySFXDelayed("truck", 0.5f));
		}
	}
	
	/// <summary>
	/// Idle and overtake states are left unchanged.
	/// </summary>
	public void StopChasing(){
		if (currentState == EnemyStates.chasing || currentState == EnemyStates.approaching){
			currentState = EnemyStates.backingAway;
		}
	}
	
	public void Overtake(){
		
		if (currentState == EnemyStates.idle){
		transform.position = new Vector3(player.transform.position.x, transform.position.y, transform.position.z);	
		}
		
		animationHelper.transform.position = transform.position; // A empty that is initiated in Start(), used to Lerp the Z position of the Truck.
		// The overtake clip then plays relative to the helper placed at the truck's current
		// position.
		transform.parent = animationHelper.transform;
		
		// An x of exactly zero counts as the right side.
		if (player.transform.position.x >= 0){
			animation.Play("truck_overtake_right");
		}
		else{
			animation.Play("truck_overtake_left");
		}
		 
		currentState = EnemyStates.overtake;
		
	}
	
	/// <summary>
	/// This undoes an overtake by unparenting the truck, stopping the animation and resetting its
	/// rotation, then parks it far behind at menuDistance.
	/// </summary>
	public void Reset(){
		currentState = EnemyStates.idle;
		transform.parent = null;
		animation.Stop();
		transform.rotation = Quaternion.identity;
		transform.position = new Vector3(0, 0, menuDistance);
	}
	
	public void Idle(){
		currentState = EnemyStates.idle;
	}
	
	/// <summary>
	/// The coroutine delays the engine sound after a respawn from idle.
	/// </summary>
	IEnumerator PlaySFXDelayed( string name, float delay){
		yield return new WaitForSeconds(delay);
		SoundManager.PlaySFX(SoundManager.LoadFromGroup(name), 0.75f, 0.75f, transform.position);
	}
	
}
