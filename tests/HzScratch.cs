using System.Linq;
using Host;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
namespace Tests
{
	public class HzScratch
	{
		readonly ITestOutputHelper o; public HzScratch(ITestOutputHelper o) { this.o = o; }
		[Fact]
		public void Pool()
		{
			using (var play = new Play())
			{
				play.Run("wait 3", "click btn_quickPlay", "click Team death match", "wait 12");
				GameManager.ins.StopCoroutine("IEnum_tdmAi");
				var p = (PawnHuman)GameManager.ins.localCtrl;
				p.tr.position = StageHazards.poolAt + new Vector3(-4f, 0f, 7f); p.tr.rotation = Quaternion.Euler(0, 180, 0);
				for (int i = 0; i < 20; i++) { string s = play.Run("key W 1"); o.WriteLine(p.tr.position + " " + p.state + " water " + (p.water != null) + " ui " + UiControl.ins.enabled + " sc " + UiControl.ins.r.pn_shortcut.activeSelf + (s.Contains("exception") ? " EXC" : "")); }
			}
		}
	}
}
