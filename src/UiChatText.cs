using UnityEngine;

/// <summary>
/// Text component type held by SceneControl.R.progressTxt; nothing reads or writes it.
/// </summary>
public class UiChatText : MonoBehaviour {
}
