/*
 * Base component for world objects a player can act on. OnInteract asks the subscribers of
 * e_onInteractStart, or else checks isOnInteracting. It then runs a single Interaction after a
 * progress bar, or offers several in a selection popup, each starting after its own progress bar.
 * Toggle highlights the gathered renderers through their emission colour. IEnum_hold makes the
 * object follow the controllable stored by OnInteract until placement is confirmed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Sirenix.OdinInspector;

public class Interactable : SerializedMonoBehaviour
{
    /// <summary>
    /// Busy flag checked only when nothing subscribes to e_onInteractStart; Container keeps it in
    /// step with its availability.
    /// </summary>
    public bool isOnInteracting;

    public List<Interaction> interactions;
    /// <summary>
    /// Per-call popup data, rebuilt from interactions on each OnInteract.
    /// </summary>
    List<string> titles = new List<string>();
    List<bool> isEnableds = new List<bool>();
    List<UnityAction> acts = new List<UnityAction>();

    [HideInInspector] public Actor actor;
    [HideInInspector] public Transform tr;

    Rigidbody rg;

    Controllable ctrl;

    public List<Renderer> renderers = new List<Renderer>();
    protected virtual void Awake()
    {
        tr = transform;
        rg = GetComponent<Rigidbody>();
        actor = GetComponentInParent<Actor>();

        // The object's own renderer joins the highlight list only if it has interactions, and it
        // is never added twice.
        if (interactions != null && interactions.Count > 0)
        {
            Renderer re = GetComponent<Renderer>();
            if (re && !renderers.Contains(re))
            {
                renderers.Add(re);
            }
        }
    }
    public virtual void Toggle(bool isOn)
    {
        if (interactions == null)
        {
            MonoBehaviour.print("interaction is null");
            return;
        }

        if (interactions.Count <= 0)
        {
            return;
        }

        if (isOn)
        {
            for (int i = 0; i < renderers.Count; i++)
            {
                // The emission colour is written per material instance; Color.black turns the
                // highlight off.
                renderers[i].material.SetColor("_EmissionColor", new Color(0.1f, 0.2f, 0));
            }
        }
        else
        {
            for (int i = 0; i < renderers.Count; i++)
            {
                renderers[i].material.SetColor("_EmissionColor", Color.black);
            }
        }

    }

    public delegate bool del_onInteractStar();
    /// <summary>
    /// With several subscribers, Invoke returns the last subscriber's result.
    /// </summary>
    public event del_onInteractStar e_onInteractStart;
    public virtual void OnInteract(Controllable _ctrl)
    {
        if (interactions == null)
        {
            return;
        }

        if (interactions.Count <= 0)
        {
            return;
        }

        // OnInteractionStart 이벤트 등록되어 있으면, 
        if (e_onInteractStart != null)
        {
            // A subscriber's false aborts the interaction; its true also skips the isOnInteracting
            // check below.
            bool canInteract = e_onInteractStart.Invoke();
            if (canInteract == false)
            {
                return;
            }
        }
        else
        {
            // isOnInteracting인지 체크할 것
            if (isOnInteracting)
            {
                if (_ctrl.isLocal)
                {
                    Jui.ins.ShowToast(Jui.Type.Error, JLang.Get("It's now on use. Please try again later.", "사용 중입니다. 잠시후 다시 시도하세요"), 1.5f);
                }

                return;
            }
        }

        titles.Clear();
        isEnableds.Clear();
        acts.Clear();
        // The hold loop turns the object with the controller that interacts with it.
        ctrl = _ctrl;
        // Hides the interact button once an interaction begins.
        UiControl.ins.r.btn_interact.SetActive(false);

        bool isInteractionSingle = interactions.Count == 1;
        for (int i = 0; i < interactions.Count; i++)
        {
            Interaction interaction = interactions[i];
            if (isInteractionSingle)
            {
                // The object leaves layer 20 for interctionT seconds, then returns to it.
                gameObject.layer = 0;
                LeanTween.delayedCall(interaction.interctionT, () => { gameObject.layer = 20; });
                // Single interaction: a progress bar runs for requiredTime, then the interaction
                // starts directly without a popup.
                StartCoroutine(Jui.ins.IEnum_showProgress(JLang.Get("Processing", "진행중"), interaction.requiredTime, true, () =>
                {
                    interaction.Start(this, _ctrl);
                }));
            }
            else
            {
                titles.Add(interaction.GetName());
                // interaction is declared inside the loop, so each popup entry's closure starts
                // its own Interaction rather than the last one.
                acts.Add(() => 
                {
                    StartCoroutine(Jui.ins.IEnum_showProgress(JLang.Get("Processing", "진행중"), interaction.requiredTime, true, () =>
                    {
                        interaction.Start(this, _ctrl);
                    }));
                });
            }

            if (!isInteractionSingle)
            {
                isEnableds.Add(true);
            }
        }
        if (!isInteractionSingle)
        {
            // Every option is enabled; choosing one runs its progress bar and then Start.
            Jui.ins.Show_selectPopup("???", titles, isEnableds, acts, 600, false);
        }

    }

    public virtual IEnumerator IEnum_hold()
    {
        rg.isKinematic = true;
        GetComponent<Collider>().isTrigger = true;
        float t = 0;
        bool canBePlaced = false;

        bool isSetAsCanBePlaced = true;
        bool isSetAsCanBePlacedNot = true;
        while (true)
        {
            if (Input.GetKey(KeyCode.I))
            {
                if (canBePlaced)
                {
                    break;
                }
            }

            tr.rotation = ctrl.tr.rotation;

            t += Time.deltaTime;
            // At 60 fps, t passes 0.1 after seven frames, about 0.117 s.
            if (t > 0.1f)
            {
                t = 0;
                // check can be placed
                canBePlaced = true;
                if (canBePlaced)
                {
                    isSetAsCanBePlaced = true;
                    if (isSetAsCanBePlacedNot)
                    {
                        isSetAsCanBePlacedNot = false;
                        ToggleCanbePlacedShader(true);
                    }
                }
                else
                {
                    isSetAsCanBePlacedNot = true;
                    if (isSetAsCanBePlaced)
                    {
                        isSetAsCanBePlaced = false;
                        ToggleCanbePlacedShader(false);
                    }
                }
            }

            yield return null;
        }
    }

    void ToggleCanbePlacedShader(bool canBePlaced)
    {
    }

}
