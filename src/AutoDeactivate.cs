/*
 * Deactivate switches off the whole GameObject this component sits on.
 */
using UnityEngine;

public class AutoDeactivate : MonoBehaviour {
    public void Deactivate() {
        gameObject.SetActive(false);
    }
}
