using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

namespace Tests
{
	// J24 interactions, J25 quests, J29 chat: the village stage (host/StageWorld.cs), bots let in only where a test needs one.
	// The pawn is put before each thing (as if it had walked there), then acts through the host.
	public class WorldTests
	{
		static PawnHuman Local => (PawnHuman)GameManager.ins.localCtrl;

		static Play Enter(Play play, bool bots = false)
		{
			Resources.Load<Stage>("Stages/" + StageWorld.StageName).isSpawnBots = bots;
			play.Run("wait 3", "click btn_quickPlay", "click Village", "wait 12");
			return play;
		}

		// the pawn stands 1.2 m south of a thing, facing it (north), and looks for a moment
		static void Before(Play play, Vector3 thing)
		{
			Local.tr.position = Local.rg.position = new Vector3(thing.x, 0f, thing.z - 1.2f);
			Local.tr.rotation = Quaternion.identity;
			play.Run("wait 0.5");
		}

		static bool Has(string path) => Local.s.thingSs.Any(t => t.path == path);

		// a key held for the time a walk of that many metres takes (3.25 m a second), the opposite key for a negative distance
		static string Walk(string key, string back, float metres) => "key " + (metres < 0f ? back : key) + " " + (Mathf.Abs(metres) / 3.25f).ToString(System.Globalization.CultureInfo.InvariantCulture);

		// the title's Village row enters the village stage, where no bot comes and the pawn spawns facing north: strafing to the elder's
		// line and walking north brings it before him, as the screen's position line tells a player where to go
		[Fact]
		public void TitleEntersTheVillageWhereTypedMovesReachTheElderWithoutBots()
		{
			using (var play = Enter(new Play()))
			{
				Assert.Equal("1_village", play.Scene);
				Assert.Contains(") heading 0", play.Run("screen"));
				Vector3 at = Local.tr.position;
				play.Run(Walk("D", "A", StageWorld.elder.x - at.x), Walk("W", "S", StageWorld.elder.z - 1.2f - at.z), "wait 0.5");
				Assert.Single(GameManager.ins.GetCtrls());
				Assert.Contains("btn_option2/txt_option (text): Quest (Herbs for the elder)", play.Run("click btn_interact"));
			}
		}

		// J24: the interact button shows while the view meets the shed's door; the locked door refuses (its dialog) until the key,
		// taken from the shelf after its progress bar, opens it and is used up
		[Fact]
		public void InteractButtonShowsAndTheShedOpensOnlyWithItsKey()
		{
			using (var play = Enter(new Play()))
			{
				Transform door = Object.FindObjectOfType<InteractalbeTranslate>().transform;
				Assert.False(UiControl.ins.r.btn_interact.activeSelf);
				Before(play, StageWorld.door + Vector3.right * 0.6f);
				Assert.True(UiControl.ins.r.btn_interact.activeSelf);
				Assert.Contains("txt_dialog (text): It's locked.", play.Run("click btn_interact", "wait 1.5"));
				Assert.Equal(0f, door.localEulerAngles.y);
				play.Run("click btn_dialogNext");

				Before(play, StageWorld.key);
				string shown = play.Run("click btn_interact", "wait 0.3");
				Assert.Contains("go_progress/txt_progress (text): Processing", shown);
				Assert.Contains("img_progressBar (bar): 0.", shown);
				play.Run("wait 0.5");
				Assert.True(Has("key_shed"));
				Assert.Null(GameObject.Find("key_shed"));

				Before(play, StageWorld.door + Vector3.right * 0.6f);
				play.Run("click btn_interact", "wait 1.5");
				Assert.Equal(260f, door.localEulerAngles.y, 1);
				Assert.False(Has("key_shed"));
				Assert.Empty(StandIn.errors);
			}
		}

