/*
 * Relays this renderer's OnBecameVisible and OnBecameInvisible callbacks to inspector-assigned
 * UnityEvents.
 */
using UnityEngine;

public class VisibilityChecker : MonoBehaviour 
{
	[SerializeField] UnityEngine.Events.UnityEvent eBecameVisible;
	[SerializeField] UnityEngine.Events.UnityEvent eBecameInvisible;

	void OnBecameVisible() {
		eBecameVisible.Invoke();
	}

	void OnBecameInvisible() {
		eBecameInvisible.Invoke();
	}
}
