/*
 * Runs the endless road: pooled scenery pieces and instantiated obstacle segments sit in two
 * linked lists, front to back, spaced 120 units apart along z. While the game or intro plays,
 * Update slides both lists toward negative z. When the front item passes -135 it is removed, and a
 * coroutine appends a replacement 120 units beyond the last item, so neither list empties. The
 * number of scenery pieces passed drives stage changes, and GameManager events trigger bomb
 * explosions and a full rebuild on reset.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class LevelManager : MonoBehaviour {
	
	public Transform roadParent;
	public GameObject[] startObstacles;
	public Stage[] stages;
	private LinkedList<GameObject> obstaclesList = new LinkedList<GameObject>();
	
	public static Transform sceneryParent;
	private LinkedList<Transform> sceneryList = new LinkedList<Transform>();

	private float obstacleDistance = 120;

	//Pooling
	private PathologicalGames.SpawnPool sceneryPool;
	//Impact Effect
	public GameObject bombImpact;

	// PowerUp Spawn
	public GameObject powerUpPrefab;
	private int distance = 0;
	private int powerUpCounter = 0;

	public int currentStage = 0;
	private int currentScenery = 0;
	/// <summary>
	/// Index of the last obstacle prefab spawned, used to avoid the same pick twice in a row; -1
	/// means none yet.
	/// </summary>
	private int lastObstacleNumber = -1;

	void OnEnable () {
		GameManager.onReset += OnResetLevel;
		GameManager.onBomb += OnBomb;
	}

	void OnDisable () {
		GameManager.onReset -= OnResetLevel;
		GameManager.onBomb -= OnBomb;
	}

	void Start() {
		// Static so other scripts can reach the scenery root, which is found by the object name
		// "Scenery".
		sceneryParent = GameObject.Find( "Scenery" ).transform;
		sceneryPool = PathologicalGames.PoolManager.Pools["Scenery"];

		InitializeObstacles();
		for(int i = 0; i < 2; i++) {
			Transform newScenery = sceneryPool.Spawn(stages[currentStage].scenery[Random.Range(0, stages[currentStage].scenery.Length)]);
			newScenery.transform.parent = sceneryParent.transform;
			newScenery.Translate(0.0f, 0.0f, i*120);
			sceneryList.AddLast(newScenery);
		}
	}
	
	/// <summary>
	/// The first and last startEndSceneries entries of a stage's scenery array are its opening and
	/// closing pieces. Example with 10 sceneries, startEndSceneries 2 and length 8: stagesCount 0
	/// or 1 picks index 0 or 1, stagesCount 7 picks 8 or 9, and anything between picks 2 to 7.
	/// Update has already advanced stagesCount and may have switched stage, so a new stage begins
	/// with an opening piece.
	/// </summary>
	IEnumerator NewStage() {
		yield return null;
		Transform newScenery;
		if (stages[currentStage].startEndSceneries > 0){
				if (stages[currentStage].stagesCount < stages[currentStage].startEndSceneries){
					currentScenery = Random.Range(0, stages[currentStage].startEndSceneries);
					newScenery = sceneryPool.Spawn(stages[currentStage].scenery[currentScenery]);
				}
				else if (stages[currentStage].stagesCount >= (stages[currentStage].length - 1)){
					// The int Random.Range excludes its upper bound, so scenery.Length lets the last
					// closing scenery be picked too.
					currentScenery = Random.Range(stages[currentStage].scenery.Length - stages[currentStage].startEndSceneries, stages[currentStage].scenery.Length);
					newScenery = sceneryPool.Spawn(stages[currentStage].scenery[currentScenery]);
				}
				else{
					currentScenery = Random.Range(stages[currentStage].startEndSceneries, stages[currentStage].scenery.Length - stages[currentStage].startEndSceneries);
					newScenery = sceneryPool.Spawn(stages[currentStage].scenery[currentScenery]);
				}
		}
		else{
			currentScenery = Random.Range(0, stages[currentStage].scenery.Length);
			newScenery = sceneryPool.Spawn(stages[currentStage].scenery[currentScenery]);
		}
		Transform lastScenery = sceneryList.Last.Value; // get transform of last object and calculate offset by using it
		newScenery.transform.position = new Vector3(0, 0, lastScenery.position.z + 120);
		newScenery.transform.parent = sceneryParent.transform;
		sceneryList.AddLast(newScenery); // add new object to the end of the queue

		yield return null;
	}

	private void InitializeObstacles() {
		for (int i = 0; i < 2; i++) {
			GameObject newObstacle;
			// The first segment is startObstacles[0] and the second a random entry from index 1
			// up, so startObstacles needs at least two entries.
			if (i == 0) {
				// First pick the road segment which has no obstacles
				newObstacle = HierarchicalPrefabUtility.Instantiate(startObstacles[0]);
			} else if (i == 1){
				// Second pick the road which has only cars
				newObstacle = HierarchicalPrefabUtility.Instantiate(startObstacles[Random.Range(1, startObstacles.Length)]);
			}else{
				int number = Random.Range(0, stages[currentStage].obstacles.Length);
					if (number == lastObstacleNumber){
						number++;
						if (number >= stages[currentStage].obstacles.Length){
							number = 0;
						}
					}
				newObstacle = HierarchicalPrefabUtility.Instantiate(stages[currentStage].obstacles[number]);
				lastObstacleNumber = number;
			}
			newObstacle.transform.position = new Vector3(0.0f, 0.0f, i * obstacleDistance);
			obstaclesList.AddLast(newObstacle);
			distance++;
		}
	}

	IEnumerator NewObstacles() {
		yield return null;

		GameObject lastObstacle = obstaclesList.Last.Value; // get transform of last object and calculate offset by using it
		// A repeat of the previous obstacle moves to the next index and wraps to 0: with 3
		// obstacles and last 2, a roll of 2 becomes 0.
		int newObstacleNumber = Random.Range(0, stages[currentStage].obstacles.Length);
		if (newObstacleNumber == lastObstacleNumber){
			newObstacleNumber++;
			if (newObstacleNumber >= stages[currentStage].obstacles.Length){
				newObstacleNumber = 0;
			}
		}
		lastObstacleNumber = newObstacleNumber;
		GameObject newObstacle = HierarchicalPrefabUtility.Instantiate(stages[currentStage].obstacles[newObstacleNumber]);
		newObstacle.transform.position = new Vector3(0.0f, 0.0f, lastObstacle.transform.position.z + obstacleDistance);
		obstaclesList.AddLast(newObstacle);
		yield return null;
		// Counted per new segment. Past GameManager.powerUpDistance, the first SpawnPoint child
		// gets a power-up parented to the segment, so it moves with the segment. The counter
		// resets only when a spawn point was found.
		powerUpCounter++;

		if (powerUpCounter > GameManager.powerUpDistance){
			foreach (Transform child in newObstacle.transform){
				if (child.CompareTag("SpawnPoint")){
					GameObject newPowerUp = Instantiate(powerUpPrefab) as GameObject;
					newPowerUp.transform.position = child.position;
					newPowerUp.transform.parent = newObstacle.transform;
					powerUpCounter = 0;
					break;
				}
			}
		}

		yield return null;

	}


	void Update() {
		// Move each object untill it is behind the player
		if (GameManager.currentState == GameManager.GameStates.gamePlaying || GameManager.currentState == GameManager.GameStates.introPlaying){
			Transform firstScenery = sceneryList.First.Value;
			// At most one scenery piece and one obstacle segment are recycled per frame.
			if (firstScenery.position.z < -135) {
				sceneryList.RemoveFirst(); // remember current first object and remove it from the queue
				firstScenery.parent = transform;
				sceneryPool.Despawn(firstScenery);
				stages[currentStage].stagesCount++;
				// After length pieces the stage changes to a random different one, before NewStage
				// picks from it. A roll equal to the current stage moves up one and wraps: with 3
				// stages and current 2, a roll of 2 becomes 0.
				if (stages[currentStage].stagesCount >= stages[currentStage].length){
					stages[currentStage].stagesCount = 0;
					int number = Random.Range(0, stages.Length);
					if (number == currentStage){
						number++;
					}
					if (number >= stages.Length){
						number = 0;
					}
					currentStage = number;
				}
				StartCoroutine(NewStage());
			}
			GameObject firstObstacle = obstaclesList.First.Value;
			if (firstObstacle.transform.position.z < -135){
				obstaclesList.RemoveFirst();
				// Segments are destroyed rather than pooled, taking any power-up parented to them
				// along.
				Destroy(firstObstacle);
				StartCoroutine(NewObstacles());
				distance++;
			}

			foreach (Transform scenery in sceneryList) {
				scenery.Translate(0.0f, 0.0f, -GameManager.speed * Time.deltaTime);
			}

			foreach (GameObject obstacle in obstaclesList) {
				obstacle.transform.Translate(0.0f, 0.0f, -GameManager.speed * Time.deltaTime);
			}
		}
	}

	public string GetCurrentObstacleSet() {
		foreach (GameObject obstaclePair in obstaclesList) {
			// Returns the segment whose z lies in (-120, 0] with "_(Clone)" removed from its name,
			// or an empty string if there is none.
			if (obstaclePair.transform.position.z <= 0 && obstaclePair.transform.position.z > -obstacleDistance) {
				return obstaclePair.name.Replace("_(Clone)", string.Empty);
			}
		}
		return string.Empty;
	}

	// Clear nearby obstacles
	public void ClearObstacles() {
		foreach (GameObject obstaclePair in obstaclesList){
			foreach (Transform child in obstaclePair.transform){
				if (child.CompareTag("Obstacle") || child.CompareTag("Destructible") || child.CompareTag("Animated")){
					// Destroy takes effect after the current frame, so removing children here does
					// not disturb the loops over the hierarchy.
					if (child.transform.position.z < 90){
						Destroy(child.gameObject);
					}
				}
			}
		}
	}
	/// <summary>
	/// Objects up to powerUpValues[0].Duration in z explode in a wave, with a delay of z times
	/// 0.01: one at z 60 goes after 0.6 seconds. Anything at z 15 or less, including objects
	/// behind, goes at once.
	/// </summary>
	private void OnBomb (GameManager.PowerUpType powerUp){
		foreach (GameObject obstaclePair in obstaclesList){
			foreach (Transform child in obstaclePair.transform){
				if (child.CompareTag("Obstacle") || child.CompareTag("Destructible")){
					if (child.transform.position.z > 15 && child.transform.position.z < GameData.Instance.powerUpValues[0].Duration){
						StartCoroutine(BombImpact(child, child.transform.position.z * 0.01f));
					}
					else if (child.transform.position.z <= 15){
						StartCoroutine(BombImpact(child, 0));
					}
				}
				else if (child.CompareTag("Animated")){
					// The animation is stopped so the group's Obstacle children can be thrown by
					// physics; each child uses the group's z for its delay.
					if (child.transform.position.z < GameData.Instance.powerUpValues[0].Duration){
						if (child.animation != null){
							child.animation.Stop();
							child.animation.enabled = false;
						}
						foreach (Transform subChild in child){
							if (subChild.CompareTag("Obstacle")){
								if (child.transform.position.z > 15){
									StartCoroutine(BombImpact(subChild, child.transform.position.z * 0.01f));
								}
								else{
									StartCoroutine(BombImpact(subChild, 0));
								}
							}
						}
					}
				}
			}
		}
	}
	/// <summary>
	/// The null checks matter because the object can be destroyed during either wait, for example
	/// by ClearObstacles or a reset.
	/// </summary>
	IEnumerator BombImpact(Transform child, float time) {
		if (time > 0){
			yield return new WaitForSeconds(time);
		}
		if (child != null){
			SoundManager.PlayCappedSFX(SoundManager.LoadFromGroup("explosion"), "explosion", 1f, 0.5f + Random.value);

			GameObject impact = CFX_SpawnSystem.GetNextObject(bombImpact, true);
			impact.transform.position = child.transform.position + Vector3.up;
			// Parented to the farthest scenery piece so the effect scrolls with the road.
			impact.transform.parent = sceneryList.Last.Value.transform;
			child.collider.enabled = false;
			child.rigidbody.isKinematic = false;
			child.rigidbody.useGravity = true;
			child.rigidbody.AddExplosionForce (50f, Vector3.zero, 60f, 10.0f, ForceMode.VelocityChange);
			child.rigidbody.AddTorque (10, 0, 0, ForceMode.VelocityChange);

		}
		yield return new WaitForSeconds(0.75f);
		if (child != null){
			if (child.transform.parent.CompareTag("Animated")){
				Destroy(child.parent.gameObject);
			}else{
				Destroy(child.gameObject);
			}

		}

	} 
	/// <summary>
	/// Resets the counters and every stage's progress, and rebuilds the two start segments. All
	/// scenery then returns to the pool, and two fresh stage-0 pieces are spawned at offsets 0 and
	/// 120.
	/// </summary>
	private void OnResetLevel() {
		distance = 0;
		powerUpCounter = 0;
		foreach (Stage stage in stages){
			stage.stagesCount = 0;
		}
		currentStage = 0;
		foreach (GameObject obstaclePair in obstaclesList){
			Destroy(obstaclePair);
		}
		obstaclesList.Clear();
		InitializeObstacles();

		foreach (Transform scenery in sceneryList) {
				scenery.parent = transform;
				sceneryPool.Despawn(scenery);
		}
		sceneryList.Clear();
		for(int i = 0; i < 2; i++) {
			Transform newScenery = sceneryPool.Spawn(stages[currentStage].scenery[Random.Range(0, stages[currentStage].scenery.Length)]);
			newScenery.transform.parent = sceneryParent.transform;
			newScenery.Translate(0, 0, i * 120);
			sceneryList.AddLast(newScenery);
		}
	}
}
