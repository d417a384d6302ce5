// Plays the host for each test: the graphics device (made once, on the one test thread), an empty game
// with no patches, the log captured, the mod loaded from a folder and a small save.
using System;
using System.IO;
using HarmonyLib;
using StardewModdingAPI;
using StardewModdingAPI.Events;
using StardewValley;
using StardewValley.Buildings;
using StardewValley.Locations;

namespace CabinStyles.Tests;

public abstract class ModTest : IDisposable
{
	protected const string ModId = "garnovex.CabinStyles";
	protected const string SelectedStyleKey = ModId + "/SelectedStyle";
	protected const string Cottage = ModId + ".cottage";
	protected const string Lodge = ModId + ".lodge";

	protected readonly StringWriter Log = new();
	protected readonly Farmer Host = new() { UniqueMultiplayerID = 1 };
	protected readonly Farmer Farmhand = new() { UniqueMultiplayerID = 2 };
	protected readonly Farm Farm = new();
	protected readonly Building HostHouse = new("Farmhouse");
	protected readonly Building FarmhandCabin = new("Cabin", new Cabin { OwnerId = 2 });
	protected readonly Building FarmhandHouse = new("Farmhouse");
	private readonly TextWriter console = Console.Out;

	static ModTest()
	{
		_ = new Game1();
	}

	protected ModTest()
	{
		new Harmony(ModId).UnpatchAll(ModId);
		Game1.locations = [];
		Game1.farmers = [];
		Game1.currentSeason = "spring";
		Context.IsWorldReady = false;
		Console.SetOut(this.Log);
	}

	public void Dispose()
	{
		Console.SetOut(this.console);
	}

	/// <summary>Loads the mod from a folder (by default the tests' output, which holds the shipped mod) and calls Entry.</summary>
	protected static Mod LoadMod(string? folder = null)
	{
		Mod mod = ModLoader.Load(folder ?? AppContext.BaseDirectory);
		mod.Entry(mod.Helper);
		return mod;
	}

	/// <summary>A save with the host's farmhouse and the farmhand's cabin on the farm, and the farmhand's own
	/// farmhouse on a second location.</summary>
	protected void StartSave(Farmer player)
	{
		this.FarmhandHouse.owner.Value = this.Farmhand.UniqueMultiplayerID;
		this.Farm.buildings.AddRange([this.HostHouse, this.FarmhandCabin]);
		var homestead = new GameLocation();
		homestead.buildings.Add(this.FarmhandHouse);
		Game1.locations = [this.Farm, homestead];
		Game1.farmers = [this.Host, this.Farmhand];
		Game1.player = player;
		Context.IsWorldReady = true;
	}

	protected static void SaveLoaded(Mod mod)
	{
		mod.Helper.Events.GameLoop.SaveLoaded!(null, new SaveLoadedEventArgs());
	}

	protected static void DayStarted(Mod mod, string season)
	{
		Game1.currentSeason = season;
		mod.Helper.Events.GameLoop.DayStarted!(null, new DayStartedEventArgs());
	}
}
