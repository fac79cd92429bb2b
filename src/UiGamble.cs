/*
 * Runs the crate shop screen. Three crates rise into view, and a click is raycast to find which
 * crate was hit. That crate's gold price is charged, or for the bronze crate an ad can be watched
 * instead. A coroutine then shakes and spins the crate before a random prize is rolled from that
 * crate's grade table. The prize is written into the first pawn's save data and shown in the 3D
 * viewer until OK returns it to the pool. The component's enabled flag gates clicks: Show turns it
 * on, and every purchase path turns it off first so a crate cannot be bought twice.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UiGamble : MonoBehaviour
{
    [Sirenix.OdinInspector.FoldoutGroup("R")][SerializeField] CanvasGroup cg;
    [Sirenix.OdinInspector.FoldoutGroup("R")][SerializeField] CanvasGroup cg_before;
    [Sirenix.OdinInspector.FoldoutGroup("R")][SerializeField] CanvasGroup cg_after;

    [Sirenix.OdinInspector.FoldoutGroup("R")][SerializeField] UiTitleMain uiTitleMain;
    [Sirenix.OdinInspector.FoldoutGroup("R")][SerializeField] UiInventoryManager uiInven;
    [Sirenix.OdinInspector.FoldoutGroup("R")][SerializeField] UiCharacterManager uiCharacter;
    [Sirenix.OdinInspector.FoldoutGroup("R")][SerializeField] UiGetGold uiGetGold;
    [Sirenix.OdinInspector.FoldoutGroup("R")][SerializeField] UiDragPanel uiDragPanel;

    [Sirenix.OdinInspector.FoldoutGroup("R")][SerializeField] Transform tr_bronzeBox;
    [Sirenix.OdinInspector.FoldoutGroup("R")][SerializeField] Transform tr_silverBox;
    [Sirenix.OdinInspector.FoldoutGroup("R")][SerializeField] Transform tr_goldBox;
    [Sirenix.OdinInspector.FoldoutGroup("R")][SerializeField] Vector3 pos_crateClose;
    [Sirenix.OdinInspector.FoldoutGroup("R")][SerializeField] Vector3 pos_crateOpen;
    [Sirenix.OdinInspector.FoldoutGroup("R")][SerializeField] Vector3 ang_crateClose;
    [Sirenix.OdinInspector.FoldoutGroup("R")][SerializeField] Vector3 ang_crateOpen;

    [Sirenix.OdinInspector.FoldoutGroup("R")][SerializeField] Camera cam_ray;
    [Sirenix.OdinInspector.FoldoutGroup("R")][SerializeField] ObjectViewer3D viewer;
    [Sirenix.OdinInspector.FoldoutGroup("R")][SerializeField] ParticleSystem ptc_glowMore;
    [Sirenix.OdinInspector.FoldoutGroup("R")][SerializeField] UiActorDescriptionManager uiAdm;
    [SerializeField] GameObject tempUiDetail;

    /// <summary>
    /// Grade tables for the three crates; IEnum_openCrate picks one by matching the opened crate
    /// transform.
    /// </summary>
    [SerializeField] Box bronze;
    [SerializeField] Box silver;
    [SerializeField] Box gold;
    /// <summary>
    /// Any roll that lands in a Chance entry picks a skin from this list at random; the grade comes
    /// from the Chance entry, not from the skin.
    /// </summary>
    [SerializeField] List<Skin> skins;
    /// <summary>
    /// When its skin is set, every roll returns this skin and grade instead of using the crate
    /// tables.
    /// </summary>
    [SerializeField] Item testItem;
    [System.Serializable]
    public class Box
    {
        /// <summary>
        /// Entries are scanned in list order and the first whose chanceCumul exceeds the roll wins,
        /// so thresholds need to rise along the list; a roll at or above every threshold falls
        /// through to otherItems.
        /// </summary>
        public List<Chance> chances;
        public List<Item> otherItems;
    }
    [System.Serializable]
    public class Chance
    {
        public Grade grade;
        /// <summary>
        /// Cumulative upper bound in 0..1. For example, thresholds 0.05 then 0.3 give the first
        /// grade for rolls below 0.05 and the second for rolls from 0.05 up to 0.3.
        /// </summary>
        public float chanceCumul;
    }
    [System.Serializable]
    public class Item
    {
        public Grade grade;
        public Skin skin;
    }
    /// <summary>
    /// Prize instance taken from the pool by MakePrizeIns; OnClick_ok animates it away and returns
    /// it, so that call expects a prize to have been made.
    /// </summary>
    Transform insTr;
    RaycastHit hit;
    [HideInInspector] public bool isShown;
    public void Show()
    {
        isShown = true;
        // Cancelling tweens first stops a pending Hide callback from deactivating the screen and
        // reopening the other UIs right after this shows it.
        LeanTween.cancel(gameObject);
        cg.alpha = 0f;
        cg_after.alpha = 0f;
        enabled = true;

        gameObject.SetActive(true);
        LeanTween.value(gameObject, (t) =>
        {
            cg.alpha = t;
            cg_before.alpha = t;
        }, 0f, 1f, 0.5f);

        viewer.Show(null, null, 1.3f, 0f);
        tr_bronzeBox.gameObject.SetActive(true);
        tr_silverBox.gameObject.SetActive(true);
        tr_goldBox.gameObject.SetActive(true);
        // Crates start below the view at y -1.5 with the same tilt, then rise to y -0.1 one after
        // another, 0.1 s apart.
        tr_bronzeBox.localPosition = new Vector3(-0.8f, -1.5f, 0f);
        tr_silverBox.localPosition = new Vector3(0f, -1.5f, 0f);
        tr_goldBox.localPosition = new Vector3(0.8f, -1.5f, 0f);
        tr_bronzeBox.localRotation = Quaternion.Euler(-20f, 0f, 0f);
        tr_silverBox.localRotation = Quaternion.Euler(-20f, 0f, 0f);
        tr_goldBox.localRotation = Quaternion.Euler(-20f, 0f, 0f);

        LeanTween.value(gameObject, (t) =>
        {
            tr_bronzeBox.localPosition = Vector3.Lerp(new Vector3(-0.8f, -1.5f, 0f), new Vector3(-0.8f, -0.1f, 0f), t);
        }, 0f, 1f, 0.3f).setEaseOutQuint();
        LeanTween.value(gameObject, (t) =>
        {
            tr_silverBox.localPosition = Vector3.Lerp(new Vector3(0f, -1.5f, 0f), new Vector3(0f, -0.1f, 0f), t);
        }, 0f, 1f, 0.3f).setEaseOutQuint().setDelay(0.1f);
        LeanTween.value(gameObject, (t) =>
        {
            tr_goldBox.localPosition = Vector3.Lerp(new Vector3(0.8f, -1.5f, 0f), new Vector3(0.8f, -0.1f, 0f), t);
        }, 0f, 1f, 0.3f).setEaseOutQuint().setDelay(0.2f);

        print(uiCharacter.isOnUiCharacterShowing);
    }
    public void Hide()
    {
        isShown = false;
        LeanTween.cancel(gameObject);
        HideBeforeUi();
        HideBoxes();
        // Waits out the 0.5 s fade before handing control back to the title, inventory and
        // character UIs and deactivating, which also stops any running coroutine and Update.
        LeanTween.delayedCall(gameObject, 0.5f, () =>
        {
            uiTitleMain.Show(true);
            uiInven.Show();
            uiCharacter.Show(false);
            gameObject.SetActive(false);
        });
    }
    void HideBeforeUi()
    {
        LeanTween.value(gameObject, (t) =>
        {
            cg_before.alpha = t;
        }, 1f, 0f, 0.5f);
    }
    /// <summary>
    /// Plays the Show rise in reverse with the same stagger; a speed factor of 0 makes each drop
    /// take no time, though the 0.1 s and 0.2 s delays still apply.
    /// </summary>
    void HideBoxes(float _speedFactor = 1f)
    {
        LeanTween.value(gameObject, (t) =>
        {
            tr_bronzeBox.localPosition = Vector3.Lerp(new Vector3(-0.8f, -1.5f, 0f), new Vector3(-0.8f, -0.1f, 0f), t);
        }, 1f, 0f, 0.3f * _speedFactor).setEaseInQuint();
        LeanTween.value(gameObject, (t) =>
        {
            tr_silverBox.localPosition = Vector3.Lerp(new Vector3(0f, -1.5f, 0f), new Vector3(0f, -0.1f, 0f), t);
        }, 1f, 0f, 0.3f * _speedFactor).setEaseInQuint().setDelay(0.1f);
        LeanTween.value(gameObject, (t) =>
        {
            tr_goldBox.localPosition = Vector3.Lerp(new Vector3(0.8f, -1.5f, 0f), new Vector3(0.8f, -0.1f, 0f), t);
        }, 1f, 0f, 0.3f * _speedFactor).setEaseInQuint().setDelay(0.2f);
    }
    void Update()
    {
        // Runs only while enabled, so clicks are ignored during an opening or an open popup. The
        // ray is limited to 50 units and to the Layers.Cam layer, and hits on anything but the
        // three crates do nothing.
        if (Input.GetMouseButtonDown(0))
        {
            Ray ray = cam_ray.ScreenPointToRay(Input.mousePosition);
            if (Physics.Raycast(ray, out hit, 50f, 1 << Layers.Cam))
            {
                Transform tr = hit.transform;
                if (tr == tr_bronzeBox)
                {
                    OnClick_bronze();
                }
                else if (tr == tr_silverBox)
                {
                    OnClick_silver();
                }
                else if (tr == tr_goldBox)
                {
                    OnClick_gold();
                }
            }
        }
    }
    public IEnumerator IEnum_openCrate(Transform _tr)
    {
        // Nothing in this opening flow turns clicks back on; Show does.
        enabled = false;
        HideBeforeUi();
        Vector3 startPos = _tr.localPosition;
        float t = 0f;

        float t_shakeAmount = 0.03f;
        float t_shakeDamp = 35f;
        while (true)
        {
            // First phase: t grows at 2 per second, so the jitter shrinks from 0.04 to 0 over 0.5
            // s, and the loop ends once t passes 1.75, about 0.875 s.
            t += Time.deltaTime * 2f;
            t_shakeAmount = Mathf.Lerp(0.04f, 0f, t);
            _tr.localPosition = startPos + Random.insideUnitSphere * t_shakeAmount;
            if (t > 1.75f) break;
            yield return null;
        }
        t = 0f;
        LeanTween.delayedCall(gameObject, 0.9f, () =>
        {
            ptc_glowMore.Play();
        });
        while (true)
        {
            // Second phase runs until t passes 7.5, about 4.3 s at 1.75 per second. The same curve
            // drives the move and the spin, and a copy lagging by 1.5 units of t ramps the jitter
            // and the follow speed.
            t += Time.deltaTime * 1.75f;
            float t_ = ACurveManager.ins.zhhho.Evaluate(t);
            float t_shake = ACurveManager.ins.zhhho.Evaluate(t - 1.5f);
            t_shakeAmount = Mathf.Lerp(0f, 0.04f, t_shake);
            t_shakeDamp = Mathf.Lerp(20f, 40f, t_shake);
            // The crate chases its target with a per-frame blend of deltaTime times the damp value
            // (20 to 40), so the jitter is smoothed rather than applied raw.
            _tr.localPosition = Vector3.Lerp(_tr.localPosition, Vector3.Lerp(startPos, new Vector3(0f, -0.2f, -0.9f), t_) + Random.insideUnitSphere * t_shakeAmount, Time.deltaTime * t_shakeDamp);
            // As the curve value goes from 0 to 1, the crate tips from -15 to -25 degrees and
            // makes one full turn about Y.
            _tr.eulerAngles = Vector3.Lerp(new Vector3(-15f, 0f, 0f), new Vector3(-25f, -360f, 0f), t_);
            if (t > 7.5f) break;
            yield return null;
        }
        // Speed factor 0 drops the crates below view at once before the result panel fades in.
        HideBoxes(0f);
        cg_after.alpha = 0f;
        cg_after.gameObject.SetActive(true);
        LeanTween.value(gameObject, (_t) =>
        {
            cg_after.alpha = _t;
        }, 0f, 1f, 0.3f);

        // The prize table is chosen by matching the opened transform, so a transform other than
        // the three crates produces no prize.
        if (_tr == tr_bronzeBox)
        {
            MakePrizeIns(bronze);
        }
        else if (_tr == tr_silverBox)
        {
            MakePrizeIns(silver);
        }
        else if (_tr == tr_goldBox)
        {
            MakePrizeIns(gold);
        }
        yield return null;
    }
    void MakePrizeIns(Box _box)
    {
        // Prizes always go to the first pawn's save data.
        PawnS pawnS = User.ins.s.pawnSs[0];
        Skin skin = null;
        int grade = 0;
        int packUnit = 1;
        // Example: with thresholds 0.05 and 0.3, rd 0.2 picks the second grade and a random skin
        // from skins, while rd 0.5 leaves skin null and takes an entry from otherItems.
        float rd = Random.Range(0f, 1f);
        if (testItem.skin)
        {
            skin = testItem.skin;
            grade = (int)testItem.grade;
        }
        else
        {
            for (int j = 0; j < _box.chances.Count; j++)
            {
                if (rd < _box.chances[j].chanceCumul)
                {
                    skin = skins[UnityEngine.Random.Range(0, skins.Count)];
                    grade = (int)_box.chances[j].grade;
                    break;
                }
            }
        }
        if (skin == null)
        {
            Item item = _box.otherItems[UnityEngine.Random.Range(0, _box.otherItems.Count)];
            skin = item.skin;
            grade = (int)item.grade;
            // packUnit changes only on this path; table rolls keep 1.
            if (item.skin.prefabToApply is Controllable)
            {
                packUnit = 1;
            }
            else if (item.skin.prefabToApply is SlotItem)
            {
                packUnit = (item.skin.prefabToApply as SlotItem).packUnit;
            }
        }

        // Pawn skins are merged into the pawn's skin list. A matching entry gets its quantity
        // raised by one and is flagged new again; otherwise the new entry is added with quantity
        // packUnit.
        if (skin.prefabToApply is Pawn)
        {
            SkinS skinS = new SkinS { na = skin.name, gr = grade, l = 1, n = true, q = packUnit };
            SkinS sameSkinS_ = SkinS.FindSameSkinSFrom(pawnS.skins, skinS);
            if (sameSkinS_ == null)
            {
                pawnS.skins.Add(skinS);
            }
            else
            {
                sameSkinS_.q++;
                sameSkinS_.n = true;
            }
            uiCharacter.UpdateUi_curSkin(null, null);

            // The pawn model spawns 1.1 below the viewer root, turned 180 degrees about Y relative
            // to the viewer, and is moved with its children onto the Cam layer.
            insTr = PoolManager.ins.GetObjectFromPool(skin.prefabToApply.transform, viewer.root_spawn.position + new Vector3(0f, -1.1f, 0f), viewer.transform.rotation * Quaternion.Euler(0f, 180f, 0f));
            insTr.ChangeLayersRecursively(Layers.Cam);
            insTr.GetComponent<TestSkinTexMerge>().ApplySkinMat(skin, (Grade)grade);

            tempUiDetail.SetActive(false);
            User.ins.SaveAllAndSync();
            print("skin saved.");
        }
        else if (skin.prefabToApply is SlotItem)
        {
            // Slot items show the detail panel, which the pawn branch hides.
            tempUiDetail.SetActive(true);

            SkinS skinS = new SkinS { na = skin.name, gr = grade, l = 1, n = true, q = 1 };

            insTr = PoolManager.ins.GetObjectFromPool(skin.prefabToView.transform, viewer.root_spawn.position + new Vector3(0f, -0.1f, 0f), viewer.transform.rotation * Quaternion.Euler(0f, 0f, 0f));
            insTr.localScale = skin.viewScale;
            insTr.ChangeLayersRecursively(Layers.Cam);
            insTr.GetComponent<TestSkinTexMerge>().ApplySkinMat(skin, (Grade)grade);

            viewer.ChangeTargetTr(insTr, uiDragPanel, 1f, -30f);

            // Options on the prefab are rebuilt at the rolled grade so the description data below
            // reflects this grade.
            if (skin.prefabToApply.opts_applied != null)
            {
                skin.prefabToApply.opts_applied.Clear();
                skin.ApplyOptionsTo(skin.prefabToApply, grade, 1);
            }

            (skin.prefabToApply as SlotItem).SetS(null, (skin.prefabToApply as SlotItem).s, (skin.prefabToApply as SlotItem).s.skinS);
            Option.ApplyTo(skin.prefabToApply, skin.prefabToApply.opts_applied);

            UiActorDescription.Data _data = skin.prefabToApply.uiAd.GetData(skin, skinS, skin.prefabToApply, null, (Grade)grade, 1);
            uiAdm.Apply(_data);

            // The saved entry takes level 1, the rolled grade and skin name, and a quantity of the
            // prefab's packUnit; the prefab is loaded from its resource path when the reference is
            // empty.
            SlotItemS slotItemS = (skin.prefabToApply as SlotItem).s.Duplicate();
            if (slotItemS.p == null)
            {
                slotItemS.p = Resources.Load<SlotItem>(slotItemS.path);
            }
            slotItemS.l = 1;
            slotItemS.skinS.gr = grade;
            slotItemS.skinS.na = skin.name;
            slotItemS.q = slotItemS.p.packUnit;
            SlotItemStatic.AddSlotItemS(pawnS.thingSs, slotItemS, slotItemS.p.packUnit);
            User.ins.SaveAllAndSync();
        }
    }
    /// <summary>
    /// Bronze costs 100 gold; without enough gold it goes straight to the ad path instead of
    /// offering to buy gold.
    /// </summary>
    public void OnClick_bronze()
    {
        enabled = false;
        bool afforded = User.ins.csd.gold >= 100f;
        if (afforded)
        {
            User.ins.AddGold(-100f);
            StartCoroutine("IEnum_openCrate", tr_bronzeBox);
        }
        else
        {
            OnClick_bronzeAds();
        }
    }
    public void OnClick_bronzeAds()
    {
        enabled = false;
        // Each ad outcome turns clicks back on; on success the crate opens, and its open flow turns
        // them off again until the screen is shown anew.
        StartCoroutine(App.ins.IEnum_showUnityAdWhenReady(new System.Action(() =>
        {
            enabled = true;
            StartCoroutine("IEnum_openCrate", tr_bronzeBox);
        }), new System.Action(() =>
        {
            Jui.ins.ShowToast(Jui.Type.Error, JLang.Get("Ads skipped.", "광고가 스킵되었습니다."), 1.5f, true, true);
            enabled = true;
        }), new System.Action(() =>
        {
            Jui.ins.ShowToast(Jui.Type.Error, JLang.Get("Ads failed.", "광고재생에 실패했습니다."), 1.5f, true, true);
            enabled = true;
        })));
    }
    public void OnClick_silver()
    {
        TryOpenBox(tr_silverBox, 500f);
    }
    public void OnClick_gold()
    {
        TryOpenBox(tr_goldBox, 1500f);
    }
    /// <summary>
    /// Shared by silver (500) and gold (1500). Gold is deducted before the opening starts; if gold
    /// is short, Yes closes this screen and opens the gold screen, while No only turns clicks back
    /// on.
    /// </summary>
    void TryOpenBox(Transform _tr, float _price)
    {
        enabled = false;
        bool afforded = User.ins.csd.gold >= _price;
        if (afforded)
        {
            User.ins.AddGold(-_price);
            StartCoroutine("IEnum_openCrate", _tr);
        }
        else
        {
            Jui.ins.ShowPopupYesNo(JLang.Get("Not enough gold. Get some gold? (buy and free)", "골드가 부족합니다. 충전하시겠습니까? (무료포함)"),
                () =>
                {
                    Hide();
                    uiGetGold.Show();
                },
                () =>
                {
                    enabled = true;
                });
        }
    }
    /// <summary>
    /// Restores the other UIs at once while the screen fades out and the prize slides 2 units left
    /// and turns 270 degrees over 0.4 s. When done, the prize returns to the pool and the viewer
    /// closes.
    /// </summary>
    public void OnClick_ok()
    {
        uiTitleMain.Show(true);
        uiCharacter.Show(false);
        uiInven.Show();
        uiInven.OnShortcutChanged();
        uiCharacter.UpdateUi_curSkin(null, null);
        Vector3 pos_ = insTr.localPosition;
        Vector3 ang_ = insTr.localEulerAngles;
        LeanTween.value(gameObject, (t) =>
        {
            cg.alpha = t;
            insTr.localPosition = Vector3.Lerp(pos_ + new Vector3(-2f, 0f, 0f), pos_, t);
            insTr.localEulerAngles = Vector3.Lerp(ang_ + new Vector3(0f, 270f, 0f), ang_, t);
        }, 1f, 0f, 0.4f).setEaseInQuint().setOnComplete(() =>
        {
            PoolManager.ins.ReturnObjToPool(insTr);
            cg_after.gameObject.SetActive(false);
            gameObject.SetActive(false);
            viewer.Hide();
        });
    }
}
