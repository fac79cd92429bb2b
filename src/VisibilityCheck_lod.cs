/*
 * CheckVisivility sets isVisible true when any listed renderer is visible, false otherwise,
 * including with none.
 */
using UnityEngine;

public class VisibilityCheck_lod : MonoBehaviour
{
	[SerializeField] Renderer[] renderers;

	public bool isVisible;

	public void CheckVisivility() {
		bool isVisible_ = false;
		for (int i = 0; i < renderers.Length; i++) {
			if (renderers[i].isVisible) {
				isVisible_ = true;
				break;
			}
		}
		isVisible = isVisible_;
		
	}
}
