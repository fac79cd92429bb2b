/*
 * Picks random shell or hit clips; a hit clip plays one-shot at the given volume through the first
 * audio source of the SceneControl instance.
 */
using UnityEngine;

public class GameSoundManager : MonoBehaviour
{
	public static GameSoundManager	ins;

	[SerializeField]	private AudioClip[]	aClips_shell;
	[SerializeField]	private AudioClip[]	aClips_hit;

	int	aClip_shellCnt;
	int	aClip_hitCnt;

	void	Awake(){
		ins	= this;

		// The cached lengths are Random.Range's exclusive upper bound, so every picked index stays
		// within 0..Length-1.
		aClip_shellCnt	= aClips_shell.Length;
		aClip_hitCnt	= aClips_hit.Length;
	}

	public AudioClip	GetRandomAClip_shell(){
		int	rnd	= Random.Range(0, aClip_shellCnt);
		return	aClips_shell[rnd];
	}

	public void	PlayHitSound(float vol_){
		SceneControl.ins.aSources[0].PlayOneShot(aClips_hit[Random.Range(0, aClip_hitCnt)], vol_);
	}
}
