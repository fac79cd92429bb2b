/*
 * Describes a character or item skin. It holds the prefabs to apply and view, per-grade stat
 * multipliers and options, and per-grade materials. A material's albedo and specular maps come
 * from blending three grade textures through an RGB mask, optionally darkened by an AO map and
 * overlaid with decals. MakeMatIns bakes these maps into persistentDataPath. The editor buttons
 * A_TempGSTransfer and then B_MakeAGSTextureFiles bake them into Resources/Skin/Tex, where
 * GetMatIns loads them by skin name and grade. ApplyOptionsTo hands an actor clones of the options
 * unlocked at a grade.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Sirenix.OdinInspector;

public class Skin : Actor, ICloneable, IUpgaradable {

    //-------------------------------

    public bool isMetallicSetup;

    public Type type;

    public Actor prefabToApply;

    /// <summary>
    /// 로비에서 보여질 스킨 프리팹
    /// </summary>
    public Transform prefabToView;

    /// <summary>
    /// 로비에서 보여질 프리팹의 스케일
    /// </summary>
    public Vector3 viewScale = Vector3.one;

    /// <summary>
    /// 이 스킨을 추가하면서 함께 계산될 스텟(익셉션)
    /// </summary>
    public List<StatMulti> statMultis;

    /// <summary>
    /// 이 스킨을 추가하면서 함께 계산될 옵션
    /// </summary>
    public List<Option> options;

    //========================== Textures
    [FoldoutGroup("Textures")]
    [SerializeField]
    bool removeTempData;

    /// <summary>
    /// Read only by B_MakeAGSTextureFiles, which then deletes a grade's existing albedo and
    /// specular files before regenerating them.
    /// </summary>
    [FoldoutGroup("Textures")]
    [SerializeField]
    bool overWriteNewTexture;

    /// <summary>
    /// 최대 4개 텍스쳐까지 밖에 만들 수 없으므로,
    /// 나머지는 데칼로 적용한다.
    /// </summary>
    [FoldoutGroup("Textures")]
    [SerializeField]
    Material matRef;
    /// <summary>
    /// Resource names under Skin/TexRef. A_TempGSTransfer fills them, and B_MakeAGSTextureFiles
    /// uses them to reload the AO and mask textures.
    /// </summary>
    [FoldoutGroup("Textures")]
    [SerializeField]
    string aoName;
    [FoldoutGroup("Textures")]
    [SerializeField]
    string rgbName;

    /// <summary>
    /// One entry per grade, indexed by grade number. It holds the names of that grade's three
    /// source textures and the tint that GetMatIns sets as _Color.
    /// </summary>
    [FoldoutGroup("Textures")]
    public List<GradeRef> grs;

    /// <summary>
    /// Optional ambient-occlusion map. When a blend uses it, the albedo is multiplied by it pixel
    /// by pixel.
    /// </summary>
    [FoldoutGroup("Temp")]
    [SerializeField]
    Texture2D ao;
    /// <summary>
    /// Mask whose r, g and b channels weight the grade's r, g and b textures at each pixel.
    /// </summary>
    [FoldoutGroup("Temp")]
    [SerializeField]
    Texture2D rgb;
    /// <summary>
    /// In metallic setup, this replaces the generated map as _MetallicGlossMap.
    /// </summary>
    [FoldoutGroup("Temp")]
    [SerializeField]
    Texture metallic;
    [FoldoutGroup("Temp")]
    [SerializeField]
    Texture normal;
    /// <summary>
    /// Per-grade source textures. Element j yields the grade j material in MakeMatIns.
    /// </summary>
    [FoldoutGroup("Temp")]
    public List<GradeSpecific> gradeSpecifics;

    //colors
    Texture2D albedo;
    /// <summary>
    /// Pixel buffers reused across grades. The blend loops read 512×512 = 262144 entries, so every
    /// source texture must hold at least that many pixels.
    /// </summary>
    Color[] ao_;
    Color[] rgb_;
    Color[] r_;
    Color[] g_;
    Color[] b_;
    Color[] rm_;
    Color[] gm_;
    Color[] bm_;
    /// <summary>
    /// One pixel array per decal in the grade's texs list, composited in list order.
    /// </summary>
    Color[][] pixelss;

    /// <summary>
    /// Used only by ChangeTex to swap one source texture for another across all grades.
    /// </summary>
    [FoldoutGroup("Temp")]
    [SerializeField]
    Texture2D texOld;
    [FoldoutGroup("Temp")]
    [SerializeField]
    Texture2D texNew;
    [FoldoutGroup("Temp")]
    [SerializeField]
    Texture2D texNew_m;

    /// <summary>
    /// Grade index used by the two buttons below. Values past the end are clamped to the last
    /// element: with 3 grades, 7 becomes 2.
    /// </summary>
    [FoldoutGroup("Temp")]
    [SerializeField]
    int targetIdx;
    [FoldoutGroup("Temp")]
    [Button]
    void DuplicateGradeSpecific()
    {
        var idx = Mathf.Min(gradeSpecifics.Count - 1, targetIdx);
        // The copy shares the same textures but gets its own decal list, so later edits to one
        // list leave the other alone.
        var temp = gradeSpecifics[idx].Duplicate();
        gradeSpecifics.Add(temp);
    }

    [FoldoutGroup("Temp")]
    [Button]
    void CopyRtoGB()
    {
        var idx = Mathf.Min(gradeSpecifics.Count - 1, targetIdx);
        var temp = gradeSpecifics[idx];
        // All three mask channels then blend the same surface and specular texture.
        temp.g = temp.r;
        temp.b = temp.r;

        temp.gm = temp.rm;
        temp.bm = temp.rm;
    }

    [FoldoutGroup("Temp")]
    [Button]
    void ChangeTex()
    {
        // Only slots holding texOld change. Each changed slot gets texNew and its specular partner
        // gets texNew_m.
        for (int i = 0; i < gradeSpecifics.Count; i++)
        {
            var gs = gradeSpecifics[i];
            if (gs.r == this.texOld)
            {
                gs.r = texNew;
                gs.rm = texNew_m;
            }
            if (gs.g == this.texOld)
            {
                gs.g = texNew;
                gs.gm = texNew_m;
            }
            if (gs.b == this.texOld)
            {
                gs.b = texNew;
                gs.bm = texNew_m;
            }
        }
    }



    /// <summary>
    /// Resources paths omit extensions, so name`grade`a and name`grade`sp match the .jpg and .png
    /// files that B_MakeAGSTextureFiles writes. _grade must be a valid grs index. Each call creates
    /// a new Material from matRef. If a file is absent, Resources.Load yields null and that slot
    /// gets no texture.
    /// </summary>
    public Material GetMatIns(int _grade)
    {
        var albedo = Resources.Load<Texture2D>("Skin/Tex/" + name + "`" + _grade + "`a");
        var rm = Resources.Load<Texture2D>("Skin/Tex/" + name + "`" + _grade + "`sp");
        Material matIns = new Material(matRef);
        matIns.mainTexture = albedo;
        matIns.SetColor("_Color", grs[_grade].color);
        matIns.SetTexture("_SpecGlossMap", rm);
        return matIns;
    }

    /// <summary>
    /// 최초 게임 실행시 딱 한번.
    /// </summary>
    void MakeMatIns()
    {
        // For each grade, cached files named name_j and name_j_s under persistentDataPath are
        // reused; otherwise the maps are blended and then cached.
        for (int j = 0; j < gradeSpecifics.Count; j++)//grades
        {
            GradeSpecific gs = gradeSpecifics[j];
            Texture2D tex = new Texture2D(512, 512);
            Texture2D texs = new Texture2D(512, 512);

            var path = Application.persistentDataPath;
            var fn = path + "/" + name + "_" + j;
            var fns = path + "/" + name + "_" + j + "_s";
            // Both cache files must exist. If only one does, both are regenerated and overwritten.
            if (File.Exists(fn) && File.Exists(fns))
            {
                var bytes = File.ReadAllBytes(fn);

                tex.LoadImage(bytes);
                var bytess = File.ReadAllBytes(fns);
                texs.LoadImage(bytess);
            }
            else
            {
                int cnt = 512 * 512;
                Color[] resp = new Color[cnt];
                Color[] respm = new Color[cnt];

                if (ao)
                {
                    ao_ = ao.GetPixels();
                }
                if (rgb)
                {
                    rgb_ = rgb.GetPixels();
                    r_ = gs.r.GetPixels();
                    g_ = gs.g.GetPixels();
                    b_ = gs.b.GetPixels();
                    rm_ = gs.rm.GetPixels();
                    gm_ = gs.gm.GetPixels();
                    bm_ = gs.bm.GetPixels();
                }

                // Albedo is the mask-weighted sum of the three textures times AO, with decals
                // layered on top. This branch's specular is not multiplied by AO.
                if (ao && rgb && gs.texs.Count > 0)
                {
                    print("a");
                    pixelss = new Color[gs.texs.Count][];
                    for (int i = 0; i < gs.texs.Count; i++)
                    {
                        pixelss[i] = gs.texs[i].GetPixels();
                    }
                    for (int i = 0; i < cnt; i++)
                    {
                        // Color math is per channel, alpha included. A mask pixel of (0.5, 0.5, 0)
                        // gives half the r texture plus half the g texture, then times the AO
                        // pixel.
                        resp[i] = (r_[i] * rgb_[i].r + g_[i] * rgb_[i].g + b_[i] * rgb_[i].b) * ao_[i];
                        respm[i] = (rm_[i] * rgb_[i].r + gm_[i] * rgb_[i].g + bm_[i] * rgb_[i].b);
                        for (int l = 0; l < gs.texs.Count; l++)
                        {
                            // Alpha-over per decal. With decal alpha 0.25, the result keeps 75% of
                            // the current colour and adds the decal colour times 0.25. A black
                            // decal over white therefore gives 0.75 grey.
                            resp[i] = resp[i] * (1 - pixelss[l][i].a) + pixelss[l][i] * pixelss[l][i].a;
                        }
                    }
                }
                else if (ao && rgb && gs.texs.Count <= 1)
                {
                    for (int i = 0; i < cnt; i++)
                    {
                        var rgbOne = rgb_[i];
                        resp[i] = (r_[i] * rgbOne.r + g_[i] * rgbOne.g + b_[i] * rgbOne.b) * ao_[i];
                        respm[i] = (rm_[i] * rgbOne.r + gm_[i] * rgbOne.g + bm_[i] * rgbOne.b) * ao_[i];
                    }
                }
                else if (!ao && !rgb)
                {
                    print("c");
                    pixelss = new Color[gs.texs.Count][];
                    for (int i = 0; i < gs.texs.Count; i++)
                    {
                        pixelss[i] = gs.texs[i].GetPixels();
                    }
                    for (int i = 0; i < cnt; i++)
                    {
                        for (int l = 0; l < gs.texs.Count; l++)
                        {
                            resp[i] = resp[i] * (1 - pixelss[l][i].a) + pixelss[l][i] * pixelss[l][i].a;
                        }
                    }
                }
                else if (!ao && rgb && gs.texs.Count > 0)
                {
                    print("d");
                    var materialTex = (Texture2D)matRef.mainTexture;
                    // If the first decal is matRef's own main texture, it is removed from gs.texs
                    // itself so it is not layered a second time.
                    if (gs.texs[0] == materialTex)
                    {
                        gs.texs.RemoveAt(0);
                    }
                    pixelss = new Color[gs.texs.Count][];
                    for (int i = 0; i < gs.texs.Count; i++)
                    {
                        pixelss[i] = gs.texs[i].GetPixels();
                    }
                    for (int i = 0; i < cnt; i++)
                    {
                        resp[i] = (r_[i] * rgb_[i].r + g_[i] * rgb_[i].g + b_[i] * rgb_[i].b);
                        // Only the red and alpha channels of the specular sources are blended;
                        // green and blue are written as 0.
                        respm[i] = new Color(
                        rgb_[i].r * rm_[i].r + rgb_[i].g * gm_[i].r + rgb_[i].b * bm_[i].r,
                        0, 0,
                        rgb_[i].r * rm_[i].a + rgb_[i].g * gm_[i].a + rgb_[i].b * bm_[i].a
                        );

                        for (int l = 0; l < gs.texs.Count; l++)
                        {
                            resp[i] = resp[i] * (1 - pixelss[l][i].a) + pixelss[l][i] * pixelss[l][i].a;
                        }
                    }
                }
                else if (!ao && rgb && gs.texs.Count <= 0)
                {
                    print("e");
                    for (int i = 0; i < cnt; i++)
                    {
                        resp[i] = (r_[i] * rgb_[i].r + g_[i] * rgb_[i].g + b_[i] * rgb_[i].b);
                        respm[i] = (rm_[i] * rgb_[i].r + gm_[i] * rgb_[i].g + bm_[i] * rgb_[i].b);
                    }
                }
                // With ao present but rgb absent, no branch matches and both maps are written as
                // transparent black.
                tex.SetPixels(resp);
                tex.Apply();
                texs.SetPixels(respm);
                texs.Apply();
                // The albedo is saved as JPG; the specular map as PNG, so a reload keeps the
                // smoothness written to its alpha above.
                var bytes = tex.EncodeToJPG();
                File.WriteAllBytes(fn, bytes);
                var bytess = texs.EncodeToPNG();
                File.WriteAllBytes(fns, bytess);
            }



            // Each grade gets its own copy of matRef, so per-grade textures do not touch the
            // shared material.
            Material matIns = new Material(matRef);
            matIns.mainTexture = tex;
            // In metallic setup, the generated map is replaced whenever a metallic texture is set.
            // Otherwise the generated map is the specular-gloss map.
            if (isMetallicSetup)
            {
                matIns.SetTexture("_MetallicGlossMap", texs);
                if (metallic)
                {
                    matIns.SetTexture("_MetallicGlossMap", metallic);
                }
            }
            else
            {
                matIns.SetTexture("_SpecGlossMap", texs);
            }
            if (normal)
            {
                matIns.SetTexture("_BumpMap", normal);
            }

            gs.matIns = matIns;
        }
    }

    public void ApplyOptionsTo(Actor _to, int _grade, int _lv)
    {
        if (options == null)
        {
            return;
        }
        if (options.Count == 0)
        {
            return;
        }
        // Grade n unlocks the first n options: with 5 options and grade 2, options[0] and
        // options[1] are applied. A grade of 0 or below yields an empty list, which still replaces
        // the actor's list.
        int appliedOptionCnt = Mathf.Min(options.Count, _grade);

        List<Option> optsApplied = new List<Option>();
        for (int i = 0; i < appliedOptionCnt; i++)
        {
            // Clones leave the skin's own option objects unchanged by whatever the actor does to
            // them.
            var optClone = (Option)options[i].Clone();
            optsApplied.Add(optClone);
        }
        _to.opts_applied = optsApplied;
    }

    public object Clone()
    {
        // Shallow copy, so lists such as options and gradeSpecifics are shared with the original.
        Skin skin = (Skin)this.MemberwiseClone();
        return skin;
    }

    public void ApplyLvAndOption(Actor _owner, int _lv)
    {
        if (options != null)
        {
            for (int i = 0; i < options.Count; i++)
            {
            }
        }
    }

    /// <summary>
    /// multi is indexed by grade. CreateOrUpdateStatSs multiplies a stat's initial value by
    /// multi[grade], so the array must be longer than the highest grade used.
    /// </summary>
    [Serializable]
    public class StatMulti
    {
        public StatType type;
        public float[] multi;
    }

    [Serializable]
    public class GradeSpecific
    {
        public Texture2D r, rm;
        public Texture2D g, gm;
        public Texture2D b, bm;

        public List<Texture2D> texs;

        [HideInInspector]
        public Material matIns;

        public GradeSpecific Duplicate()
        {
            var clone = new GradeSpecific
            {
                r = r,
                g = g,
                b = b,

                rm = rm,
                gm = gm,
                bm = bm
            };

            // texs must be non-null. matIns is not carried over, so the clone has no material
            // until one is built.
            List<Texture2D> texsTemp = new List<Texture2D>();

            for (int i = 0; i < texs.Count; i++)
            {
                texsTemp.Add(texs[i]);
            }
            clone.texs = texsTemp;

            return clone;
        }
    }

    /// <summary>
    /// Names are looked up under Skin/TexRef by B_MakeAGSTextureFiles. The specular partner of each
    /// is the same name plus _sp.
    /// </summary>
    [Serializable]
    public class GradeRef
    {
        public Color color;

        public string r;
        public string g;
        public string b;

        public List<string> decals;
    }

    public enum Type
    {
        Mat, MeshAndMat
    }

    [Button]
    void DuplicateOption0()
    {
        // Requires at least one option. The clone is appended at the end.
        var temp = (Option)options[0].Clone();
        options.Add(temp);
    }

    [FoldoutGroup("Temp")]
    [Button]
    void A_TempGSTransfer()
    {
        // Must run before B_MakeAGSTextureFiles, which reloads textures by these names. rgb must
        // be assigned; ao is optional.
        if (ao)
        {
            aoName = ao.name;
        }
        rgbName = rgb.name;
        // grs is rebuilt from scratch, so earlier tints reset to the default transparent black (0,
        // 0, 0, 0) that GetMatIns later applies as _Color.
        grs.Clear();
        for (int i = 0; i < gradeSpecifics.Count; i++)
        {
            var gsTemp = gradeSpecifics[i];
            var grTemp = new GradeRef();
            grTemp.r = gsTemp.r.name;
            grTemp.g = gsTemp.g.name;
            grTemp.b = gsTemp.b.name;
            grs.Add(grTemp);
        }
    }

    [FoldoutGroup("Temp")]
    [Button]
    void B_MakeAGSTextureFiles()
    {
        // Writes under Application.dataPath, the project Assets folder in the editor. Each grade i
        // produces name`i`a.jpg and name`i`sp.png, the names GetMatIns loads. gradeSpecifics must
        // be at least as long as grs.
        var pathOrigin = Application.dataPath + "/Resources/Skin/Tex/" + name;

        for (int i = 0; i < grs.Count; i++)
        {
            var gs = gradeSpecifics[i];
            var gr = grs[i];

            int cnt = 512 * 512;
            var path = pathOrigin + "`" + i;

            var fn = path + "`a.jpg";
            var fnss = path + "`s.bytes";//사용X
            var fngs = path + "`g.bytes";//사용X
            var fnsp = path + "`sp.png";

            if (overWriteNewTexture)
            {
                if (File.Exists(fn))
                {
                    File.Delete(fn);
                }
                if (File.Exists(fnsp))
                {
                    File.Delete(fnsp);
                }
            }

            Texture2D tex = new Texture2D(512, 512);
            Texture2D texss = new Texture2D(512, 512);
            Texture2D texg = new Texture2D(512, 512);
            Texture2D texsp = new Texture2D(512, 512);

            Color[] resp = new Color[cnt];
            Color[] respg = new Color[cnt];//사용X
            Color[] respss = new Color[cnt];//사용X
            Color[] respsp = new Color[cnt];

            // Textures are reloaded by name so baking works even after removeTempData has cleared
            // the references.
            this.ao = Resources.Load<Texture2D>("Skin/TexRef/" + this.aoName);
            this.rgb = Resources.Load<Texture2D>("Skin/TexRef/" + this.rgbName);

            gs.r = Resources.Load<Texture2D>("Skin/TexRef/" + gr.r);
            gs.rm = Resources.Load<Texture2D>("Skin/TexRef/" + gr.r + "_sp");
            gs.g = Resources.Load<Texture2D>("Skin/TexRef/" + gr.g);
            gs.gm = Resources.Load<Texture2D>("Skin/TexRef/" + gr.g + "_sp");
            gs.b = Resources.Load<Texture2D>("Skin/TexRef/" + gr.b);
            gs.bm = Resources.Load<Texture2D>("Skin/TexRef/" + gr.b + "_sp");

            if (ao)
            {
                ao_ = ao.GetPixels();
            }
            rgb_ = rgb.GetPixels();
            r_ = gs.r.GetPixels();
            g_ = gs.g.GetPixels();
            b_ = gs.b.GetPixels();
            rm_ = gs.rm.GetPixels();
            gm_ = gs.gm.GetPixels();
            bm_ = gs.bm.GetPixels();

            // With AO, both albedo and specular are darkened by it. Without AO, both are the plain
            // mask-weighted sums.
            if (ao)
            {
                for (int j = 0; j < cnt; j++)
                {
                    Color rgbOne = rgb_[j];
                    Color rmOne = (rm_[j] * rgbOne.r + gm_[j] * rgbOne.g + bm_[j] * rgbOne.b) * ao_[j];
                    resp[j] = (r_[j] * rgbOne.r + g_[j] * rgbOne.g + b_[j] * rgbOne.b) * ao_[j];
                    respsp[j] = rmOne;
                }
            }
            else
            {
                for (int j = 0; j < cnt; j++)
                {
                    Color rgbOne = rgb_[j];
                    Color rmOne = rm_[j] * rgbOne.r + gm_[j] * rgbOne.g + bm_[j] * rgbOne.b;
                    resp[j] = r_[j] * rgbOne.r + g_[j] * rgbOne.g + b_[j] * rgbOne.b;
                    respsp[j] = rmOne;
                }
            }

            tex.SetPixels(resp);
            texsp.SetPixels(respsp);

            tex.Apply();
            texsp.Apply();

            var bytes = tex.EncodeToJPG();
            var bytesp = texsp.EncodeToPNG();

            File.WriteAllBytes(fn, bytes);
            File.WriteAllBytes(fnsp, bytesp);

            // Clears the loaded references after baking, so the skin stops holding the source
            // textures between bakes.
            if (removeTempData)
            {
                this.ao = null;
                this.rgb = null;
                gs.r = null;
                gs.rm = null;
                gs.g = null;
                gs.gm = null;
                gs.b = null;
                gs.bm = null;
            }
        }

    }

}