		// J24: the elder's interactions open the select popup (greet is a dialog, talk a random line); the ammo box refills the guns
		// (action); the crate is held before the camera (the hands let go of the gun), turned by the mouse and thrown with the attack
		// button, and the mouse turns the view again; the switches turn the lamp and its flicker off, the lever takes the gate away
		// and back; the notice board and the valve only run their progress; the jeep's door boards it
		[Fact]
		public void EachInteractionDoesWhatItsCodeSays()
		{
			using (var play = Enter(new Play()))
			{
				Before(play, StageWorld.elder);
				string shown = play.Run("click btn_interact");
				Assert.Contains("btn_option0/txt_option (text): Greet", shown);
				Assert.Contains("btn_option1/txt_option (text): Talk", shown);
				Assert.Contains("btn_option2/txt_option (text): Quest (Herbs for the elder)", shown);
				Assert.Contains("txt_dialog (text): Welcome to our village, traveller.", play.Run("click Greet", "wait 0.2"));
				play.Run("click btn_dialogNext", "click btn_interact", "click btn_option1", "wait 0.2");
				Assert.Contains(play.Text("txt_dialog"), new[] { "The nights grow cold.", "Mind the scarecrow, it scares nobody." });
				play.Run("click btn_dialogNext");

				var rifle = (WeaponHuman)Local.btnThings[0];
				play.Run("click tg_attack", "wait 0.5", "click tg_attack");
				Assert.True(rifle.s.datas.Get(ActorData.Type.AmmoInMag).v < 30f);
				Before(play, StageWorld.ammoBox);
				play.Run("click btn_interact", "wait 1.2");
				Assert.Equal((30f, 120), (rifle.s.datas.Get(ActorData.Type.AmmoInMag).v, rifle.ammoS.q));

				Before(play, StageWorld.crate);
				Transform crate = GameObject.Find("crate_wood").transform;
				play.Run("click btn_interact", "wait 1.5", "click btn_interact", "wait 1.5");   // the held crate, tapped again, stays held once
				Transform cam = UiControl.ins.curCam.camTr;
				Assert.True(Vector3.Distance(crate.position, cam.position + cam.forward * 2f) < 0.5f);
				// thrown while the mouse turns it, and then a drag turns the view again
				play.Run("mouse 640 360", "mouse 640 360 down", "wait 0.2", "click tg_attack", "click tg_attack", "mouse 640 360 up", "wait 0.3");
				Assert.True(Vector3.Dot(crate.GetComponent<Rigidbody>().velocity, Vector3.forward) > 5f);
				Assert.True(crate.position.z > StageWorld.crate.z + 3f);
				Vector3 view = cam.forward;
				play.Run("mouse 900 400", "mouse 900 400 down", "mouse 980 400", "mouse 980 400 up", "wait 0.5");
				Assert.True(Vector3.Angle(view, cam.forward) > 5f);

				GameObject light = GameObject.Find("lamp_light"), bars = GameObject.Find("gate_bars");
				Before(play, StageWorld.flickerSwitch);
				play.Run("click btn_interact", "wait 0.5");
				Assert.False(light.GetComponent<PointLightFliker>().enabled);
				Before(play, StageWorld.lampSwitch);
				play.Run("click btn_interact", "wait 0.5");
				Assert.False(light.activeSelf);
				Before(play, StageWorld.lever);
				play.Run("click btn_interact", "wait 0.7");
				Assert.False(bars.activeSelf);
				play.Run("wait 0.5", "click btn_interact", "wait 0.7");
				Assert.True(bars.activeSelf);

				foreach (Vector3 at in new[] { StageWorld.notice, StageWorld.valve })
				{
					Before(play, at);
					Assert.Contains("txt_progress (text): Processing", play.Run("click btn_interact", "wait 0.2"));
					Assert.Contains("txt_progress (text): (gone)", play.Run("wait 1.5"));
				}

				Interactable jeepDoor = Object.FindObjectsOfType<Interactable>().First(i => i.interactions.Any(x => x is Interaction.Board));
				Local.tr.position = Local.rg.position = jeepDoor.transform.position - jeepDoor.transform.right * 2.5f;
				Local.tr.rotation = Quaternion.LookRotation(jeepDoor.transform.right);
				play.Run("wait 0.5", "click btn_interact", "wait 1");
				Assert.False(Local.gameObject.activeSelf);
				Assert.Equal(jeepDoor.GetComponentInParent<Ride>().transform, Local.tr.parent);
				Assert.Empty(StandIn.errors);
			}
		}

