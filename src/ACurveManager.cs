/*
 * Holds four animation curves set in the Inspector and keeps the first instance to awaken in the
 * static ins field.
 */
using UnityEngine;

public class ACurveManager : MonoBehaviour {

    public static ACurveManager ins;

    public AnimationCurve zozzz;
    public AnimationCurve zzhoo;
    public AnimationCurve zoohz;
    public AnimationCurve zhhho;

    // Use this for initialization
    void Awake () {
		// A second instance leaves ins pointing at the first one.
		if (ins)
        {
            return;
        }
        ins = this;
	}
}
