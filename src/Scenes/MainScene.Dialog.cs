/*
 * Builds the Coordinator and fills it with what the tutorial reads: UI references taken from the
 * canvas that BuildUI builds, six speaking characters, and the conversations grouped into loops,
 * galaxies and planets. It also builds the game's sequence objects and income prefabs.
 * BuildCoordinator must run after BuildUI, because it reads fields that BuildUI sets: gameUI,
 * hand, speech, cinematic, the upgrade buttons, panelTabs, game.DialogBoxes and the speech
 * templates. Inside it, the characters are created before BuildConversations, because Line and
 * Gate read the static character fields and would otherwise receive null characters.
 */
using UnityEngine;

/// <summary>
/// The Coordinator with what the tutorial and the watchers read: its UI references, the tutorial
/// prefabs, the characters and the conversations (placeholder lines), and the game's sequences.
/// </summary>
public static partial class MainScene
{
	/// <summary>
	/// BuildCoordinator sets these, and Line and Gate read them when the conversations are built;
	/// flint speaks every gate conversation.
	/// </summary>
	static DCharacter paxton, flint, bud, groBotCharacter, tucker, internalCharacter;

	static void BuildCoordinator()
	{
		// The coordinator's transform t becomes the parent of the Arm object, the Characters group
		// and the Conversations group below.
		coordinator = Go<Coordinator>("Coordinator");
		Transform t = coordinator.transform;
		// The game and the coordinator hold references to each other.
		game.Coordinator = coordinator;
		coordinator.Game = game;
		coordinator.HandPrefab = hand;
		coordinator.DialogManager = speech;
		// This comes from game.DialogBoxes, which BuildDialogs fills, so it depends on BuildUI
		// having run first.
		coordinator.DLG_MessageBox = game.DialogBoxes.DLG_GenericMessage;

		// world is the World page, not its greenhouse copy, and its blast-off button is the one
		// handed on below.
		UIWorld world = gameUI.World;
		// btnHoeUpgrade, btnSeederUpgrade and panelTabs are assigned only while the page named
		// "World" is built, so they come from that page and not from WorldGreenhouse.
		coordinator.UI = new Coordinator.UIData
		{
			IntroCinematic = cinematic,
			GameUI = gameUI,
			BTN_HoeUpgrade = btnHoeUpgrade,
			BTN_SeederUpgrade = btnSeederUpgrade,
			BTN_Blastoff = (RectTransform)world.BTN_BlastOff.transform,
			MERCHANT_Upgrades = gameUI.Planet.TAB_PlanetUpgrades,
			TECH_GroBot = groBot,
			PANEL_Tabs = panelTabs,
		};
		// The Arm object is created as a child of the coordinator and passed on as the arm prefab.
		coordinator.Prefabs = new Coordinator.WorldData { ArmPrefab = Go("Arm", t, false).transform, Core0 = coordinatorCore0 };

		Transform characters = Go("Characters", t).transform;
		// Each variant count matches the highest variant that Line is given for that character.
		// Paxton, Flint and Tucker speak with variants 0 and 1; Bud, GroBot and Internal speak
		// only with 0.
		paxton = Character(characters, "Paxton", 2, DCharacter.Positions.Left);
		flint = Character(characters, "Flint", 2, DCharacter.Positions.Right);
		bud = Character(characters, "Bud", 1, DCharacter.Positions.Right);
		groBotCharacter = Character(characters, "GroBot", 1, DCharacter.Positions.Right);
		tucker = Character(characters, "Tucker", 2, DCharacter.Positions.Right);
		internalCharacter = Character(characters, "Internal", 1, DCharacter.Positions.Centre);
		// The dialog manager receives the same six characters, in this order.
		speech.Characters = new[] { paxton, flint, bud, groBotCharacter, tucker, internalCharacter };

		BuildConversations(Go("Conversations", t).transform);
		BuildSequences();
	}

	static DCharacter Character(Transform parent, string name, int variants, DCharacter.Positions position)
	{
		// The GameObject name carries a CHR_ prefix while Name keeps the bare name, so "Paxton"
		// gives the object CHR_Paxton.
		DCharacter character = Go<DCharacter>("CHR_" + name, parent);
		character.Name = name;
		character.Pitch = 1f;
		// The array has one slot per variant, and every slot is null until a sprite is assigned; a
		// count of 2 gives slots 0 and 1.
		character.AvatarSprites = new Sprite[variants];
		character.Position = position;
		return character;
	}

	static ConversationData.Instance Line(DCharacter character, int variant, string text)
	{
		// Each line pairs a character with one of its variant indices.
		return new ConversationData.Instance { Character = new DCharacterVariant(character, variant), Text = text };
	}