		// J24: the ladder takes the pawn off its controls; W climbs by the climb's root motion and S climbs back to the lowest rung,
		// where the controls come back; at the top the exit steps onto the roof
		[Fact]
		public void LadderClimbsDownAndUpOntoTheRoof()
		{
			using (var play = Enter(new Play()))
			{
				Before(play, StageWorld.ladder + Vector3.forward * 0.9f);
				play.Run("click btn_interact", "wait 1.5");
				Assert.True(Local.rg.isKinematic);
				Assert.False(Local.control.enabled);
				play.Run("key W 1");
				Assert.InRange(Local.tr.position.y, 1.2f, 1.8f);
				play.Run("key S 1.5");
				Assert.True(Local.control.enabled && !Local.rg.isKinematic);
				Assert.InRange(Local.tr.position.y, -0.05f, 0.2f); // grounded, as the body counts it

				Assert.True(Local.tr.position.z < StageWorld.ladder.z - 0.5f); // S, held on, walks it back

				Before(play, StageWorld.ladder + Vector3.forward * 0.9f);
				play.Run("click btn_interact", "wait 1.5", "key W 3", "wait 1.5");
				Assert.True(Local.control.enabled && !Local.rg.isKinematic);
				play.Run("key W 1");
				Assert.InRange(Local.tr.position.y, StageWorld.RoofTop - 0.05f, StageWorld.RoofTop + 0.2f);
				Assert.True(Local.tr.position.z > StageWorld.ladder.z + 2f);
				Assert.Empty(StandIn.errors);
			}
		}

		// J25: the elder offers the quest after his lines; accepting saves it and shows the step banner; the well is reached, the smith
		// talked to, two herbs taken, the scarecrow shot down, the herbs brought to the elder; the completion popup gives gold, exp and
		// the ammo, and the profile is saved with the quest completed
		[Fact]
		public void ElderQuestRunsThroughEveryStepKindToItsReward()
		{
			using (var play = Enter(new Play()))
			{
				Assert.Equal("Elder", play.Text("uiMark_quest(Clone)/uiRootGo/txt_targetName"));
				Before(play, StageWorld.elder);
				play.Run("click btn_interact", "click Quest (Herbs for the elder)", "wait 0.2");
				Assert.Equal("My old bones ache. Could you fetch me some herbs?", play.Text("txt_dialog"));
				string shown = play.Run("click btn_dialogNext", "click btn_dialogNext");
				Assert.Contains("txt_questTitle (text): Herbs for the elder", shown);
				Assert.Contains("iconTr_gold/txt_quantity (text): 150G", shown);
				Assert.Contains("iconTr_thing0/txt_name (text): 5.56mm rounds", shown);
				shown = play.Run("click btn_questRecieve", "wait 1");
				Assert.Contains("uiMark_questStarted(Clone)/uiRootGo/txt_targetName (text): Elder", shown);
				Assert.Contains("cg_questInfo/txt_stepTitle (text): Go to the old well", shown);
				Assert.Contains("\"questSs\":[{\"id\":1,\"isCompleted\":false,\"clearCnt\":0,\"stepIdx\":0", PlayerPrefs.GetString("userS"));
				Assert.Contains("txt_dialog (text): The well is dry.", play.Run("wait 2.5"));
				play.Run("click btn_dialogNext");

				Local.tr.position = Local.rg.position = StageWorld.well + -Vector3.forward * 2f;
				Assert.Contains("txt_stepDescription (text): Talk to Smith.", play.Run("wait 1"));
				Before(play, StageWorld.smith);
				play.Run("click btn_interact", "click Talk (quest)", "click btn_dialogNext");
				Assert.Equal("Healing herb 0/2", play.Text("txt_stepDescription"));

				foreach (Vector3 herb in new[] { StageWorld.herb0, StageWorld.herb1 })
				{
					Before(play, herb);
					play.Run("click btn_interact", "wait 0.7");
				}
				Assert.Equal("Scarecrow 0/1", play.Text("txt_stepDescription"));
				Assert.Contains("\"cnts\":{\"2_0\":2}", PlayerPrefs.GetString("userS"));

				Local.tr.position = Local.rg.position = StageWorld.scarecrow + -Vector3.forward * 3f;
				play.Run("wait 0.5", "click tg_attack", "wait 1.5", "click tg_attack");
				Assert.Null(GameObject.Find("scarecrow"));
				Assert.Equal("Bring it to Elder.", play.Text("txt_stepDescription"));

				float gold = User.ins.csd.gold, exp = User.ins.csd.exp;
				int ammo = Local.s.thingSs.First(t => t.path == "ammo_556").q;
				Before(play, StageWorld.elder);
				play.Run("click btn_interact");
				shown = play.Run("click Deliver (Herbs for the elder)");
				Assert.Contains("txt_questTitle (text): Quest complete", shown);
				Assert.Equal((gold + 150f, exp + 120f, ammo + 30), (User.ins.csd.gold, User.ins.csd.exp, Local.s.thingSs.First(t => t.path == "ammo_556").q));
				Assert.False(Has("herb"));
				Assert.Contains("\"questSs\":[{\"id\":1,\"isCompleted\":true,\"clearCnt\":1", PlayerPrefs.GetString("userS"));
				play.Run("click btn_questRecieve");
				Assert.Null(play.Text("txt_questTitle"));
				Assert.Empty(StandIn.errors);
			}
		}

