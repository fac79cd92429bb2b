/*
 * Shows a panel that stores a callback and, on a faction button, asks for yes/no confirmation
 * before passing the faction on and hiding.
 */
using UnityEngine;

public class UiFaction : MonoBehaviour
{
    public static UiFaction ins;

    public GameObject uiRootGo;

    private System.Action<Faction> onSelected;

    private void Awake()
    {
        ins = this;
    }

    public void Show(System.Action<Faction> _onSelected)
    {
        onSelected = _onSelected;
        uiRootGo.SetActive(true);
    }

    /// <summary>
    /// The button index is cast straight to Faction, so indexes must match the enum values;
    /// declining leaves the panel open.
    /// </summary>
    public void OnClick_selectFaction(int _factionIdx)
    {
        var faction = (Faction)_factionIdx;
        var factionInfo = FactionManager.ins.GetFactionInfo(faction);

        Jui.ins.ShowPopupYesNo(JLang.Get("Do you want to select " + JLang.ToStr(factionInfo.title), JLang.ToStr(factionInfo.title) + "을(를) 선택하시겠습니까?"), () =>
        {
            if (onSelected != null)
            {
                onSelected(faction);
            }
            uiRootGo.SetActive(false);
        }, null);
    }
}
