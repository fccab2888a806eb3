/*
 * Once the object's z falls below distance, plays the named animation and a rock sound at a speed
 * set by game speed plus randomness, restarting both whenever the animation stops.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AnimatedObstacleObject : MonoBehaviour {

	public string animationName;
	public float distance;

	void Start () {
		
	}

	void Update () {
		if (transform.position.z < distance) {
			if (!animation.isPlaying) {
				// At game speed 20 with Random.value 0.5 this is 1 + 0.5 - 0.25 = 1.25, used as
				// both animation speed and sound pitch.
				float randomness = ((GameManager.speed / 20) + Random.value - 0.25f);
				animation[animationName].speed = randomness;
				animation.Play (animationName);
				SoundManager.PlaySFX (gameObject, SoundManager.Load ("rock-01"), false, 1, randomness);
				audio.maxDistance = 60;
				audio.rolloffMode = AudioRolloffMode.Linear;
				audio.PlayDelayed (GameManager.speed / 8);
			}
		}
	}

	IEnumerator PlaySound (float speed) {
		yield return new WaitForSeconds (1);
		if (gameObject != null) {
		}
	}
}
