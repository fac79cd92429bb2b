/*
 * Loops a canvas renderer's alpha along alphaCurve, running t through 0 to 1 speedFactor times per
 * second.
 */
using UnityEngine;

[RequireComponent(typeof (CanvasRenderer))]
public class UiAniFadeInAndOut : MonoBehaviour {

    CanvasRenderer cr;
    void Awake () {
        cr = GetComponent<CanvasRenderer>();
    }
    public float speedFactor = 1;
    float t;
    public AnimationCurve alphaCurve;
    // Update is called once per frame
    void Update () {
        t += Time.deltaTime * speedFactor;
        t = Mathf.Repeat(t, 1);
        cr.SetAlpha(alphaCurve.Evaluate(t));
    }
}
