/*
 * Fills one mastery list row with an icon and a localized title and description; clicking the row
 * only closes the select popup through Jui.
 */
using UnityEngine;
using UnityEngine.UI;

public class UiMasteryLi : MonoBehaviour
{
    public Image img_icon;
    public Text txt_title;
    public Text txt_descrition;

    public void Init(MasteryInfo _info)
    {
        img_icon.sprite = _info.icon;
        txt_title.text = JLang.ToStr(_info.name);
        txt_descrition.text = JLang.ToStr(_info.description);
    }

    public void OnClick_select()
    {
        Jui.ins.HideSelectPopup();
    }
}
