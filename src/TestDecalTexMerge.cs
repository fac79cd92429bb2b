/*
 * An editor button builds a 512 by 512 texture that takes RGB from tex_sp0 and alpha from the red
 * channel of tex_sm. It encodes the result as PNG and writes it to the Assets folder plus
 * pathName. The file is named after texToReplace, or 2.png when that is unset.
 */
using UnityEngine;
using Sirenix.OdinInspector;

public class TestDecalTexMerge : MonoBehaviour
{
    public Texture2D tex_sp0;
    public Texture2D tex_sm;
    public Texture2D texToReplace;
    Texture2D tex_sp;

    [SerializeField] string pathName;

    [Button]
    void Combine()
    {
        if (tex_sm != null && tex_sp0 != null)
        {
            tex_sp = new Texture2D(512, 512);
            // GetPixels needs readable textures. The loop indexes both arrays at the same
            // position, so the sources must match in size. SetPixels on the 512 by 512 target
            // expects 262144 pixels.
            Color[] colSm = tex_sm.GetPixels();
            Color[] colSp0 = tex_sp0.GetPixels();

            Color[] cols_ = new Color[colSm.Length];
            for (int i = 0; i < colSm.Length; i++)
                cols_[i] = new Color(colSp0[i].r, colSp0[i].g, colSp0[i].b, colSm[i].r);


            tex_sp.SetPixels(cols_);
            tex_sp.Apply();

            var bytes = tex_sp.EncodeToPNG();

            var dir = Application.dataPath + pathName;

            if (texToReplace)
            {
                System.IO.File.WriteAllBytes(dir + "/" + texToReplace.name + ".png", bytes);
            }

            else
            {
                System.IO.File.WriteAllBytes(dir + "/" + "2.png", bytes);
            }
        }
    }

}
