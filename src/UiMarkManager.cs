/*
 * Places on-screen marks for controllers. Awake registers the singleton, scales this transform by
 * screen height over 720 and hides the prefab templates. OnLocalCtrlSpawned gives the canvas its
 * camera and has each UiMarkController found call SetMark(false). AddUiMark clones the template
 * for a type and tracks the clone until RemoveUiMark destroys it.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

public class UiMarkManager : SerializedMonoBehaviour
{
    public static UiMarkManager ins;

    public UiMark.Mode mode;

    public bool showLocalCtrlMark;

    public bool showEnemyMarkAlways;
    
    public Dictionary<UiMark.Type, UiMark> uiMarkPrefabs;

    [HideInInspector]
    public Camera cam;

    private Transform tr;

    private Canvas cv;

    private List<UiMark> uiMarks = new List<UiMark>();

    void Awake()
    {
        cv = GetComponentInParent<Canvas>();
        tr = transform;
        // At 1080 pixels tall the scale is 1080/720 = 1.5, and at 720 it is 1; z stays 1.
        var scale = Screen.height/720f;
        tr.localScale = new Vector3(scale, scale, 1f);
        foreach (KeyValuePair<UiMark.Type, UiMark> pair in uiMarkPrefabs)
        {
            // Templates stay inactive in the scene, and AddUiMark activates only the clones.
            pair.Value.gameObject.SetActive(false);
        }
        ins = this;
    }

    public void OnLocalCtrlSpawned(Camera _cam, float _canvasPlaneDist)
    {
        cam = _cam;
        cv.worldCamera =  _cam;
        cv.planeDistance = _canvasPlaneDist;
        var ctrls = FindObjectsOfType<UiMarkController>();
        for (int i = 0; i < ctrls.Length; i++)
        {
            ctrls[i].SetMark(false);
        }
    }

    public void DeactivateAllUiMarks()
    {
        for (int i = 0; i < uiMarks.Count; i++)
        {
            if(uiMarks[i] != null)
            uiMarks[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Returns null when no template exists for the type. The mark is initialised with whatever cam
    /// holds at call time, so marks made before OnLocalCtrlSpawned get the earlier value.
    /// </summary>
    public UiMark AddUiMark(UiMarkController _uiMarkCtrl, UiMark.Type _type, bool _isShowAlways = false)
    {
        if (uiMarkPrefabs.ContainsKey(_type))
        {
            UiMark _uiMark = Instantiate(uiMarkPrefabs[_type]);
            _uiMark.gameObject.AttachTo(tr, new Vector2(0f, 1000f));
            _uiMark.gameObject.SetActive(true);
            _uiMark.Init(cam, _uiMarkCtrl, mode);
            uiMarks.Add(_uiMark);
            return _uiMark;
        }

        return null;
    }

    public void RemoveUiMark(UiMark _uiMark)
    {
        uiMarks.Remove(_uiMark);
        Destroy(_uiMark.gameObject);
    }
}
