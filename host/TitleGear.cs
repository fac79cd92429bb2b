namespace Host
{
	static class TitleGear
	{
		public static void Build(TitleUi ui)
		{
		}
	}
}
