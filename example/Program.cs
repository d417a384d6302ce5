// Plays SMAPI's and the game's part for the mod: makes the graphics device, loads the mod from a mod
// folder, loads a small save as a farmhand, lets that player pick a style and prints every home,
// then starts a day in the next season and returns to title.
// Usage: dotnet run --project example -- [mod folder] [style ID or "default"]
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using StardewModdingAPI;
using StardewModdingAPI.Events;
using StardewValley;
using StardewValley.Buildings;
using StardewValley.Locations;
using StardewValley.Menus;

string modFolder = args.Length > 0 ? args[0] : AppContext.BaseDirectory;
string style = args.Length > 1 ? args[1] : "cottage";

_ = new Game1();
Mod mod = ModLoader.Load(modFolder);
try
{
	mod.Entry(mod.Helper);
}
catch (InvalidDataException error)
{
	Console.Error.WriteLine($"{mod.ModManifest.Name} failed to load: {error.Message}");
	return 1;
}

GameLoopEvents events = mod.Helper.Events.GameLoop;
var host = new Farmer { UniqueMultiplayerID = 1 };
var farmhand = new Farmer { UniqueMultiplayerID = 2 };
var hostHouse = new Building("Farmhouse");
hostHouse.owner.Value = host.UniqueMultiplayerID;
var cabin = new Building("Cabin", new Cabin { OwnerId = farmhand.UniqueMultiplayerID });
var farmhandHouse = new Building("Farmhouse");
farmhandHouse.owner.Value = farmhand.UniqueMultiplayerID;
var farm = new Farm();
farm.buildings.AddRange([hostHouse, cabin]);
var homestead = new GameLocation();
homestead.buildings.Add(farmhandHouse);
Game1.locations = [farm, homestead];
Game1.farmers = [host, farmhand];
Game1.player = farmhand;
Context.IsWorldReady = true;
events.SaveLoaded?.Invoke(null, new SaveLoadedEventArgs());
events.DayStarted?.Invoke(null, new DayStartedEventArgs());

new BuildingSkinMenu(cabin).SetSkin(new(style == "default" ? null : $"{mod.ModManifest.UniqueID}.{style}"));
for (uint tick = 1; tick <= 60; tick++)
{
	events.UpdateTicked?.Invoke(null, new UpdateTickedEventArgs(tick));
}
PrintHomes();

Game1.currentSeason = "summer";
events.DayStarted?.Invoke(null, new DayStartedEventArgs());
PrintHomes();

Context.IsWorldReady = false;
events.ReturnedToTitle?.Invoke(null, new ReturnedToTitleEventArgs());
Console.WriteLine("Returned to title.");
return 0;

void PrintHomes()
{
	Console.WriteLine($"In {Game1.currentSeason}, playing as farmer {Game1.player.UniqueMultiplayerID}:");
	foreach (Building home in Game1.locations.SelectMany(location => location.buildings))
	{
		long owner = home.GetIndoors() is Cabin interior ? interior.OwnerId : home.owner.Value;
		Texture2D texture = home.texture.Value;
		Console.WriteLine(
			$"  {home.buildingType.Value} of farmer {owner}: skin {home.skinId.Value ?? "(default)"}, " +
			$"texture {home.textureName()} ({texture.Name}, {texture.Width}x{texture.Height})");
	}
}
