/*
 * Drives the title's character flows through Play: the main menu and profile, the character
 * screen, making a character from the previews, choosing a skin and the cap of five characters.
 * Results are read from shown texts, from found objects and from the JSON the game saves to
 * PlayerPrefs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	// J6 character select and create, J13 skins, profile and the title's main menu.
	public class CharacterTests
	{
		/// <summary>
		/// Reads the saved user state back from the JSON under the userS key, so assertions check
		/// what was written, not only what is held in memory.
		/// </summary>
		static User.S Saved => JsonConvert.DeserializeObject<User.S>(PlayerPrefs.GetString("userS"));

		[Fact]
		public void LobbyOpensOnTheMainMenuWithTheProfileAndTheCharacterScreenStepsBackToIt()
		{
			using (var play = new Play())
			{
				// The profile is stored before the boot wait so that the game loads it and the
				// menu shows its name, level and gold.
				PlayerPrefs.SetString("csd", "{\"nick\":\"Rookie\",\"lv\":3,\"gold\":250}");
				play.Run("wait 3");
				Assert.True(play.Find<UiTitleMain>("UiTitleMain").GetComponent<CanvasGroup>().interactable);
				Assert.Equal("Rookie", play.Text("UiCharacterManager/txt_name"));
				Assert.Equal("Lv.3", play.Text("UiCharacterManager/txt_lv"));
				Assert.Equal("250", play.Text("UiGold/txt_gold"));

				play.Run("click btn_character", "wait 1");
				// Find gives null once the main menu is no longer shown.
				Assert.Null(play.Find<UiTitleMain>("UiTitleMain"));
				Assert.Equal("Survivor (Common) Lv.1", play.Text("txt_curSkin"));

				play.Run("click btn_closeCharacter", "wait 1");
				Assert.NotNull(play.Find<UiTitleMain>("UiTitleMain"));
				Assert.Null(play.Text("txt_curSkin"));
			}
		}

		[Fact]
		public void CharacterMadeFromThePreviewWithItsNameIsChosenAndSaved()
		{
			using (var play = new Play())
			{
				play.Run("wait 3", "click btn_character", "wait 1", "click btn_changeCharacter", "click btn_addNewCharacter", "wait 0.2");
				Assert.Equal("Survivor", play.Text("txt_pawnName"));
				// The first preview has no Prev button, and after one step the last of the two
				// previews has no Next.
				Assert.Null(play.Find<Button>("btn_pawnPrev"));
				play.Run("click btn_pawnNext");
				Assert.Equal("Scout", play.Text("txt_pawnName"));
				Assert.Null(play.Find<Button>("btn_pawnNext"));

				// A two-letter name is refused, and the refusal message appears in the shown
				// output.
				Assert.Contains("Enter 3 to 10 characters.", play.Run("click btn_createPawn", "type if_input Al", "click btn_inputOk"));
				play.Run("type if_input Ranger", "click btn_inputOk");
				// The new character is listed after the existing one, in creation order.
				Assert.Equal(new[] { "Survivor", "Ranger" }, Object.FindObjectsOfType<UiCharacterLi>().Select(r => r.txt_name.text));

				play.Run("click Ranger");
				Assert.Null(play.Text("txt_title"));
				// Choosing the new character saves it as the first entry, with its name and the
				// path of the Scout preview.
				Assert.Equal(("Ranger", "scout"), (Saved.pawnSs[0].name, Saved.pawnSs[0].path));
				Assert.Equal("Scout (Common) Lv.1", play.Text("txt_curSkin"));
			}
		}

		// a game with one character to make previews it with neither Prev nor Next
		[Fact]
		public void SinglePreviewPawnShowsNoNextButton()
		{
			using (var play = new Play())
			{
				play.Run("wait 3", "click btn_character", "wait 1", "click btn_changeCharacter");
				((List<Pawn>)typeof(PawnSelector).GetField("refPawns", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(PawnSelector.ins)).RemoveAt(1);
				play.Run("click btn_addNewCharacter", "wait 0.2");
				Assert.Equal("Survivor", play.Text("txt_pawnName"));
				Assert.Null(play.Find<Button>("btn_pawnNext"));
			}
		}

		[Fact]
		public void ChosenSkinIsInUseAndSaved()
		{
			// These arguments start the simple title variant, which has the skin and character
			// buttons on its first screen.
			using (var play = new Play("--title", "simple"))
			{
				play.Run("wait 3", "click btn_changeSkin");
				Assert.Equal("Survivor (Common) - in use", play.Text("btn_skin0/txt_skin"));
				play.Run("click Survivor (urban) (Rare)");
				Assert.Equal("Survivor (urban) (Rare) - in use", play.Text("btn_skin1/txt_skin"));
				Assert.Equal("Survivor (Common)", play.Text("btn_skin0/txt_skin"));
				Assert.Equal(1, Saved.pawnSs[0].skinIdx);
			}
		}

		[Fact]
		public void FiveCharactersLeaveNoRoomForASixth()
		{
			using (var play = new Play("--title", "simple"))
			{
				play.Run("wait 3");
				// Four copies of the first character make five in all, the cap this test expects.
				for (int i = 0; i < 4; i++) User.ins.s.pawnSs.Add(User.ins.s.pawnSs[0].Duplicate());
				play.Run("click btn_changeCharacter");
				Assert.Equal(5, Object.FindObjectsOfType<UiCharacterLi>().Length);
				// At the cap, the add-character button is not shown at all rather than disabled.
				Assert.Null(play.Find<Button>("btn_addNewCharacter"));
			}
		}
	}
}
