using UnityEngine;

namespace Host
{
	// The title's screens, made before any is filled so that each can point at the others (as a scene's
	// references do). Each screen is built in its own file: TitleCharacters (J6, J13), TitleGear (J7, J8),
	// TitleGold (J9, J10), TitleLobby (J12).
	class TitleUi
	{
		public readonly Transform canvas;
		public readonly TitleManager tm;
		public readonly UiTitleMain main;
		public readonly UiInventoryManager inven;
		public readonly UiCharacterManager character;
		public readonly UiGamble gamble;
		public readonly UiGetGold getGold;

		public TitleUi(Transform canvas, TitleManager tm)
		{
			this.canvas = canvas;
			this.tm = tm;
			main = Screen<UiTitleMain>("UiTitleMain");
			inven = Screen<UiInventoryManager>("UiInventoryManager");
			character = Screen<UiCharacterManager>("UiCharacterManager");
			gamble = Screen<UiGamble>("UiGamble");
			getGold = Screen<UiGetGold>("UiGetGold");
		}

		T Screen<T>(string name) where T : Component
		{
			var go = new GameObject(name, typeof(RectTransform));
			go.transform.SetParent(canvas, false);
			go.SetActive(false);
			return go.AddComponent<T>();
		}

		public void Build()
		{
			TitleCharacters.Build(this);
			TitleGear.Build(this);
			TitleGold.Build(this);
			TitleLobby.Build(this);
		}
	}
}
