using UnityEngine;

public class PowerUpContainer : MonoBehaviour {
	public GameObject particle;
	GameManager.PowerUpType thisPowerUp;
	void Awake () {
		// The int Random.Range excludes 5, so the four power-up types are equally likely.
		int random = Random.Range(1, 5);
		switch (random){
		case 1:
			thisPowerUp = GameManager.PowerUpType.bomb;
			break;
		case 2:
			thisPowerUp = GameManager.PowerUpType.nitro;
			break;
		case 3:
			thisPowerUp = GameManager.PowerUpType.slow;
			break;
		case 4:
			thisPowerUp = GameManager.PowerUpType.magnet;
			break;
		}
	}
	// Use this for initialization
	void Start () {

	}
	
	// Update is called once per frame
	void Update () {

	}
	void OnTriggerEnter(Collider other){
		if(GameManager.currentState == GameManager.GameStates.gamePlaying && other.CompareTag ("Player")){
			GameManager.PowerUpPickedUp(thisPowerUp);
			GameObject effect = CFX_SpawnSystem.GetNextObject(particle, true);
			effect.transform.position = transform.position + Vector3.up * 2;
			// The effect is parented to the first scenery child so it scrolls with the road.
			effect.transform.parent = LevelManager.sceneryParent.GetChild(0);
			AudioSource source = SoundManager.PlaySFX(SoundManager.Load("crash-woodCrate"), 1f, 1f);
			if (source != null) {
				// Pans the sound by x position, so x = 6 gives a pan of 0.5.
				source.pan = transform.position.x / 12f;
			}
			// The renderer is hidden and the trigger turned off, so the power-up is not picked up
			// again. The object stays in place until its parent segment is destroyed.
			GetComponentInChildren<Renderer>().enabled = false;
			collider.enabled = false;
		}
	}
}
