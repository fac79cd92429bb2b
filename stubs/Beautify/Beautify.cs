// Stand-in for the Beautify image effect: a plain component holding the blur settings the scripts set.
namespace BeautifyEffect
{
    public class Beautify : UnityEngine.MonoBehaviour
    {
        public bool blur;
        public float blurIntensity;
    }
}
