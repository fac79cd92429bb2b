namespace Host
{
	static class TitleLobby
	{
		public static void Build(TitleUi ui)
		{
		}
	}
}
