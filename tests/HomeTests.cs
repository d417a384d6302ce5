/*
 * Raises the save and day events on a small save and checks which skin each home ends up with and
 * which art it draws. A farmer's chosen style is kept in their modData under SelectedStyleKey and
 * is set before SaveLoaded so the mod sees it on load.
 */
using Microsoft.Xna.Framework.Graphics;
using StardewModdingAPI;
using StardewModdingAPI.Events;
using StardewValley;
using StardewValley.Buildings;
using StardewValley.Locations;
using Xunit;

namespace CabinStyles.Tests;

/// <summary>Jobs 5-6: seasonal art, and one style across every home of a farmer.</summary>
public sealed class HomeTests : ModTest
{
	private const string ProxyOwnerKey = "dortatro.QuantumFarm/HomeProxyOwnerId";

	[Fact]
	public void DayStarted_InANewSeason_GivesTheHomesThatSeasonsArt()
	{
		Mod mod = LoadMod();
		this.StartSave(this.Host);
		this.Farmhand.modData[SelectedStyleKey] = Cottage;
		SaveLoaded(mod);
		AssertArt(this.FarmhandCabin, "assets/textures/cottage/spring.png");
		Texture2D springArt = this.FarmhandCabin.texture.Value;

		DayStarted(mod, "spring");
		// Assert.Same needs the very same texture object, so a day in the same season must leave
		// the art untouched.
		Assert.Same(springArt, this.FarmhandCabin.texture.Value);

		DayStarted(mod, "summer");
		AssertArt(this.FarmhandCabin, "assets/textures/cottage/summer.png");
		AssertArt(this.FarmhandHouse, "assets/farmhouse-textures/cottage/summer.png");

		Context.IsWorldReady = false;
		mod.Helper.Events.GameLoop.ReturnedToTitle!(null, new ReturnedToTitleEventArgs());
		// Game1.currentSeason is still summer, yet once the save is closed a fresh load gives
		// spring art.
		Assert.Equal("assets/textures/cottage/spring.png", Game1.content.Load<Texture2D>($"Mods/{ModId}/Textures/cottage").Name);
	}

	[Fact]
	public void SaveLoaded_AsHost_GivesEachFarmersStyleToAllTheirHomes()
	{
		Mod mod = LoadMod();
		this.StartSave(this.Host);
		this.Farmhand.modData[SelectedStyleKey] = Cottage;
		var proxy = new Building("Farmhouse");
		// The proxy farmhouse has no owner set, and the farmer ID in this key is what ties it to
		// the farmhand.
		proxy.modData[ProxyOwnerKey] = "2";
		var plotHolder = new Farmer { UniqueMultiplayerID = 3 };
		plotHolder.modData["dortatro.QuantumFarm/MainFarmPlotAssignment"] = "4";
		plotHolder.modData[SelectedStyleKey] = Lodge;
		// Its interior names the farmhand, but its plot mark matches the plot holder's assignment,
		// and the test expects the plot holder's lodge style to win.
		var plotCabin = new Building("Cabin", new Cabin { OwnerId = 2 });
		plotCabin.modData["dortatro.QuantumFarm/MainFarmPlot"] = "4";
		this.Farm.buildings.AddRange([proxy, plotCabin]);
		Game1.farmers.Add(plotHolder);

		SaveLoaded(mod);

		Assert.Equal(Cottage, this.FarmhandCabin.skinId.Value);
		Assert.Equal(Cottage, this.FarmhandHouse.skinId.Value);
		Assert.Equal(Cottage, proxy.skinId.Value);
		Assert.Equal(Lodge, plotCabin.skinId.Value);
		Assert.Null(this.HostHouse.skinId.Value);
	}

	[Fact]
	public void SaveLoaded_WithAStyleNoHomeHas_FallsBackToTheCabinsLook()
	{
		Mod mod = LoadMod();
		this.StartSave(this.Host);
		this.FarmhandCabin.skinId.Value = "Log Cabin";
		this.Farmhand.modData[SelectedStyleKey] = "RemovedPack.Style";

		SaveLoaded(mod);

		Assert.Equal("Log Cabin", this.FarmhandHouse.skinId.Value);
		// The unknown style is also replaced in the farmer's own record, by the skin their cabin
		// already had.
		Assert.Equal("Log Cabin", this.Farmhand.modData[SelectedStyleKey]);
	}

	[Fact]
	public void SaveLoaded_WithDefault_GivesACabinOwnersFarmhouseTheBaseCabinSkin()
	{
		Mod mod = LoadMod();
		this.StartSave(this.Host);
		this.FarmhandCabin.skinId.Value = Lodge;
		this.Farmhand.modData[SelectedStyleKey] = "default";

		SaveLoaded(mod);

		Assert.Null(this.FarmhandCabin.skinId.Value);
		Assert.Equal($"{ModId}.base-cabin", this.FarmhandHouse.skinId.Value);
	}

	[Fact]
	public void SaveLoaded_AsFarmhand_ChangesOnlyThePlayersOwnHomes()
	{
		Mod mod = LoadMod();
		this.StartSave(this.Farmhand);
		this.Farmhand.modData[SelectedStyleKey] = Cottage;
		this.Host.modData[SelectedStyleKey] = Lodge;

		SaveLoaded(mod);

		Assert.Equal(Cottage, this.FarmhandHouse.skinId.Value);
		// When playing as the farmhand, the host's lodge choice is not applied to the host's
		// house.
		Assert.Null(this.HostHouse.skinId.Value);
	}

	private static void AssertArt(Building home, string expected)
	{
		Assert.Equal(expected, home.texture.Value.Name);
	}
}
