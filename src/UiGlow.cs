using UnityEngine;

public class UiGlow : MonoBehaviour 
{
	//============================//
	// Fields
	//============================//
	[SerializeField] CanvasRenderer cr;
	[SerializeField] Transform tr;
	
	
	
	public void Show()
	{
		// Cancels a running Hide fade, so it neither dims nor deactivates the glow shown now.
		LeanTween.cancel(gameObject);
		tr.localScale = Vector3.one;
		cr.SetAlpha(0f);
		gameObject.SetActive(true);
	    LeanTween.value(gameObject, t =>
	    {
	       // For t in 0..1, Lerp(0, 1, t) equals t.
	       cr.SetAlpha(Mathf.Lerp(0, 1, t));
	    }, 0, 1, 0.1f).setEaseOutSine();
	}
	
	public void Hide()
	{
		// Fades from 1 to 0 over 0.5s and then deactivates. A Show called before it finishes
		// cancels it.
		LeanTween.value(gameObject, t =>
	    {
	       cr.SetAlpha(Mathf.Lerp(0, 1, t));
	    }, 1, 0, 0.5f).setEaseOutSine().setOnComplete(() =>
	    {
	       gameObject.SetActive(false);  
	    });
	}
}
