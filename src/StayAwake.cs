/*
 * Keeps the first instance alive across scene loads, destroys later duplicates and stops the
 * screen from sleeping.
 */
using UnityEngine;

public class StayAwake : MonoBehaviour {

	private static bool created = false;

	void Awake() {
		if (!created) {
			DontDestroyOnLoad(gameObject);
			created = true;
		}
		else {
			Destroy(gameObject);
		}
        Screen.sleepTimeout = SleepTimeout.NeverSleep; // this turns off screen sleeping
    }
}
