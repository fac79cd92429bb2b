using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

public class PrefabChanger : MonoBehaviour
{
    public List<Transform> prefabs;

    [Button]
    void Change()
    {
        // Holds the root and every descendant, including inactive ones.
        Transform[] all = transform.GetComponentsInChildren<Transform>();
        for (int i = 0; i < all.Length; i++)
        {
            Transform p = all[i];
            // Entries destroyed earlier in the loop compare equal to null and are skipped here.
            if (p != null)
            {
                // Uses the text before the first space, so "Rock (3)" matches a prefab named
                // "Rock".
                string pName = all[i].name.Split(' ')[0];
                Transform p2 = prefabs.Find(x => x.name == pName);

                if (p2 != null)
                {
                    GameObject go = Instantiate(p2.gameObject, p.position, p.rotation);
                    Transform tr = go.transform;
                    tr.SetParent(p.parent);
                    tr.name = p2.name;

                    DestroyImmediate(p.gameObject);
                }

            }
        }
    }
}
