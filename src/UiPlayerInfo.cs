using UnityEngine;

/// <summary>
/// Empty component; Start and Update do nothing, and Unity still calls Update each frame.
/// </summary>
public class UiPlayerInfo : MonoBehaviour {
    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
