using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Race waiting list: makes each entrant's ride at a spawn point of its faction and lists the
/// entrants until the race is playing.
/// </summary>
public class UiWaiting : MonoBehaviour {
	public static UiWaiting ins;

	[SerializeField]	GameObject	root;
	[SerializeField]	Text		txt_title;
	[SerializeField]	Transform	root_lis;
	[SerializeField]	Text		p_li;

	List<Text>	i_lis	= new List<Text>();

	void Awake () {
		ins = this;
		p_li.gameObject.SetActive(false);
		root.SetActive(false);
		enabled = false;
	}

	/// <summary>
	/// Makes the ride of _rideS (loaded by its path) and adds its row. The local player's ride is
	/// owned by this client; an AI's ride is a scene object of the master client.
	/// </summary>
	public Component AddToWaitingList (RideS _rideS, bool _isAi) {
		Transform spawnRoot_ = Stage.ins.GetSpawnRoot(_rideS.faction);
		GameObject go_ = _isAi
			? PhotonNetwork.InstantiateSceneObject(_rideS.path, spawnRoot_.position, spawnRoot_.rotation, 0, null)
			: PhotonNetwork.Instantiate(_rideS.path, spawnRoot_.position, spawnRoot_.rotation, 0, null);

		Ride ride_ = go_.GetComponent<Ride>();
		ride_.s.lv = _rideS.lv;
		ride_.s.faction = _rideS.faction;
		_rideS.p = ride_;
		if (!_isAi) { User.ins.ride = ride_; }

		txt_title.text = JLang.Get("Waiting for the race", "레이스 대기중");
		Text li_ = Instantiate(p_li);
		li_.gameObject.SetActive(true);
		li_.gameObject.AttachTo(root_lis, Vector2.zero);
		li_.text = (_isAi ? "AI" : User.ins.csd.nick) + " - " + JLang.ToStr(ride_.fullName);
		i_lis.Add(li_);

		root.SetActive(true);
		enabled = true;
		return ride_;
	}

	void Update () {
		// The list closes once the race is playing.
		if (GameManager.ins && GameManager.ins.state == GameManager.State.Playing) {
			root.SetActive(false);
			JMethod.DestroyAndClear(i_lis);
			enabled = false;
		}
	}
}
