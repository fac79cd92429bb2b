using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static Host.Kit;

namespace Host
{
	// J6, J13: the title's main menu (UiTitleMain), the character panel (UiCharacterManager), the character
	// select and create popup (PawnSelector) and the skin list (SkinChanger). The full title opens with the
	// main menu and the character panel shown; the simple title opens the popups from its own buttons.
	static class TitleCharacters
	{
		public static void Build(TitleUi ui)
		{
			UiTitleMain main = ui.main;
			Set(main, "cg", main.gameObject.AddComponent<CanvasGroup>());
			Set(main, "uiInven", ui.inven); Set(main, "uiCharacter", ui.character); Set(main, "uiGamble", ui.gamble); Set(main, "uiGetGold", ui.getGold);
			Filler.Fill(main);
			foreach (string m in new[] { "gamble", "character", "freeGold" }) StandIn.Wire(Btn("btn_" + m, main.transform).onClick, main, "OnClick_" + m);

			UiCharacterManager character = ui.character;
			Set(character, "cg", character.gameObject.AddComponent<CanvasGroup>());
			Set(character, "uiTitleMain", main); Set(character, "uiInven", ui.inven);
			Filler.Fill(character);
			Filler.Nest(character, "go_detail", "txt_curSkin", "btn_changeCharacter", "btn_changeSkin", "btn_closeCharacter");

			PawnSelector ps = Popup<PawnSelector>(ui.canvas);
			ps.p_li = CharacterLi();
			Set(ps, "refPawns", Prefabs.pawnPaths.Select(p => Resources.Load<Pawn>(p)).ToList());
			Filler.Fill(ps);
			Filler.Nest(ps, "pn_pawnSelect", "txt_title", "btn_addNewCharacter", "liRoot");
			Filler.Nest(ps, "pn_pawnCreate", "txt_pawnName", "txt_pawnDescription", "btn_pawnPrev", "btn_pawnNext");
			Filler.Nest(ps, "root", "root_3d", "pn_pawnSelect", "pn_pawnCreate");
			Transform select = Get<GameObject>(ps, "pn_pawnSelect").transform, create = Get<GameObject>(ps, "pn_pawnCreate").transform;
			StandIn.Wire(Btn("btn_closePawnSelect", select).onClick, ps, "OnClick_closePawnSelectPopup");
			StandIn.Wire(Get<Button>(ps, "btn_addNewCharacter").onClick, ps, "TryAddNewCharacter");
			StandIn.Wire(Get<Button>(ps, "btn_pawnPrev").onClick, ps, "OnClick_showPawnToBeCreated_prev");
			StandIn.Wire(Get<Button>(ps, "btn_pawnNext").onClick, ps, "OnClick_showPawnToBeCreated_next");
			StandIn.Wire(Btn("btn_createPawn", create).onClick, ps, "OnClick_createPawn");
			StandIn.Wire(Btn("btn_createPawnCancel", create).onClick, ps, "OnClick_createPawn_cancle");

			SkinChanger skins = Popup<SkinChanger>(ui.canvas);
			Filler.Fill(skins, true);

			if (ui.tm != null)
			{
				// the lobby opens on the main menu, the character panel beside it
				main.gameObject.SetActive(true);
				character.gameObject.SetActive(true);
			}
			else
			{
				var tms = ui.canvas.GetComponentInChildren<TitleManagerSimple>();
				StandIn.Wire(Btn("btn_changeCharacter", ui.canvas).onClick, tms, "OnClick_changeCharacter");
				StandIn.Wire(Btn("btn_changeSkin", ui.canvas).onClick, tms, "OnClick_changeSkin");
			}
			ps.gameObject.SetActive(true);
			skins.gameObject.SetActive(true);
		}

		// a popup object that keeps its own root hidden; made inactive so it wakes once filled
		static T Popup<T>(Transform canvas) where T : Component
		{
			var go = new GameObject(typeof(T).Name, typeof(RectTransform));
			go.SetActive(false);
			go.transform.SetParent(canvas, false);
			return go.AddComponent<T>();
		}

		// a row of the character list: the whole row is its button, labelled with the character's name
		static UiCharacterLi CharacterLi()
		{
			UiCharacterLi li = null;
			StandIn.BuildPrefabs(() =>
			{
				li = new GameObject("li_character", typeof(RectTransform), typeof(Button)).AddComponent<UiCharacterLi>();
				li.btn_select = li.GetComponent<Button>();
				Filler.Fill(li);
			});
			return li;
		}

	}
}
