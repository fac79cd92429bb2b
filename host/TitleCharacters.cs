namespace Host
{
	static class TitleCharacters
	{
		public static void Build(TitleUi ui)
		{
		}
	}
}
