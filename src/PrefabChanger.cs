/*
 * An editor button replaces child objects with prefabs. Each descendant whose name, up to the
 * first space, matches a prefab's name is swapped for a new instance of that prefab, placed at the
 * same position, rotation and parent, and the original is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

public class PrefabChanger : MonoBehaviour
{
    public List<Transform> prefabs;

    [Button]
    void Change()
    {
        // The array includes this object itself, so it is replaced too if its name matches.
        Transform[] all = transform.GetComponentsInChildren<Transform>();
        for (int i = 0; i < all.Length; i++)
        {
            Transform current = all[i];
            // Objects destroyed earlier in the loop, such as children of a replaced object,
            // compare equal to null under Unity's equality and are skipped.
            if (current != null)
            {
                string pName = all[i].name.Split(' ')[0];
                Transform prefab = prefabs.Find(x => x.name == pName);

                if (prefab != null)
                {
                    GameObject go = Instantiate(prefab.gameObject, current.position, current.rotation);
                    Transform tr = go.transform;
                    tr.SetParent(current.parent);
                    tr.name = prefab.name;

                    DestroyImmediate(current.gameObject);
                }

            }
        }
    }
}
