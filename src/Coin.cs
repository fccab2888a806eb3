/*
 * Spins a coin, pulls it toward the player while magnetized, and on the player's first touch
 * during gameplay adds to GameManager.coins and hides it. Plain coins build a series: pickups less
 * than half a second apart raise the series count and the sound pitch.
 */
using UnityEngine;

public class Coin : MonoBehaviour {
	
	public bool golden;
	private bool magnetized;
	private bool pickedUp;
	private Renderer rendererReference;
	public GameObject pickupParticle;
	
	void Awake () {
		rendererReference = gameObject.GetComponentInChildren <Renderer>();
		magnetized = false;
		pickedUp = false;
	}
	
	void Update () {
		transform.eulerAngles += new Vector3 (0, 200 * Time.deltaTime, 0);

		if (magnetized) {
			transform.position = Vector3.MoveTowards (transform.position, GameManager.playerPosition, (GameManager.speed + 2.5f) * Time.deltaTime);
		}
	}
	
	void OnTriggerEnter (Collider other) {
		if (GameManager.currentState == GameManager.GameStates.gamePlaying)
		{
			// pickedUp stops a second trigger contact from counting the same coin twice, because
			// the object stays active after it is hidden.
			if (other.CompareTag ("Player") && !pickedUp) {
				magnetized = false;
				pickedUp = true;
				if (golden) {
					// A golden coin is worth 25 plain coins, and both are scaled by the
					// multiplier.
					GameManager.coins += 25 * GameManager.multiplier;
					transform.GetChild(1).renderer.enabled = false;
					SoundManager.PlaySFX (SoundManager.Load ("golden-nut"));
				} else {
					GameManager.coins += 1 * GameManager.multiplier;

					if (GameManager.coinPickupTimer < 0.5f) {
						GameManager.coinSeries++;
						GameManager.coinPickupTimer = 0;
						// Pitch example: series 10 gives 0.75 + 0.25 = 1.0, and the clamp holds it
						// at 1.5 from series 30 on.
						SoundManager.PlaySFX (SoundManager.Load ("coinPickup01"), 0.3f, Mathf.Clamp (0.75f + GameManager.coinSeries * 0.025f, 0, 1.5f));
					} else {
						SoundManager.PlaySFX (SoundManager.Load ("coinPickup01"), 0.3f, 0.75f);
						GameManager.coinSeries = 0;
						GameManager.coinPickupTimer = 0;
					}
				}
				GameObject effect = CFX_SpawnSystem.GetNextObject (pickupParticle, true);
				effect.transform.position = transform.position + Vector3.up;
				rendererReference.enabled = false;
			} else if (other.CompareTag ("Magnet")) {
				magnetized = true;
			}
		}
	}
}
