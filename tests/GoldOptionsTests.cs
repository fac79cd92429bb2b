/*
 * Drives the running game through Play's script commands and then checks what the gold and options
 * screens show, the live values on User.ins, and the JSON saved in PlayerPrefs under "csd" and
 * "userS". Each test starts its own Play inside a using block, so it is disposed when the test
 * ends. Every test first waits 3 seconds for the title, then opens the screen it needs.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	// J9 get gold (packs, purchase, rewarded ad) and J10 options and preferences.
	public class GoldOptionsTests
	{
		[Fact]
		public void PacksShowAndAnUnpaidPurchaseOrAFailedAdGivesNoGold()
		{
			using (var play = new Play())
			{
				// Both packs show "Not prepared" as their price, and clicking one leaves gold at
				// the starting 100.
				play.Run("wait 3", "click btn_freeGold", "wait 1");
				Assert.Equal("Not prepared", play.Text("btn_gold_1000/txt_price"));
				Assert.Equal("Not prepared", play.Text("btn_gold_5000/txt_price"));

				play.Run("click btn_gold_1000", "wait 1");
				Assert.Equal(100f, User.ins.csd.gold);

				// The 150G button takes the rewarded-ad path; six seconds later the error text
				// shows and gold is still 100.
				string shown = play.Run("click btn_150g", "wait 6");
				Assert.Contains("Error occured. Please check internet connection.", shown);
				Assert.Equal(100f, User.ins.csd.gold);
			}
		}

		[Fact]
		public void PurchaseAnsweredPaidAddsTheGoldAndSavesIt()
		{
			using (var play = new Play())
			{
				play.Run("wait 3", "click btn_freeGold", "wait 1");
				// Set before the click; the first test leaves it unset, and there the pack gives
				// no gold.
				AndroidInAppPurchaseManager.StandInAnswerPaid = true;
				string shown = play.Run("click btn_gold_5000", "wait 1");
				Assert.Contains("Thank you. You've got 5000G.", shown);
				// The starting 100 plus the pack's 5000 gives 5100.
				Assert.Equal(5100f, User.ins.csd.gold);
				Assert.Contains("\"gold\":5100.0", PlayerPrefs.GetString("csd"));
				// After the gold is granted, the inventory no longer reports the product as
				// purchased.
				Assert.False(AndroidInAppPurchaseManager.Client.Inventory.IsProductPurchased("gold_5000"));
			}
		}

		// the ad reward asks first, telling the buffs it gives; declined, it runs the cancel
		[Fact]
		public void AdRewardAsksWithItsBuffsAndNoCancels()
		{
			using (var play = new Play())
			{
				play.Run("wait 3");
				bool cancelled = false;
				// Calls TryGetReward directly on a fresh component: the success callback does
				// nothing, and the cancel callback sets the flag checked below.
				new GameObject("AdRewardManager").AddComponent<AdRewardManager>().TryGetReward(() => { }, () => cancelled = true);
				Assert.Contains("gold : 150%", play.Text("txt_popupYesNo"));
				play.Run("click btn_popupNo");
				Assert.True(cancelled);
			}
		}

		[Fact]
		public void OptionSlidersShowTheSavedSensitivitiesConfirmSavesAndCancelKeepsThem()
		{
			using (var play = new Play())
			{
				// The options button is reached from inside a team death match, after 10 seconds
				// for the stage to load.
				play.Run("wait 3", "click btn_quickPlay", "click Team death match", "wait 10", "click btn_option");
				Slider look = play.Find<Slider>("slider_lookSensitivity");
				Assert.Equal(1f, look.value);

				play.Run("slide slider_lookSensitivity 0.3", "click btn_confirm");
				Assert.Equal(0.3f, User.ins.s.preferences[Preference.Type.LookSense]);
				Assert.Equal(0.3f, UiControl.ins.keyboardAndMouse.lookSensitivity);
				Assert.Contains("\"LookSense\":0.3", PlayerPrefs.GetString("userS"));
				// Confirm writes the preference, the live keyboard-and-mouse sensitivity and the
				// saved JSON, and it closes the panel, so the slider can no longer be found.
				Assert.Null(play.Find<Slider>("slider_lookSensitivity"));

				play.Run("click btn_option", "slide slider_lookSensitivity 0.9", "click btn_cancel", "click btn_option");
				// The slider found before is read again after reopening; it shows 0.3, not the 0.9
				// dropped by cancel.
				Assert.Equal(0.3f, look.value);
				Assert.Equal(0.3f, User.ins.s.preferences[Preference.Type.LookSense]);
			}
		}

		[Fact]
		public void PreferenceOkKeepsTheSlidersAndClosingWithoutOkDropsThem()
		{
			using (var play = new Play("--title", "simple"))
			{
				// btn_inputCancel dismisses the name prompt of the simple title; OK followed by
				// close keeps 0.25.
				play.Run("wait 3", "click btn_inputCancel", "click btn_preference", "slide slider_MoveSense 0.25", "click btn_ok", "click btn_close");
				Assert.Equal(0.25f, User.ins.s.preferences[Preference.Type.MoveSense]);

				play.Run("click btn_preference", "slide slider_MoveSense 0.75", "click btn_close", "click btn_preference");
				Assert.Equal(0.25f, play.Find<Slider>("slider_MoveSense").value);
				Assert.Equal(0.25f, User.ins.s.preferences[Preference.Type.MoveSense]);
			}
		}
	}
}
