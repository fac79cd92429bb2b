namespace Host
{
	static class TitleGold
	{
		public static void Build(TitleUi ui)
		{
		}
	}
}
