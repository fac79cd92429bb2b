/*
 * Shows the match time, the two team scores held in the Photon room's custom properties, and the
 * wave number; the wave subclass leaves scores unchanged and forwards result display to a
 * UiTdmResult.
 */
using UnityEngine;
using UnityEngine.UI;

public class UiGameMainUi : MonoBehaviour
{
    [SerializeField] GameManager gm;

    [SerializeField] Text txt_time;
    [SerializeField] Text txt_scoreA;
    [SerializeField] Text txt_scoreR;
    [SerializeField] Text txt_waveInfo;

    public virtual void Update_timeUi(string _str)
    {
        txt_time.text = _str;
    }
    public virtual void Update_scoreUi()
    {
        // aScore and rScore must be present as boxed ints, or the casts throw.
        txt_scoreA.text = string.Empty + (int)PhotonNetwork.room.CustomProperties["aScore"];
        txt_scoreR.text = string.Empty + (int)PhotonNetwork.room.CustomProperties["rScore"];
    }
    public virtual void UPdate_waveInfo(int _waveIdx)
    {
        // The index is zero-based: 0 shows "Wave 1".
        txt_waveInfo.text = "Wave " + (_waveIdx + 1);
    }
    /// <summary>
    /// The base result methods do nothing; only the wave subclass shows a result.
    /// </summary>
    public virtual void Show_result(UiTdmResult.Type _type)
    {
    }
    public virtual void Hide_result()
    {
    }
}
public class UiGameMainUiWave : UiGameMainUi
{
    public UiTdmResult uiTdmResult;

    public override void Update_scoreUi()
    {
    }
    public override void Show_result(UiTdmResult.Type _type)
    {
        uiTdmResult.Show(_type);
    }
    public override void Hide_result()
    {
        uiTdmResult.Hide();
    }
}
