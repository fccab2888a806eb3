using UnityEngine;

public class Rotate : MonoBehaviour {

	public Vector3 rotateAroundAxis = Vector3.up;
	public float speed = 0.1f;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		// Speed is applied per frame, not per second, so the rotation rate depends on the frame
		// rate.
		transform.Rotate (rotateAroundAxis, speed);
	}

	public void TurnLeft(){
		speed = -0.1f;
	}
	public void TurnRight (){
		speed = 0.1f;
	}
}
