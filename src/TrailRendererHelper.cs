using UnityEngine;

/// <summary>
/// Switches a skid mark's trail with this behaviour: off, it emits nothing; on again, it starts a fresh
/// trail, so no mark runs across the map when the car is moved.
/// </summary>
public class TrailRendererHelper : MonoBehaviour {

	private TrailRenderer trail;

	void Awake() {
		trail = GetComponent<TrailRenderer>();
	}

	void OnEnable() {
		trail.Clear();
		trail.emitting = true;
	}

	void OnDisable() {
		trail.emitting = false;
	}
}