		// J25: a quest whose reward holds more items than its popup has icons gives every one of them
		[Fact]
		public void QuestRewardGivesItsItemsBeyondTheIcons()
		{
			using (var play = Enter(new Play()))
			{
				Quest quest = Object.FindObjectOfType<Quest>();
				quest.info.reward.thingInfos = new[] { "ammo_556", "ammo_9mm", "food_can", "herb" }
					.Select(t => new ThingInfo { thing = Resources.Load<Thing>(t), lv = 1, quantity = 1 }).ToList();
				UiQuest.ins.ShowQuestPopup(UiQuest.QuestPopupMode.Complete, null, Local, quest);
				Assert.True(Has("herb"));
			}
		}

		// J25: herbs taken before the quest count when its gather step begins (the banner reads 2/2) and the quest goes on to its end
		[Fact]
		public void HerbsTakenBeforeTheQuestCountAtItsGatherStep()
		{
			using (var play = Enter(new Play()))
			{
				foreach (Vector3 herb in new[] { StageWorld.herb0, StageWorld.herb1 })
				{
					Before(play, herb);
					play.Run("click btn_interact", "wait 0.7");
				}
				Before(play, StageWorld.elder);
				play.Run("click btn_interact", "click Quest (Herbs for the elder)", "click btn_dialogNext", "click btn_dialogNext", "click btn_questRecieve", "wait 3.5", "click btn_dialogNext");
				Local.tr.position = Local.rg.position = StageWorld.well + -Vector3.forward * 2f;
				play.Run("wait 1");
				Before(play, StageWorld.smith);
				Assert.Contains("txt_stepDescription (text): Healing herb 2/2", play.Run("click btn_interact", "click Talk (quest)", "click btn_dialogNext"));
				Assert.Contains("txt_stepDescription (text): Scarecrow 0/1", play.Run("wait 0.5"));
				Local.tr.position = Local.rg.position = StageWorld.scarecrow + -Vector3.forward * 3f;
				play.Run("wait 0.5", "click tg_attack", "wait 1.5", "click tg_attack");
				Before(play, StageWorld.elder);
				Assert.Contains("txt_questTitle (text): Quest complete", play.Run("click btn_interact", "click Deliver (Herbs for the elder)"));
			}
		}

