/*
 * Fades a blurred overlay in and out. Show turns it on and tweens the blur from 0 to 4 and the
 * alpha from 0 to 0.6 over 0.3s; Hide runs t from 1 back to 0 and turns the object off when the
 * tween ends.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using BeautifyEffect;

public class UiScreen : MonoBehaviour {
    [SerializeField] Beautify beautify;
    [SerializeField] CanvasRenderer cr;

    public void Show() {
        gameObject.SetActive(true);

        LeanTween.value(gameObject,(float t) => {
            if(beautify)    {beautify.blurIntensity = Mathf.Lerp(0, 4, t);}
            cr.SetAlpha(Mathf.Lerp(0, 0.6f, t));

        }, 0,1,0.3f);
    }

    public void Hide()
    {
        LeanTween.value(gameObject, (float t) =>
        {
            if (beautify) { beautify.blurIntensity = Mathf.Lerp(0, 4, t); }
            cr.SetAlpha(Mathf.Lerp(0, 0.6f,t) );
        }, 1, 0, 0.3f).setOnComplete(() => {
            gameObject.SetActive(false);
        } );
    }
}
