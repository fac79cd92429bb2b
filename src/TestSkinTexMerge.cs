/*
 * Puts a skin's grade material on every listed renderer. Single-material renderers get it
 * outright; on multi-material ones slot 0 is replaced and so is every other slot whose material
 * name matches the first slot's, while the rest keep theirs.
 */
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

public class TestSkinTexMerge : MonoBehaviour
{
	[SerializeField] Transform[] roots;
	[SerializeField] List<Renderer> renderers;

	public void ApplySkinMat(Skin _skin, Grade _grade) {
		Material newMat = _skin.GetMatIns( (int)_grade);
		for (int i = 0; i < renderers.Count; i++) {
			Renderer renderer = renderers[i];
			if (renderer.materials.Length > 1) {
				// A fresh array is assigned whole, since changes to the array returned by
				// materials don't reach the renderer.
				Material[] newMats = new Material[renderer.materials.Length];
				for (int j = 1; j < newMats.Length; j++) {
					if (renderer.materials[j].name == renderer.material.name) {
						newMats[j] = newMat;
					} else {
						newMats[j] = renderer.materials[j];	
					}
				}
				newMats[0] = newMat;
				renderer.materials = newMats;
			} else {
				renderers[i].material = newMat;
			}
		}
	}

	/// <summary>
	/// Editor button: rebuilds renderers from every root's children, each renderer once.
	/// </summary>
	[Button] void AddRenderersFromRoot() {
		renderers.Clear();
		for (int i = 0; i < roots.Length; i++) {
			Transform root = roots[i];
			Renderer[] renderers_ = root.GetComponentsInChildren<Renderer>();
			for (int j = 0; j < renderers_.Length; j++) {
				//particle은 머테리얼 안바꾸고 addMat...
				if (renderers_[j].GetComponent<ParticleSystem>() == null && !renderers.Contains(renderers_[j])) {
					renderers.Add(renderers_[j]);
				}
			}
		}
	}
}
