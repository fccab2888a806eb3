using UnityEngine;

public class LoadingScreen : MonoBehaviour {

	// Use this for initialization
	void Start () {
		// Loads the scene named "Game" immediately.
		Application.LoadLevel ("Game");
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
