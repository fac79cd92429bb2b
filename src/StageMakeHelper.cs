/*
 * Editor tools for tidying a stage. SaveRendererInfos groups every MeshRenderer found by material
 * name up to the first space. It records each renderer's slots as indices into those groups and
 * lists rarely used materials as warnings. LoadRendererInfos remaps materials under chosen roots
 * to the saved group material of the same base name and adjusts colliders by name prefix, so it
 * depends on matInfos from a prior save. OrderBy sorts the direct children of chosen roots
 * alphabetically.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

public class StageMakeHelper : MonoBehaviour {

    /// <summary>
    /// One renderer's name and, per material slot, the index into matInfos, or -1.
    /// </summary>
    [Serializable]
    public class RendererInfo
    {
        public string name;
        public int[] matIdxs;
    }

    /// <summary>
    /// One material group: the first material seen with a given base name, plus the renderers using
    /// any material of that name.
    /// </summary>
    [Serializable]
    public class MatInfo
    {
        public Material mat;
        public List<MeshRenderer> rens;
    }

    [FoldoutGroup ("Details")] [SerializeField] List<MatInfo> matInfos;
    [FoldoutGroup ("Details")] [SerializeField] List<RendererInfo> meshRenInfos;

    [ReadOnly] [SerializeField] int matCnt;

    /// <summary>
    /// Materials used by this many renderers or fewer are copied into matInfosWarning.
    /// </summary>
    [SerializeField] int minRenderersForOneMat = 3;
    [SerializeField] List<MatInfo> matInfosWarning;

    [Button]
    public void SaveRendererInfos ()
    {

        matInfos.Clear();

        MeshRenderer[] meshRens = FindObjectsOfType<MeshRenderer> ();

        for (int i = 0; i < meshRens.Length; i++) {

            for (int j = 0; j < meshRens[i].sharedMaterials.Length; j++) {

                if (meshRens[i].sharedMaterials[j] != null) {

                    // Cutting at the first space makes "Stone (Instance)" and "Stone" share one
                    // group.
                    string matName = meshRens[i].sharedMaterials[j].name.Split (' ') [0];

                    MatInfo matInfo = matInfos.Find (x => x.mat.name.Split (' ') [0] == matName);

                    if (matInfo == null) {
                        matInfo = new MatInfo ();
                        matInfo.mat = meshRens[i].sharedMaterials[j];
                        matInfos.Add (matInfo);
                    }

                    if (matInfo.rens == null)
                        matInfo.rens = new List<MeshRenderer> ();

                    // A renderer that uses the same group in two slots is added twice. The list is
                    // re-sorted by name after each add.
                    matInfo.rens.Add (meshRens[i]);
                    matInfo.rens = matInfo.rens.OrderBy (x => x.name).ToList ();

                }
            }
        }

        matInfos = matInfos.OrderBy (x => x.mat.name).ToList ();

        //---------------RendererInfo 

        meshRenInfos.Clear ();

        for (int i = 0; i < meshRens.Length; i++) {

            RendererInfo rInfo = new RendererInfo ();
            rInfo.name = meshRens[i].name;
            rInfo.matIdxs = new int[meshRens[i].sharedMaterials.Length];

            for (int j = 0; j < meshRens[i].sharedMaterials.Length; j++) {
                // Matching here is by reference, not by base name. A slot holding a different
                // same-named material, or null, therefore gets -1.
                rInfo.matIdxs[j] = matInfos.FindIndex (x => x.mat == meshRens[i].sharedMaterials[j]);
            }

            meshRenInfos.Add (rInfo);
        }

        //--------------------Warning
        matInfosWarning.Clear ();

        for (int i = 0; i < matInfos.Count; i++) {
            // The count includes duplicate entries. With the default of 3, a material used by
            // three renderers is flagged.
            if (matInfos[i].rens.Count <= minRenderersForOneMat) {

                MatInfo matInfo = new MatInfo ();
                matInfo.mat = matInfos[i].mat;
                matInfo.rens = new List<MeshRenderer> ();

                // Copies into a fresh list so the warning entry does not share the group's list.
                for (int j = 0; j < matInfos[i].rens.Count; j++) {
                    matInfo.rens.Add (matInfos[i].rens[j]);
                }

                matInfosWarning.Add (matInfo);
            }
        }

        matCnt = matInfos.Count;
    }

    [SerializeField] List<Transform> rootsForCleanUp;

    [Button]
    public void LoadRendererInfos ()
    {
        
        for (int k = 0; k < rootsForCleanUp.Count; k++) {
            
            MeshRenderer[] meshRens = rootsForCleanUp[k].GetComponentsInChildren<MeshRenderer> ();

            for (int i = 0; i < meshRens.Length; i++) {

                // The new array starts all null. Any slot that is null or has no matching group
                // ends up empty rather than keeping its old material.
                Material[] mats = new Material[meshRens[i].sharedMaterials.Length];

                for (int j = 0; j < meshRens[i].sharedMaterials.Length; j++) {

                    if (meshRens[i].sharedMaterials[j] != null) {

                        string matName = meshRens[i].sharedMaterials[j].name.Split (' ') [0];

                        MatInfo matInfo = matInfos.Find (x => x.mat.name.Split (' ') [0] == matName);
                        Material m = matInfo != null ? matInfo.mat : null;

                        if (m == null) continue;

                            mats[j] = m;
                    }
                }

                // Reading sharedMaterials returns a copy, so the whole array must be assigned back
                // for the change to apply.
                meshRens[i].sharedMaterials = mats;

            }

            Collider[] col = rootsForCleanUp[k].GetComponentsInChildren<Collider>();
            for (int i = 0; i < col.Length; i++)
            {
                // The prefix before the first underscore picks the action. "box" swaps the
                // collider for a BoxCollider, "decal" and "deco" remove it, "con" makes a mesh
                // collider convex, and any other prefix is left alone.
                string name = col[i].name.Split('_')[0];
                switch(name)
                {
                    case "box":
                        GameObject go = col[i].gameObject;
                        // The GameObject is captured first so the BoxCollider can be added after
                        // the old collider is gone.
                        DestroyImmediate(col[i]);
                        go.AddComponent<BoxCollider>();
                        break;

                    case "decal":
                    case "deco":
                        DestroyImmediate(col[i]);
                        break;

                    case "con":
                        // Assumes a collider named "con" is a MeshCollider; any other type makes
                        // meshCol null.
                        var meshCol = (col[i] as MeshCollider);
                        meshCol.convex = true;
                        break;
                }

            }

        }

    }

    //-----------OrderBy------------

    
    [SerializeField] List<Transform> rootsForOrderBy;
    
    [Button]
    void OrderBy()
    {
        for (int i = 0; i < rootsForOrderBy.Count; i++)
        {
            // Keeps only direct children of the root, sorts them by name, and then sets their
            // sibling indices to 0, 1, 2 and so on in that order.
            var all = rootsForOrderBy[i].GetComponentsInChildren<Transform>().ToList().FindAll(x => x.parent == rootsForOrderBy[i]).OrderBy(x => x.name).ToList();
            for (int j = 0; j < all.Count; j++)
                all[j].SetSiblingIndex(j);
        }
    }
    

}
