/*
 * A MonoBehaviour whose Start and Update bodies are empty.
 */
using UnityEngine;

public class UiGlobalLanking : MonoBehaviour 
{
	void Start()
	{
	
	}
	
	void Update () 
	{
	
	}
}
