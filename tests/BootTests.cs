/*
 * Boots the game for three simulated seconds and reads the loading bar's fill values from the
 * printed output. It checks that they never shrink, end above one half and that the title scene is
 * reached.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
	public class BootTests
	{
		[Fact]
		public void BootFillsTheLoadingBarAndEndsInTheTitleScene()
		{
			using (var play = new Play())
			{
				string shown = play.Run("wait 3");
				var fills = Regex.Matches(shown, @"img_progressBar \(bar\): ([0-9.]+)").Select(m => float.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture)).ToList();
				Assert.True(fills.Count >= 2, shown);
				// Each fill is paired with the next, so a single drop anywhere fails the test.
				Assert.True(fills.Zip(fills.Skip(1), (a, b) => b >= a).All(x => x), shown);
				Assert.True(fills.Last() > 0.5f, shown);
				Assert.Contains("[scene] 0_title", shown);
			}
		}
	}
}
