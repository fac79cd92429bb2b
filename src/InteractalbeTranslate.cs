/*
 * Interactable that animates its transform between an A and a B pose for position, rotation and
 * scale, flipping direction after each completed run. OnInteract replaces the base flow entirely.
 * It may require a keycode item, which is consumed on first use, or refuse while a password is
 * set. Otherwise it starts IEnum_translate, which blocks new runs until it finishes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class InteractalbeTranslate : Interactable
{
    public AudioClip ac_onInteract;
    public AudioClip ac_onLocked;
    public AudioClip ac_onUnlock;
    public float duration = 1;

    public bool isMove;
    public Vector3 posA;
    public Vector3 posB;

    public bool isRotate;
    public Vector3 angA;
    public Vector3 angB;

    public bool isScale;
    public Vector3 scaA;
    public Vector3 scaB;

    /// <summary>
    /// True once the object rests at the B pose; flipped at the end of each run.
    /// </summary>
    bool isOn;
    bool isOnTranslate;
    AudioSource aSource;

    public bool canLock;
    /// <summary>
    /// Nonzero means locked: a pawn item with matching Keycode data unlocks it.
    /// </summary>
    [SerializeField] float keycode;
    [SerializeField] string password;
    [SerializeField] List<JLang.LongData> dials_locked;

    protected override void Awake()
    {
        base.Awake();
        aSource = GetComponent<AudioSource>();
    }
    public override void OnInteract(Controllable _ctrl)
    {
        // The override never calls base.OnInteract, so interactions, isOnInteracting and
        // e_onInteractStart play no part here.
        if (isOnTranslate)
        {
            return;
        }

        // Only a Pawn's items are searched; the first record whose data holds a Keycode entry
        // equal to keycode is the key.
        if (keycode != 0)
        {
            Pawn pawn = (_ctrl as Pawn);
            SlotItemS key = null;
            for (int i = 0; i < pawn.s.thingSs.Count; i++)
            {
                ActorData d = pawn.s.thingSs[i].datas.Find(x => x.type == ActorData.Type.Keycode && x.v == keycode);
                if (d != null)
                {
                    key = pawn.s.thingSs[i];
                    break;
                }
            }
            if (key != null)
            {
                // 키사용
                pawn.s.thingSs.Remove(key);
                // Clearing keycode unlocks the object for good, so later interactions skip the key
                // search.
                keycode = 0;
                StartCoroutine("IEnum_translate");
            }
            else
            {
                // 키부족
                // 잠겻다는 대사,
                gameObject.layer = 0;
                // The object is on layer 0 during the locked dialog and is restored to layer 20
                // when the dialog ends.
                StartCoroutine(Jui.ins.IEnum_showDialog(dials_locked, () =>
                {
                    gameObject.layer = 20;
                }));

                // 레이어 캔슬 (한번 더 눌러야 나옴)
            }

            return;
        }
        // Proceeds only when password equals string.Empty.
        if (password != string.Empty)
        {
            return;
        }

        StartCoroutine("IEnum_translate");
    }
    IEnumerator IEnum_translate()
    {
        gameObject.layer = 0;
        isOnTranslate = true;
        float t = 0;
        // t reaches 1 after duration seconds. With duration 2, speed is 0.5 and t grows by about
        // 0.0083 per frame at 60 fps, so a run takes about 120 frames.
        float speed = 1 / duration;

        if (aSource && ac_onInteract)
        {
            aSource.PlayOneShot(ac_onInteract);
        }

        while (t < 1)
        {
            t += Time.deltaTime * speed;

            if (isOn)
            {
                if (isMove)
                {
                    // Each enabled channel follows the shared curve from B back to A.
                    tr.localPosition = Vector3.Lerp(posB, posA, ACurveManager.ins.zzhoo.Evaluate(t));
                }
                if (isRotate)
                {
                    tr.localEulerAngles = Vector3.Lerp(angB, angA, ACurveManager.ins.zzhoo.Evaluate(t));
                }
                if (isScale)
                {
                    tr.localScale = Vector3.Lerp(scaB, scaA, ACurveManager.ins.zzhoo.Evaluate(t));
                }
            }
            else
            {
                if (isMove)
                {
                    tr.localPosition = Vector3.Lerp(posA, posB, ACurveManager.ins.zzhoo.Evaluate(t));
                }
                if (isRotate)
                {
                    tr.localEulerAngles = Vector3.Lerp(angA, angB, ACurveManager.ins.zzhoo.Evaluate(t));
                }
                if (isScale)
                {
                    tr.localScale = Vector3.Lerp(scaA, scaB, ACurveManager.ins.zzhoo.Evaluate(t));
                }
            }

            yield return null;
        }

        isOnTranslate = false;
        isOn = !isOn;
        gameObject.layer = 20;
    }
}
