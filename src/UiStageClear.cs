using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Stage clear board: one row per GameManager record, fastest first.
/// </summary>
public class UiStageClear : MonoBehaviour {
	public static UiStageClear ins;

	[SerializeField]	GameObject	root;
	[SerializeField]	Text		txt_title;
	[SerializeField]	Transform	root_lis;
	[SerializeField]	Text		p_li;

	List<Text>	i_lis	= new List<Text>();

	void Awake () {
		ins = this;
		p_li.gameObject.SetActive(false);
		root.SetActive(false);
	}

	/// <summary>
	/// Rebuilds the rows from GameManager.records. A record's ownerPId is the view id of the
	/// controllable that made it; its shown name is used while that controllable is still here.
	/// </summary>
	public void Update_ () {
		root.SetActive(true);
		txt_title.text = JLang.Get("Stage clear", "스테이지 클리어");
		JMethod.DestroyAndClear(i_lis);

		var records_ = new List<GameManager.Record>(GameManager.ins.records);
		records_.Sort((a, b) => a.record.CompareTo(b.record));
		var ctrls_ = GameManager.ins.GetCtrls();

		for (int i = 0; i < records_.Count; i++) {
			var record_ = records_[i];
			var ctrl_ = ctrls_.Find(x => x && x.pView && x.pView.viewID == record_.ownerPId);
			string name_ = record_.ownerPId.ToString();
			if (ctrl_) {
				name_ = ctrl_.uiMarkCtrl ? ctrl_.uiMarkCtrl.displayedName : ctrl_.name;
			}

			Text li_ = Instantiate(p_li);
			li_.gameObject.SetActive(true);
			li_.gameObject.AttachTo(root_lis, Vector2.zero);
			li_.text = (i + 1) + ". " + name_ + "  " + JMethod.ToMinuteAndSecond(record_.record);
			i_lis.Add(li_);
		}
	}
}
