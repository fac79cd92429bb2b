/*
 * Holds stories, each a requirement with nested lists of dialogue text, on a static instance set
 * in Awake.
 */
using UnityEngine;
using System.Collections.Generic;

#region class
[System.Serializable]
public class Story
{
	public Requirement				requirement;
	public List<List<JLang.Data>>	dials;
}
#endregion

public class StoryManager : MonoBehaviour {
	public static StoryManager	ins;

	public List<Story>	stories;

	void	Awake(){
		ins	= this;
	}
}
