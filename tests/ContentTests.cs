/*
 * Runs the mod against Data/Buildings and its texture assets through the content cache, with other
 * packs played by extra AssetRequested handlers that edit the data or load a sheet. Each asset is
 * built on its first Load and then kept, so handlers are added before that load, and a test that
 * needs a fresh result invalidates the asset first. A texture read from the mod folder is named
 * after its path, so the tests check names to see which PNG was used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using StardewModdingAPI;
using StardewValley;
using StardewValley.GameData.Buildings;
using Xunit;

namespace CabinStyles.Tests;

/// <summary>Jobs 2-4: building skins, style art and farmhouse sheets made from cabin art.</summary>
public sealed class ContentTests : ModTest
{
	private const string OtherPackSkinId = "OtherPack.Barnwood";

	[Fact]
	public void BuildingData_GetsEachStyleOnBothHomes_AndMirrorsOtherCabinSkinsOntoTheFarmhouse()
	{
		Mod mod = LoadMod();
		EditBuildings(mod, buildings =>
		{
			buildings["Cabin"].Skins!.Add(new() { Id = Cottage, Texture = "Mods/OtherPack/Cottage" });
			buildings["Farmhouse"].Skins =
			[
				new() { Id = Lodge, Texture = "Mods/OtherPack/Lodge" },
				new() { Id = "Log Cabin", Texture = "Mods/OtherPack/LogHouse" }
			];
		});
		// The sheet callback throws, so this passes only if building the data never loads the
		// other pack's cabin sheet.
		string mirrored = AddOtherPackCabinSkin(mod, () => throw new InvalidOperationException("not drawn"));

		// A cache hit: the helper already loaded Data/Buildings, which ran every edit once.
		Dictionary<string, BuildingData> buildings = Game1.content.Load<Dictionary<string, BuildingData>>("Data/Buildings");
		Dictionary<string, string?> cabin = buildings["Cabin"].Skins!.ToDictionary(skin => skin.Id!, skin => skin.Texture);
		Dictionary<string, string?> farmhouse = buildings["Farmhouse"].Skins!.ToDictionary(skin => skin.Id!, skin => skin.Texture);

		Assert.Equal($"Mods/{ModId}/Textures/lodge", cabin[Lodge]);
		Assert.Equal("Mods/OtherPack/Cottage", cabin[Cottage]);
		// Skins the pack already gave the farmhouse come first and keep their textures, even where
		// a cabin skin shares the Id (Lodge, Log Cabin). The farmhouse cottage uses the mod's
		// farmhouse art, not a copy of the pack's cabin cottage.
		Assert.Equal([Lodge, "Log Cabin", $"{ModId}.base-cabin", OtherPackSkinId, Cottage], farmhouse.Keys);
		Assert.Equal("Mods/OtherPack/Lodge", farmhouse[Lodge]);
		Assert.Equal("Mods/OtherPack/LogHouse", farmhouse["Log Cabin"]);
		Assert.Equal($"Mods/{ModId}/FarmhouseTextures/cottage", farmhouse[Cottage]);
		Assert.StartsWith($"Mods/{ModId}/MirroredCabinTextures/", farmhouse[$"{ModId}.base-cabin"]);
		Assert.Equal(
			$"Mods/{ModId}/MirroredCabinTextures/717084f670b49fa43db542d2ca5cf16e0a0ad5f30fed9082590079b84097eb86",
			mirrored);
	}

	[Fact]
	public void BuildingData_WithoutAFarmhouse_LogsAnErrorAndIsLeftAsItWas()
	{
		Mod mod = LoadMod();
		EditBuildings(mod, buildings => buildings.Remove("Farmhouse"));

		var buildings = Game1.content.Load<Dictionary<string, BuildingData>>("Data/Buildings");

		Assert.Equal(["Log Cabin"], buildings["Cabin"].Skins!.Select(skin => skin.Id));
		// The log is captured through Console.SetOut in ModTest, and Monitor prefixes
		// LogLevel.Error messages with 'Error: '.
		Assert.Contains("Error: Data/Buildings must contain both 'Cabin' and 'Farmhouse'", this.Log.ToString());
	}

	[Fact]
	public void StyleArt_IsTheSeasonsPngForASeasonalStyle_AndTheOnlyPngOtherwise()
	{
		LoadMod();

		Assert.Equal("assets/textures/cottage/spring.png", LoadTexture($"Mods/{ModId}/Textures/cottage").Name);
		Assert.Equal("assets/farmhouse-textures/cottage/spring.png", LoadTexture($"Mods/{ModId}/FarmhouseTextures/cottage").Name);
		Assert.Equal("assets/textures/lodge/texture.png", LoadTexture($"Mods/{ModId}/Textures/lodge").Name);
		Assert.Equal("assets/farmhouse-textures/lodge/texture.png", LoadTexture($"Mods/{ModId}/FarmhouseTextures/lodge").Name);

		this.StartSave(this.Host);
		Game1.currentSeason = "fall";
		// The cottage art is cached from the spring load above, so without this the fall load
		// would still give spring.png.
		Game1.content.InvalidateCache($"Mods/{ModId}/Textures/cottage");
		Assert.Equal("assets/textures/cottage/fall.png", LoadTexture($"Mods/{ModId}/Textures/cottage").Name);
	}

	[Fact]
	public void MirroredAsset_PutsEachCabinStage32RowsDownItsFarmhouseBand()
	{
		// A cabin sheet holds three 80x112 stages side by side, and a farmhouse sheet holds three
		// 160x144 bands stacked. Each stage lands at the left of its band, 32 rows down, and 32 +
		// 112 = 144 fills the band. Red at cabin (0,0) goes to (0,32). Lime at (159,111), stage 1
		// column 79, goes to row 144+32+111 = 287. Blue at (170,5), stage 2 column 10, goes to row
		// 288+32+5 = 325.
		var pixels = new Color[240 * 112];
		pixels[0] = Color.Red;
		pixels[(111 * 240) + 80 + 79] = Color.Lime;
		pixels[(5 * 240) + 160 + 10] = Color.Blue;
		var cabinSheet = new Texture2D(Game1.graphics.GraphicsDevice, 240, 112);
		cabinSheet.SetData(pixels);
		string mirrored = AddOtherPackCabinSkin(LoadMod(), () => cabinSheet);

		Texture2D sheet = LoadTexture(mirrored);
		var data = new Color[160 * 432];
		sheet.GetData(data);

		Assert.Equal((160, 432), (sheet.Width, sheet.Height));
		Assert.Equal(Color.Red, data[32 * 160]);
		Assert.Equal(Color.Lime, data[((144 + 32 + 111) * 160) + 79]);
		Assert.Equal(Color.Blue, data[((288 + 32 + 5) * 160) + 10]);
		// Only the three marked pixels may be opaque, so nothing is scaled or copied twice.
		Assert.Equal(3, data.Count(pixel => pixel != Color.Transparent));
	}

	[Fact]
	public void MirroredAsset_OfACabinSheetUnder240x112_IsRefused()
	{
		string mirrored = AddOtherPackCabinSkin(LoadMod(), () => new Texture2D(Game1.graphics.GraphicsDevice, 240, 111));

		// One row short is enough. The exception leaves Load before its result is stored, so
		// nothing is cached.
		Assert.Throws<InvalidDataException>(() => LoadTexture(mirrored));
	}

	private static Texture2D LoadTexture(string assetName)
	{
		return Game1.content.Load<Texture2D>(assetName);
	}

	/// <summary>Plays another content pack that edits Data/Buildings before the mod does.</summary>
	private static void EditBuildings(Mod mod, Action<IDictionary<string, BuildingData>> edit)
	{
		mod.Helper.Events.Content.AssetRequested += (_, e) =>
		{
			if (e.NameWithoutLocale.IsEquivalentTo("Data/Buildings"))
			{
				e.Edit(asset => edit(asset.AsDictionary<string, BuildingData>().Data));
			}
		};
	}

	/// <summary>Plays another content pack that adds a cabin skin with the given sheet; gives the
	/// texture asset of the farmhouse's copy of that skin.</summary>
	private static string AddOtherPackCabinSkin(Mod mod, Func<Texture2D> sheet)
	{
		EditBuildings(mod, buildings => buildings["Cabin"].Skins!.Add(
			new() { Id = OtherPackSkinId, Texture = "Mods/OtherPack/Barnwood" }));
		mod.Helper.Events.Content.AssetRequested += (_, e) =>
		{
			if (e.NameWithoutLocale.IsEquivalentTo("Mods/OtherPack/Barnwood"))
			{
				// Without a load, the request would fall to Game1.LoadGameAsset, which throws for
				// names it does not know.
				e.LoadFrom(sheet, AssetLoadPriority.Exclusive);
			}
		};
		// Single throws unless the mod added exactly one farmhouse skin with this Id. This load
		// also fixes the data for the rest of the test, so every handler must already be added.
		return Game1.content.Load<Dictionary<string, BuildingData>>("Data/Buildings")["Farmhouse"].Skins!
			.Single(skin => skin.Id == OtherPackSkinId).Texture!;
	}
}
