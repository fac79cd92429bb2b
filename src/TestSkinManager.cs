/*
 * On Start, lays out a preview grid: one column per skin in skins and one row per entry in its
 * gradeSpecifics, each instance showing that skin's material for that grade. The SetSkins button
 * fills skins with every Skin under Resources/Skin that shares skin's prefabToView.
 */
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;
using System.Linq;

public class TestSkinManager : MonoBehaviour
{
	[SerializeField] Skin skin;
	[SerializeField] TestDecalTexMerge util;

	[SerializeField] List<Skin> skins;

	[SerializeField] List<Transform> insTrs;

	[SerializeField] Vector2 offset;

	void Start() {
		Set();
	}

	[Button]
	void SetSkins() {
		skins.Clear();
		print(Resources.LoadAll<Skin>("Skin").Length);
		skins = Resources.LoadAll<Skin>("Skin").ToList().FindAll(x => x.prefabToView == skin.prefabToView);
	}

	void Set() {
		for (int i = 0; i < insTrs.Count; i++) {
			// Old previews are destroyed first, so calling Set again doesn't stack instances.
			Destroy(insTrs[i].gameObject);
		}
		insTrs.Clear();
		for (int i = 0; i < skins.Count; i++) {
			Skin skin = skins[i];
			for (int j = 0; j < skin.gradeSpecifics.Count; j++) {
				Transform new_ = Instantiate(skin.prefabToView);
				// E.g. offset (3, 2), skin index 1 and grade row 2 land at (3, 4, 0).
				new_.position = new Vector3(i * offset.x, j * offset.y, 0);
				new_.GetComponent<TestSkinTexMerge>().ApplySkinMat(skin, (Grade)j);
				insTrs.Add(new_);
			}
		}
	}

}
