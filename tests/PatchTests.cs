/*
 * Checks, through a loaded mod and a started save, that patched game calls give per-player answers
 * for painting permission, applying a chosen style and the art of proxy homes. Each test first
 * sets the current player, since every answer here depends on who is playing.
 */
using Microsoft.Xna.Framework;
using StardewModdingAPI;
using StardewValley;
using StardewValley.Buildings;
using StardewValley.Menus;
using Xunit;

namespace CabinStyles.Tests;

/// <summary>Jobs 7-9: the Harmony patches on painting, choosing a style and proxy art.</summary>
public sealed class PatchTests : ModTest
{
	[Fact]
	public void Painting_IsForTheHomesOwnerOnly_AndOtherBuildingsKeepTheGamesAnswer()
	{
		LoadMod();
		this.StartSave(this.Host);
		var carpenter = new CarpenterMenu();
		var barn = new Building("Barn");
		barn.owner.Value = this.Farmhand.UniqueMultiplayerID;

		Assert.False(this.FarmhandCabin.CanBeReskinned());
		Assert.False(carpenter.HasPermissionsToPaint(this.FarmhandCabin));
		Assert.True(this.HostHouse.CanBeReskinned());
		Assert.True(carpenter.HasPermissionsToPaint(this.HostHouse));
		Assert.True(carpenter.HasPermissionsToPaint(barn));

		// Switching the current player to the farmhand flips both answers, so permission follows
		// who is playing, not who hosts.
		Game1.player = this.Farmhand;
		Assert.True(this.FarmhandCabin.CanBeReskinned());
		Assert.True(carpenter.HasPermissionsToPaint(this.FarmhandCabin));
		Assert.False(this.HostHouse.CanBeReskinned());
	}

	[Fact]
	public void SetSkin_DoesNothingOnAnotherFarmersHome_AndOnTheOwnCabinStylesEveryHome()
	{
		Mod mod = LoadMod();
		this.StartSave(this.Farmhand);
		SaveLoaded(mod);

		new BuildingSkinMenu(this.HostHouse).SetSkin(new(Lodge));
		Assert.Null(this.HostHouse.skinId.Value);
		// The refused call leaves the farmhand's stored style at "default".
		Assert.Equal("default", this.Farmhand.modData[SelectedStyleKey]);

		new BuildingSkinMenu(this.FarmhandCabin).SetSkin(new(Cottage));
		Assert.Equal(Cottage, this.Farmhand.modData[SelectedStyleKey]);
		Assert.Equal(Cottage, this.FarmhandHouse.skinId.Value);
	}

	[Fact]
	public void ProxySourceRect_MovesDownOneStagePerOwnerUpgrade_UpToTheThird()
	{
		LoadMod();
		this.StartSave(this.Host);
		var proxy = new Building("Farmhouse");
		// The owner id in modData ties the proxy's art to that farmer's upgrade level, not to the
		// host's level 2.
		proxy.modData["dortatro.QuantumFarm/HomeProxyOwnerId"] = "2";
		this.Host.HouseUpgradeLevel = 2;

		this.Farmhand.HouseUpgradeLevel = 1;
		// Each stage is a 144-pixel row: level 1 starts at y 144 and level 3 at y 288.
		Assert.Equal(new Rectangle(0, 144, 160, 144), proxy.getSourceRect());
		this.Farmhand.HouseUpgradeLevel = 3;
		Assert.Equal(new Rectangle(0, 288, 160, 144), proxy.getSourceRect());
		Assert.Equal(new Rectangle(0, 0, 160, 144), this.HostHouse.getSourceRect());
	}
}
