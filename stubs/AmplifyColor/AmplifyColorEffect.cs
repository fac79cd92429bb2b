// Stand-in for Amplify Color's AmplifyColorEffect: a plain component holding the grading values the scripts copy.
using UnityEngine;

public class AmplifyColorEffect : MonoBehaviour
{
    public float BlendAmount;
    public Texture LutTexture;
    public float Exposure;
}
