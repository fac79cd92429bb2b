/*
 * Fades a full-screen sprite overlay in and out with LeanTween, optionally with a Beautify blur.
 * Show activates the object, enables blur, and tweens the sprite alpha from 0 to _alpha and the
 * blur intensity from 0 to 4. Hide runs the same mapping backwards and, when the tween completes,
 * deactivates the object and turns the blur off.
 */
using UnityEngine;
using BeautifyEffect;

public class SprScreen : MonoBehaviour
{
    [SerializeField] bool useBeautify;
    [SerializeField] Beautify beautify;
    [SerializeField] SpriteRenderer spr;
    [SerializeField] Color c;

    public void Show(float _alpha, float _duration = 0.3f)
    {
        // Alpha is reset to 0 before activation so the overlay does not appear at its previous
        // colour.
        spr.color = new Color(c.r, c.g, c.b, 0f);
        gameObject.SetActive(true);

        if(useBeautify)
            beautify.blur = true;

        LeanTween.value(gameObject, (t) =>
        {
            if (useBeautify)
                beautify.blurIntensity = Mathf.Lerp(0f, 4f, t);
            spr.color = new Color(c.r, c.g, c.b, Mathf.Lerp(0f, _alpha, t));
        }, 0f, 1f, _duration)
        .setEaseOutQuint();
        
    }


    public void Hide(float _alpha, float _duration = 0.3f)
    {
        print(_duration);
        // The tween runs t from 1 to 0. With _alpha 0.6, the sprite fades from alpha 0.6 to 0 and
        // the blur from 4 to 0.
        LeanTween.value(gameObject, (t) =>
        {
            if (useBeautify)
                beautify.blurIntensity = Mathf.Lerp(0f, 4f, t);
            spr.color = new Color(c.r, c.g, c.b, Mathf.Lerp(0f, _alpha, t));
        }, 1f, 0f, _duration)
        .setEaseOutSine()
        .setOnComplete(() =>
        {
            gameObject.SetActive(false);
            if (useBeautify)
                beautify.blur = false;

        });

    }


}
