using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class JobsTutorialDebug
{
	readonly ITestOutputHelper o;
	public JobsTutorialDebug(ITestOutputHelper o) { this.o = o; }

	void S(string tag)
	{
		var c = Scene.Instance.Game.Coordinator;
		var texts = Engine.AllObjects<Component>(false).Where(t => t.gameObject.activeInHierarchy && t.name == "Speech").Select(t => t is UnityEngine.UI.Text ? ((UnityEngine.UI.Text)t).text : t is TMPro.TMP_Text ? ((TMPro.TMP_Text)t).text : null).Where(t => t != null);
		o.WriteLine(tag + " tut=" + c.TutorialId + " speech=" + string.Join("|", texts) + " exc=" + Engine.Exceptions.Count + " melons=" + Scene.Instance.Game.SpaceMelons.Amount + " state=" + Scene.Instance.Game.WorldManager.World.EPlantFriendlys.FirstOrDefault()?.GrowthProgress);
	}

	void Seed(Game game)
	{
		o.WriteLine("mother at " + Play.CellPoint(4, 3));
		for (int i = 0; i < 30 && game.SeedlingCharges < 1; i++) { Play.TapCell(4, 3); Play.Wait(0.1f); }
	}

	static Vector2 Center(Component c)
	{
		var corners = new Vector3[4];
		((RectTransform)c.transform).GetWorldCorners(corners);
		return (corners[0] + corners[2]) / 2f;
	}

	static void TapUi(Component c)
	{
		Play.Tap(Center(c));
	}

	[Fact]
	public void Dbg()
	{
		var game = Play.StartInWorld();
		World w = game.WorldManager.World;
		var c = game.Coordinator;
		S("start");
		o.WriteLine("mif world " + w.TechnologyState.MelonIncomeFactor + " global " + game.TechnologyGlobal.State.MelonIncomeFactor + " pf " + game.Stats.PrestigeFactor + " lab " + string.Join(",", ((TechnologyGame)game.TechnologyGlobal).Laboratory.Items.Select(i => i.Factor)));
		Play.TapCell(3, 2); Play.Wait(1f);
		var p = w.EPlantFriendlys[0];
		o.WriteLine("plant " + p.GridPosition + " grown " + p.GrowthProgress + " growing " + p.IsGrowing);
		for (int i = 0; i < 60 && !p.IsGrown; i++) { Play.TapCell(3, 2); Play.Wait(0.2f); }
		S("grown " + p.IsGrown);
		Play.Wait(1f);
		S("w1");
		for (int i = 0; i < 100 && !p.IsReadyForPick; i++) Play.Wait(0.1f);
		o.WriteLine("ready " + p.IsReadyForPick + " state " + p.GetState() + " conv " + Coordinator.HasActiveConversation + " pt " + Play.CellPoint(3, 2) + " hit " + UnityEngine.EventSystems.PointerInput.Raycast(Play.CellPoint(3, 2)));
		Play.TapCell(3, 2); Play.Wait(1f);
		S("harvest melons " + game.SpaceMelons.Amount + " grown " + p.IsGrown + " yield " + p.Yield);
		Play.Wait(2f);
		S("w2 melons " + game.SpaceMelons.Amount);
		o.WriteLine("seedlings " + game.SeedlingCharges + " allowseed " + game.AllowSeeding);
		for (int i = 0; i < 30 && game.SeedlingCharges < 1; i++) { Play.TapCell(4, 3); Play.Wait(0.1f); }
		o.WriteLine("seedlings " + game.SeedlingCharges + " pt " + Play.CellPoint(4, 2) + " can " + game.CanCreatePlant(new PointH(4, 2), true) + " busy " + Scene.Busy.currentBusyId);
		Play.TapCell(4, 2); Play.Wait(1f);
		S("plant2 " + w.EPlantFriendlys.Count);
		Play.Wait(2f);
		S("w3");
		var p2 = w.EPlantFriendlys[1];
		for (int i = 0; i < 60 && !p2.IsGrown; i++) { Play.TapCell(4, 2); Play.Wait(0.2f); }
		S("grown2 " + p2.IsGrown);
		for (int i = 0; i < 100 && !p2.IsReadyForPick; i++) Play.Wait(0.1f);
		Play.TapCell(4, 2); Play.Wait(0.5f);
		S("harvest2");
		Play.Wait(1.5f);
		S("w4");
		for (int k = 0; k < 6; k++) { Play.Tap(new Vector2(540, k == 0 ? 300 : 1700)); Play.Wait(1f); S("tapbox" + k + " tabs " + c.UI.PANEL_Tabs.gameObject.activeInHierarchy); }
		Play.Tap(new Vector2(108, 77)); Play.Wait(1f);
		S("tools " + c.UI.TAB_Tools.IsActive);
		Play.Tap(new Vector2(540, 1100)); Play.Wait(1f);
		S("hoe " + w.TechnologyState.GetToolStock(0));
		Play.Tap(new Vector2(108, 77)); Play.Wait(1f);
		S("closed " + c.UI.TAB_Tools.IsActive);
		Play.Wait(2f);
		S("w55");
		Play.Tap(new Vector2(108, 77)); Play.Wait(1f);
		S("tools " + c.UI.TAB_Tools.IsActive);
		Play.Tap(new Vector2(540, 950)); Play.Wait(1f);
		S("seeder " + w.TechnologyState.Seeder.Stock);
		Play.Tap(new Vector2(108, 77)); Play.Wait(1f);
		S("closed " + c.UI.TAB_Tools.IsActive);
		Play.Wait(1f);
		S("w60");
		Seed(game);
		o.WriteLine("seed " + game.SeedlingCharges + " can " + game.CanCreatePlant(new PointH(5, 2), true) + " cell " + (char)w.GetCell(new PointH(5, 2)) + " pt " + Play.CellPoint(5, 2) + " hit " + UnityEngine.EventSystems.PointerInput.Raycast(Play.CellPoint(5, 2)) + " allow " + game.AllowSeeding);
		Play.TapCell(5, 2); Play.Wait(1f);
		foreach (var e in w.EPlantFriendlys) o.WriteLine(" pl " + e.GridPosition);
		S("plant52 " + w.EPlantFriendlys.Count);
		Play.Wait(2f);
		S("w65");
		Seed(game);
		Play.TapCell(5, 3); Play.Wait(1f);
		S("plant53 " + w.EPlantFriendlys.Count);
		for (int k = 0; k < 10; k++) { Play.Wait(1f); S("k" + k); }
		foreach (var x in Engine.Exceptions.Take(3)) o.WriteLine(x.ToString());
	}
}
