/*
 * A blinking alarm overlay: while on, it plays a sound every 2 s and pulses the canvas group's
 * alpha; Toggle switches it and its Update on or off.
 */
using UnityEngine;
using UnityEngine.UI;

public class UiAlarm : MonoBehaviour {

    public static UiAlarm ins;
    [SerializeField]
    AudioClip aClip_alarm;
    CanvasGroup cg;
    float t;
    float t0;
    [HideInInspector]
    public bool isOn;
    void Awake () {
        ins = this;
        cg = GetComponent<CanvasGroup>();
        cg.alpha = 0;
        enabled = false;
    }
    public void Toggle (bool _isOn) {
        if (_isOn) {
            // Starting t at 2 makes the first beep play on the next frame.
            t = 2;
            t0 = 2;
        } else {
            cg.alpha = 0;
        }
        isOn = _isOn;
        enabled = _isOn;
    }
    void Update () {
        t += Time.deltaTime ;
        if (t >= 2) {
            t = 0;
            Jui.ins.aSource.PlayOneShot(aClip_alarm);
        }
        t0 += Time.deltaTime * 2;
        cg.alpha = Mathf.PingPong(t0, 1);
    }
}