		// J25 rules: a declined quest is not taken; a quest saved at its delivery step resumes there on the next entry (its banner);
		// delivering too few herbs is refused with a toast; the character screen's journal lists each quest once, however often opened
		[Fact]
		public void DeclinedQuestIsNotTakenSavedOneResumesAndTheJournalListsItOnce()
		{
			string data = Path.Combine(Path.GetTempPath(), "game-test-" + System.Guid.NewGuid().ToString("N"));
			try
			{
				using (var play = Enter(Play.Again(data)))
				{
					Before(play, StageWorld.elder);
					play.Run("click btn_interact", "click Quest (Herbs for the elder)", "click btn_dialogNext", "click btn_dialogNext", "click btn_questRecieveCancel");
					Assert.Null(play.Text("txt_questTitle"));
					Assert.Empty(Local.s.questSs);
					Assert.Equal("Elder", play.Text("uiMark_quest(Clone)/uiRootGo/txt_targetName"));

					Before(play, StageWorld.herb0);
					play.Run("click btn_interact", "wait 0.7");
					Local.s.questSs.Add(new QuestS { id = 1, stepIdx = 4, cnts = new System.Collections.Generic.Dictionary<string, int>() });
					User.ins.SaveAllAndSync(); // as the quest saved it when it reached its last step
				}
				using (var play = Enter(Play.Again(data)))
				{
					Assert.Equal("Elder", play.Text("uiMark_questStarted(Clone)/uiRootGo/txt_targetName"));
					Assert.Equal("Bring the herbs to the elder", play.Text("cg_questInfo/txt_stepTitle"));
					Before(play, StageWorld.elder);
					Assert.Contains("txt_toast (text): Not enough items. (1/2)", play.Run("click btn_interact", "click Deliver (Herbs for the elder)"));
					Assert.True(Has("herb"));
					Assert.Equal(4, Local.s.questSs[0].stepIdx);

					play.Run("click openBtn", "click tgl_character");
					play.Run("click tgl_inventory", "click tgl_character");
					Assert.Equal(new[] { "Herbs for the elder" }, Object.FindObjectsOfType<UnityEngine.UI.Text>().Where(t => t.name == "txt_quest").Select(t => t.text));
					Assert.Empty(StandIn.errors);
				}
			}
			finally { Directory.Delete(data, true); }
		}

		// J29: a bot's arrival (system line), the bot shot down (kill line) and a typed line show in the chat with their colours, and
		// the chat fades; the elder talks on his own
		[Fact]
		public void ChatShowsSystemKillAndTypedLinesInTheirColoursAndFades()
		{
			using (var play = Enter(new Play(), bots: true))
			{
				string shown = "";
				while (!GameManager.ins.GetCtrls().Any(c => c.pView.isSceneView)) shown += play.Run("wait 0.5");
				Assert.Contains("<color=#FFE633ff>System</color> : <color=#FFFFFFff>AI generated.</color>", shown);

				PawnHuman bot = (PawnHuman)GameManager.ins.GetCtrls().First(c => c.pView.isSceneView);
				bot.ai.enabled = false; bot.ai.StopAllCoroutines();
				bot.tr.position = bot.rg.position = Local.tr.position + Local.tr.forward * 4f;
				bot.tr.rotation = Quaternion.LookRotation(-Local.tr.forward);
				shown = play.Run("wait 0.3", "click tg_attack", "wait 2", "click tg_attack", "wait 0.3");
				Assert.Contains("<color=#FFE633ff>system</color> : <color=#FFFFFFff>" + Local.uiMarkCtrl.displayedName + " killed " + bot.uiMarkCtrl.displayedName + "</color>", shown);

				shown = play.Run("type if_chat Hello village");
				Assert.Contains("<color=#66CCFFff>" + User.ins.csd.nick + "</color> : <color=#FFFFFFff>Hello village</color>", shown);
				Assert.Contains("cg_txtChat/txt_chat (text): (gone)", play.Run("wait 3"));

				for (int i = 0; i < 40 && !shown.Contains("<color=#66FF66ff>Elder</color>"); i++) shown = play.Run("wait 0.5");
				Assert.Contains("<color=#66FF66ff>Elder</color> : <color=#FFFFFFff>", shown);
			}
		}
	}
}
