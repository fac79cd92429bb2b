/*
 * Timing test. On start it appends Time.time, waits one second, calls skin.GetMatIns(4) 300 times,
 * assigns the last result to the renderer and appends Time.time again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.SceneManagement;

public class TestDataSave : MonoBehaviour
{
    [SerializeField] Text txt;
    [SerializeField] Skin skin;
    [SerializeField] MeshRenderer meshRen;

    // Use this for initialization
    void Start()
    {
        StartCoroutine("IEnum_testC");
    }

    IEnumerator IEnum_testC()
    {
        txt.text += "\n" + Time.time.ToString("0.00000");

        yield return new WaitForSeconds(1f);

        Material mat_ = null;
        for (int j = 0; j < 300; j++)
        {
            mat_ = skin.GetMatIns(4);
        }

        meshRen.material = mat_;

        // Time.time is fixed for the whole frame. This stamp therefore shows when the coroutine
        // resumed, not how long the loop took.
        txt.text += "\n" + Time.time.ToString("0.00000");

        yield return null;
    }
}