	static Conversation Conv(Transform parent, string name, params ConversationData.Instance[] lines)
	{
		// Each conversation is its own GameObject under parent. Its lines keep the order in which
		// they were passed, and a call with no lines gives an empty Instances array.
		ConversationInstance conversation = Go<ConversationInstance>(name, parent);
		conversation.Conversation = new ConversationData { Instances = lines };
		return conversation;
	}

	static CONV_Planet.Gate Gate(Transform parent, string name, string find, string open)
	{
		// Builds the pair a gate needs: name+"Find" spoken by Flint with variant 0, and
		// name+"Open" with variant 1. For example, "Gate0" under G0P0 yields Gate0Find and
		// Gate0Open.
		return new CONV_Planet.Gate { Find = Conv(parent, name + "Find", Line(flint, 0, find)), Open = Conv(parent, name + "Open", Line(flint, 1, open)) };
	}

	static void BuildConversations(Transform t)
	{
		// The dialog data is filled completely before it is assigned to the coordinator at the
		// end.
		Coordinator.DialogData d = new Coordinator.DialogData();
		d.CHR_Internal = internalCharacter;
		// These three templates are set by BuildSpeech.
		d.DLG_Inline = dlgInline;
		d.DLG_LargeWorld = dlgLargeWorld;
		d.DLG_LargeSpace = dlgLargeSpace;

		d.CONV_Cinematic = Conv(t, "CONV_Cinematic",
			Line(paxton, 1, "Mayday! We're going down!"),
			Line(bud, 0, "Impact detected. Biometric Utility Device online."),
			Line(paxton, 0, "We made it down in one piece. Let's get the Seeder growing!"));
		d.CONV_BotIntro = Conv(t, "CONV_BotIntro",
			Line(groBotCharacter, 0, "GroBot online. I will gather ripe Space Melons for you."),
			Line(internalCharacter, 0, "Wait=0.5\nWorld[UpdateFOW]"),
			Line(paxton, 0, "A helper! Buy more GroBots in the tech panel."));
		d.CONV_SpaceFirst = Conv(t, "CONV_SpaceFirst", Line(paxton, 0, "Space! Every planet here can grow melons."));
		d.CONV_CollectCore = Conv(t, "CONV_CollectCore", Line(paxton, 0, "A planet core! Tucker trades upgrades for those."));
		// Unlike its neighbours, this field takes a gate pair, so it creates two objects:
		// CONV_RegulatorQuipsFind and CONV_RegulatorQuipsOpen.
		d.CONV_RegulatorQuips = Gate(t, "CONV_RegulatorQuips", "Another regulator!", "The regulator is charged!");
		d.CONV_ShopEnter = Conv(t, "CONV_ShopEnter", Line(tucker, 0, "What'll it be?"));
		d.CONV_ShopEnterDoc = Conv(t, "CONV_ShopEnterDoc", Line(tucker, 1, "The Foreman sent you? Have a look."));
		d.CONV_ShopBuy = Conv(t, "CONV_ShopBuy", Line(tucker, 0, "Pleasure doing business!"));
		d.CONV_ShopExit = Conv(t, "CONV_ShopExit", Line(tucker, 1, "Come back with more cores!"));
		d.CONV_GalaxyFirstVisit = Conv(t, "CONV_GalaxyFirstVisit", Line(paxton, 0, "A whole new galaxy!"));
		d.CONV_GalaxyVisit = Conv(t, "CONV_GalaxyVisit", Line(paxton, 1, "Back in this galaxy."));

		d.CONV_Bonus = Conv(t, "CONV_Bonus", Line(paxton, 0, "A bonus! Our melons feel stronger."));
		d.CONV_StoneSeen = Conv(t, "CONV_StoneSeen", Line(flint, 0, "Stone! We'll need a pick for that."));
		d.CONV_SteelSeen = Conv(t, "CONV_SteelSeen", Line(flint, 0, "Steel! Only a blow torch cuts that."));
		d.CONV_EZombieSeenWithFlint = Conv(t, "CONV_EZombieSeenWithFlint", Line(flint, 1, "Thorns! Careful with those."));
		d.CONV_ERobotSeenWithFlint = Conv(t, "CONV_ERobotSeenWithFlint", Line(flint, 1, "Thorn roots! They spread under the soil."));
		d.CONV_TuckerRich = Conv(t, "CONV_TuckerRich", Line(tucker, 0, "You look rich! Come and spend some cores."));
		d.Laboratory_Failed = Conv(t, "Laboratory_Failed", Line(tucker, 1, "Oops. The lab bonus is gone."));
		d.CONV_AcornFirst = Conv(t, "CONV_AcornFirst", Line(paxton, 0, "A giant acorn! It spreads seeds around it."));
		d.CONV_AcornActivate = Conv(t, "CONV_AcornActivate", Line(paxton, 1, "Another acorn!"));

		// The default planet gets bonus and visit conversations but no gates, and the default
		// galaxy is left with nothing set.
		CONV_Planet defaultPlanet = Go<CONV_Planet>("DefaultPlanet", t);
		defaultPlanet.BonusFind = Conv(defaultPlanet.transform, "BonusFind", Line(paxton, 0, "Something shiny over there! Grow a plant next to it."));
		defaultPlanet.Visit = Conv(defaultPlanet.transform, "Visit", Line(paxton, 0, "A new planet to grow on!"));
		d.DefaultPlanet = defaultPlanet;
		CONV_Galaxy defaultGalaxy = Go<CONV_Galaxy>("DefaultGalaxy", t);
		d.DefaultGalaxy = defaultGalaxy;

		// Planet conversations are parented under their planet object rather than under t. G0P0
		// gets only a gate pair, while G0P1 gets both a visit conversation and a gate pair.
		CONV_Planet first = Go<CONV_Planet>("G0P0", t);
		first.Gates = new[] { Gate(first.transform, "Gate0", "That structure is a portal!", "The portal is powered! Tap it and we can jump.") };
		CONV_Planet second = Go<CONV_Planet>("G0P1", t);
		second.Visit = Conv(second.transform, "Visit",
			Line(paxton, 0, "Let's plant here too, and find a way onwards."),
			Line(flint, 1, "There's always another portal somewhere."));
		second.Gates = new[] { Gate(second.transform, "Gate0", "A regulator! It feeds the far gate.", "The far gate is open! Next galaxy, here we come.") };

		CONV_Galaxy galaxy0 = Go<CONV_Galaxy>("G0", t);
		// The array order sets the order of the planets in galaxy G0.
		galaxy0.Planets = new[] { first, second };
		galaxy0.ShopFirstOpen = Conv(galaxy0.transform, "ShopFirstOpen",
			Line(tucker, 0, "Name's Tucker. Got planet cores? I've got upgrades."),
			Line(paxton, 0, "We'll be back with cores!"));
		galaxy0.ShopFirstClose = Conv(galaxy0.transform, "ShopFirstClose", Line(tucker, 1, "Don't be a stranger!"));

		CONV_Loop loop0 = Go<CONV_Loop>("Loop0", t);
		loop0.Galaxies = new[] { galaxy0 };
		// A single loop holds the single galaxy.
		d.Loops = new[] { loop0 };

		coordinator.Dialog = d;
	}

