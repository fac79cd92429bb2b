/*
 * Caches the object's Transform in Awake so subclasses can use tr.
 */
using UnityEngine;

public class Platform : MonoBehaviour 
{
	protected Transform tr;

	protected void Awake() {
		tr = transform;
	}
}
