/*
 * Keeps drifting a canvas renderer's colour: every changeInterval seconds it starts a new blend
 * from the current colour to a random one inside the HSV ranges.
 */
using UnityEngine;

public class UiAniColorChanger : MonoBehaviour {
    [SerializeField]
    float changeInterval = 1;
    [SerializeField]
    MinMax varH;
    [SerializeField]
    MinMax varS;
    [SerializeField]
    MinMax varV;
    float changeIntervalI;
    CanvasRenderer cr;
    void Awake () {
        cr = GetComponent<CanvasRenderer>();
        // Reciprocal so t0 runs 0 to 1 over one interval: an interval of 2 s adds 0.5 per second.
        changeIntervalI = 1/changeInterval;
    }
    void Start () {
        startColor = Color.HSVToRGB(Random.Range(varH.min, varH.max), Random.Range(varS.min, varS.max), Random.Range(varV.min, varV.max));
        endColor = Color.HSVToRGB(Random.Range(varH.min, varH.max), Random.Range(varS.min, varS.max), Random.Range(varV.min, varV.max));
    }
    float t;
    float t0;
    Color startColor;
    Color endColor;
    void Update () {
        t += Time.deltaTime;
        if (t > changeInterval) {
            t = 0;
            t0 = 0;
            startColor = cr.GetColor();
            endColor = Color.HSVToRGB(Random.Range(varH.min, varH.max), Random.Range(varS.min, varS.max), Random.Range(varV.min, varV.max));
        }
        t0 += Time.deltaTime*changeIntervalI;
        // Lerp clamps, so the colour holds at endColor if t0 passes 1.
        cr.SetColor(Color.Lerp(startColor, endColor, t0));

    }
}
