/*
 * Bends the world through the _QOffset vector of every listed material, alternating the road
 * between straight stretches and random curves at intervals that shrink as game speed rises. While
 * the game is playing, Update eases the horizontal offset toward the target and copies it onto the
 * skybox yaw and the camera roll; the reset event straightens everything and restarts the timer.
 */
using UnityEngine;

public class BendController : MonoBehaviour {
	
	public Material[] materials;
	public Transform skybox;
	private float timer;
	private Vector2 offset = Vector2.zero;
	public Vector2 wantedOffset = Vector2.zero;
	public float bendSpeed = 0.5f;
	public float nextCurveTime = 2.0f;
	public float curvature = 5;
	
	void Start () {
		offset.y = wantedOffset.y;
		offset.x = 0;
		foreach (Material m in materials) {
			m.SetVector ("_QOffset", offset);
		}
	}
	
	void NextCurve () {
		if (wantedOffset.x != 0){
			wantedOffset.x = 0;
			// At game speed 40 the divisor is 1, so a straight stretch lasts 5 to 10 seconds; at
			// speed 80 it lasts half as long.
			nextCurveTime = (Random.value * 5 + 5) / (GameManager.speed * 0.025f);
		}
		else{
			// Integer Random.Range excludes the upper bound, so the target is -1, 0 or 1; 0 gives
			// another straight stretch.
			wantedOffset.x = Random.Range (-1, 2);
			nextCurveTime = (Random.value * 4 + 4) / (GameManager.speed * 0.025f);
		}
	}
	
	void Update () {
		if (GameManager.currentState == GameManager.GameStates.gamePlaying)
		{
			timer += Time.deltaTime;
			
			if (timer > nextCurveTime)
			{
				timer = 0;
				NextCurve ();
			}
			
			float transition = Mathf.Sin (GameManager.speed * 0.025f * timer * bendSpeed);
			offset.x = Mathf.Lerp (offset.x, wantedOffset.x * curvature, transition);
			offset.y = wantedOffset.y;
			
			foreach (Material m in materials) {
				m.SetVector ("_QOffset", offset);
			}
			
			skybox.eulerAngles = new Vector3(275, offset.x, 0);
			
			Camera.main.transform.eulerAngles = new Vector3(Camera.main.transform.eulerAngles.x, Camera.main.transform.eulerAngles.y, offset.x * 0.35f);
		}
	}

	void OnEnable () {
		GameManager.onReset += Reset;
	}
	
	void OnDisable () {
		GameManager.onReset -= Reset;
	}
	
	void Reset () {
		nextCurveTime = 5.0f;
		offset.x = 0;
		wantedOffset.x = 0;
		timer = 0;
		
		foreach (Material m in materials) {
			m.SetVector ("_QOffset", offset);
		}
		
		skybox.eulerAngles = new Vector3(275, offset.x, 0);
	}
}
