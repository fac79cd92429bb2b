/*
 * Fades the title menu in and out over half a second with a canvas group, optionally blurring the
 * 3D view as the menu hides. Its buttons hide the menu and switch to the other panels.
 */
using UnityEngine;

public class UiTitleMain : MonoBehaviour {

    [SerializeField] CanvasGroup cg;

    [SerializeField] UiInventoryManager uiInven;
    [SerializeField] UiCharacterManager uiCharacter;
    [SerializeField] UiGamble uiGamble;
    [SerializeField] UiGetGold uiGetGold;
    [SerializeField] BeautifyEffect.Beautify beatify;

	public void Show(bool _isBlur3D = true) {
        cg.alpha = 0;
        gameObject.SetActive(true);
        // Cancelling this object's tweens also drops a pending deactivate from Hide, so a Show
        // during a fade-out keeps the menu up.
        LeanTween.cancel(gameObject);
        LeanTween.value(gameObject, (t) => {
            cg.alpha = Mathf.Lerp(0, 1, t);
            if (_isBlur3D) {
                beatify.blurIntensity = Mathf.Lerp(4, 0, t);
            }
        }, 0, 1, 0.5f).setOnComplete(()=> {
            // Input turns on only once the fade-in ends, while Hide turns it off at once.
            cg.interactable = true;
            cg.blocksRaycasts = true;
        });
    }

    public void Hide(bool _isBlur3D = true) {
        cg.interactable = false;
        cg.blocksRaycasts = false;
        LeanTween.cancel(gameObject);
        LeanTween.value(gameObject, (t) => {
            cg.alpha = Mathf.Lerp(1, 0, t);
            if (_isBlur3D) {
                beatify.blurIntensity = Mathf.Lerp(0, 4, t);
            }
        }, 0, 1, 0.5f);
        LeanTween.delayedCall(gameObject, 0.5f, () => {
            gameObject.SetActive(false);
        });
    }

    public void OnClick_gamble() {
        Hide(true);
        uiInven.Hide();
        uiCharacter.Hide();
        uiGamble.Show();
    }

    public void OnClick_character() {
        // The character view hides the menu without the blur.
        Hide(false);
        uiInven.Hide();
        uiCharacter.Show(true);
    }

    public void OnClick_freeGold() {
        Hide(true);
        uiInven.Hide();
        uiGetGold.Show();
    }

    public void OnClick_play() {
        print("play...");
    }

}
