using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Empty behaviour with no fields or logic.
/// </summary>
public class UiRepairAndUpgrade : MonoBehaviour {
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