	static void BuildSequences()
	{
		// Four sequences go under the game object, each with its own RevealOverlay child; the
		// auto-harvest sequence goes under the world manager and gets no overlay.
		Transform t = game.transform;
		game.Sequence_Collect = Sequence<Sequence_Collect>("Sequence_Collect", t);
		game.Sequence_Collect.RevealOverlay = Overlay(game.Sequence_Collect.transform);
		game.Sequence_UnlockTool = Sequence<Sequence_UnlockTool>("Sequence_UnlockTool", t);
		game.Sequence_UnlockTool.RevealOverlay = Overlay(game.Sequence_UnlockTool.transform);
		game.Sequence_PlanetComplete = Sequence<Sequence_PlanetComplete>("Sequence_PlanetComplete", t);
		game.Sequence_PlanetComplete.RevealOverlay = Overlay(game.Sequence_PlanetComplete.transform);
		game.Sequence_SpaceOdyssey = Sequence<Sequence_SpaceOdyssey>("Sequence_SpaceOdyssey", t);
		game.Sequence_SpaceOdyssey.RevealOverlay = Overlay(game.Sequence_SpaceOdyssey.transform);
		worldManager.Sequence_EnableAutoHarvest = Sequence<Sequence_EnableAutoHarvest>("Sequence_EnableAutoHarvest", worldManager.transform);

		// The four income displays are grouped under the prefabs transform.
		Transform incomes = Go("Incomes", prefabs).transform;
		game.Incomes = new Game.IncomePrefabs
		{
			SeedIncomePrefab = Go<IncomeDisplay>("SeedIncome", incomes),
			LostIncomePrefab = Go<IncomeDisplay>("LostIncome", incomes),
			CriticalIncomePrefab = Go<IncomeDisplay>("CriticalIncome", incomes),
			CoreIncomePrefab = Go<IncomeDisplay>("CoreIncome", incomes),
		};
	}

	static T Sequence<T>(string name, Transform parent) where T : MonoBehaviour
	{
		// Both helpers pass false as the last argument to Go, so every sequence and overlay is
		// created the same way.
		return Go<T>(name, parent, false);
	}

	static Overlay_Reveal Overlay(Transform parent)
	{
		// Every overlay has the same name, and they stay distinct because each one has a different
		// parent.
		return Go<Overlay_Reveal>("RevealOverlay", parent, false);
	}
}
