using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Only holds text references; nothing here writes to them.
/// </summary>
public class UiRideHud : MonoBehaviour {

    public Text txt_speed;
    public Text txt_accel;

    public Text txt_threatDist;

    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
