/*
 * Starts loading the title scene asynchronously as soon as this object starts, and copies the
 * load's progress into the bar's fill amount each frame until the load finishes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;

public class LoadingManager : MonoBehaviour
{
	[SerializeField]	Image	img_progressBar;

	IEnumerator	Start(){
		img_progressBar.fillAmount	= 0;

		AsyncOperation operation	= SceneManager.LoadSceneAsync("0_title");
		while(!operation.isDone){
			img_progressBar.fillAmount	= operation.progress;
			yield return null;
		}

	}
}
