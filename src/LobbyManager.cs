/*
 * Runs the lobby's ride showroom. Start loads the ride prefabs and shows the first ride, the next
 * and previous handlers step through the shop's ride list by English full name, and LateUpdate
 * orbits the camera around the selected ride. Ride instances are kept in a list and reactivated on
 * revisit rather than created again, and the single and multi buttons hand the user's pawn to a
 * portal.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class LobbyManager : MonoBehaviour
{
	public UiPlayer			uiPlayer;
	public Pawn				pawn_thingsShop;
	public Pawn				pawn_ridesShop;
	public Ride				selectedRide;

	[SerializeField]	Transform	camTr;
	[SerializeField]	float	angX;
	[SerializeField]	float	angY;

	public Portal	portal_single;
	public Portal	portal_multi;

	public void	OnClick_pawnsShop(){
		print("a");
	}
	public void	OnClick_rideShop(){
		print("aa");
	}
	public void	OnClick_thingsShop(){
		uiPlayer.Init(selectedRide);
	}

	public void	OnClick_upgrade(){
		uiPlayer.Init(selectedRide);
	}
	public void	OnClick_showRideDetail(){
		uiPlayer.Init(selectedRide);
		uiPlayer.ToggleOn(UiPlayer.Type.Ride, null, null);
	}
	public void	OnClick_nextRide(){
		print("next/"+pawn_ridesShop.s.rideSs.Count + "/" + selectedRide.fullName.en);
		// The position is found by matching English full names; if the selected ride isn't listed,
		// FindIndex gives -1 and the step goes to index 0.
		int	idx	= pawn_ridesShop.s.rideSs.FindIndex(x=>x.p.fullName.en == selectedRide.fullName.en);

		if(idx < pawn_ridesShop.s.rideSs.Count - 1){//max
			selectedRide.gameObject.SetActive(false);

			// An already instantiated ride with that name is reused before the prefab is
			// instantiated, so revisiting a ride reactivates its earlier instance.
			Ride	ride	= rides.Find(x=>x.fullName.en == pawn_ridesShop.s.rideSs[idx+1].p.fullName.en);
			if(ride == null){
				selectedRide	= Instantiate(pawn_ridesShop.s.rideSs[idx + 1].p);
				rides.Add(selectedRide);
			}else{
				ride.gameObject.SetActive(true);
				selectedRide	= ride;
			}
		}else{
			print("max");
		}
	}
	public void	OnClick_prevRide(){
		print("prev");
		// At index 0, or when the selected ride isn't listed (-1), only the log line runs.
		int	idx	= pawn_ridesShop.s.rideSs.FindIndex(x=>x.p.fullName.en == selectedRide.fullName.en);

		if(idx > 0){//min
			selectedRide.gameObject.SetActive(false);

			Ride	ride	= rides.Find(x=>x.fullName.en == pawn_ridesShop.s.rideSs[idx - 1].p.fullName.en);
			if(ride == null){
				selectedRide	= Instantiate(pawn_ridesShop.s.rideSs[idx - 1].p);
				rides.Add(selectedRide);
			}else{
				ride.gameObject.SetActive(true);
				selectedRide	= ride;
			}
		}else{
			print("min");
		}
	}

	public void OnClick_single(){
		portal_single.OnInteract(User.ins.pawn);
	}
	public void OnClcik_multi(){
		portal_multi.OnInteract(User.ins.pawn);
	}
//--------------------------

	List<Ride>	rides	= new List<Ride>();

	void	Start(){
		// RideS.p is not serialized: each ride's prefab is loaded by its path.
		foreach(var _s in pawn_ridesShop.s.rideSs){
			if(_s.p == null) _s.p = Resources.Load<Ride>(_s.path);
		}
		ShowRides(pawn_ridesShop.s.rideSs);
	}

	void	LateUpdate(){
		if(selectedRide)
		{
			// Dragging with the left button tilts pitch, clamped to 0..50 degrees, and turns yaw;
			// when the button is released, yaw drifts 5 degrees per second.
			if (Input.GetMouseButton(0)){
				angX	-= Input.GetAxis("Mouse Y") * Time.deltaTime * 300.0f;
				angY	+= Input.GetAxis("Mouse X") * Time.deltaTime * 300.0f;
				angX	= Mathf.Clamp (angX, -0.0f, 50.0f);
			}else{
				angY	+= Time.deltaTime * 5.0f;
			}
			// The camera sits 18 units back, rotated by the ride's rotation and then the orbit
			// angles; for example, with the ride at the origin, identity rotation and both angles
			// 0, the camera is at (0,0,-18) looking at (0,-1,0).
			camTr.position	= selectedRide.tr.position + selectedRide.tr.rotation * Quaternion.Euler(angX, angY, 0) * new Vector3(0, 0, -18);
			camTr.rotation	= Quaternion.LookRotation(selectedRide.tr.position + Vector3.up * -1.0f - camTr.position);
		}else{
		}
	}

	void	ShowRides(List<RideS> _rideSs){
		// Only the first entry is shown, and an empty list throws here.
		var	_rideS	= _rideSs[0];

		var	ride	= rides.Find(x=>x.s == _rideSs[0]);

		if(ride == null){
			selectedRide	= Instantiate(_rideS.p);
			rides.Add(selectedRide);
			
			print("나의 라이드일 경우에 Userㅇ 등록");
			User.ins.ride	= selectedRide;
		}else{
			ride.gameObject.SetActive(true);
			selectedRide	= ride;
		}
	}
}
