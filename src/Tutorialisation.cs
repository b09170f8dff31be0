public static class Tutorialisation
{
	/// <summary>Tutorial ids passed to Coordinator.HasPassed</summary>
	public static class Steps
	{
		/// <summary>The harvest (Gro) bot is introduced</summary>
		public const int TutorialHarvestBot = Coordinator.IdleCollectId;
	}
}
