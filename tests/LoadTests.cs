/*
 * Loads the mod, either shipped or with a catalog written for the test, and checks what Entry
 * leaves registered. Before each test, ModTest removes every patch under the mod's ID, so patch
 * checks see only this Entry.
 */
using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using StardewModdingAPI;
using StardewModdingAPI.Events;
using Xunit;

namespace CabinStyles.Tests;

/// <summary>Job 1: loading and validating the catalog.</summary>
public sealed class LoadTests : ModTest
{
	[Fact]
	public void Entry_OnTheShippedCatalog_RegistersItsHandlersAndPatches()
	{
		ModEvents events = LoadMod().Helper.Events;

		Assert.NotNull(events.Content.AssetRequested);
		Assert.NotNull(events.GameLoop.SaveLoaded);
		Assert.NotNull(events.GameLoop.DayStarted);
		Assert.NotNull(events.GameLoop.UpdateTicked);
		Assert.NotNull(events.GameLoop.ReturnedToTitle);
		Assert.Equal(4, new Harmony(ModId).GetPatchedMethods().Count());
	}

	/// <summary>
	/// The three catalogs are empty, have a style with no Name, and repeat an Id.
	/// </summary>
	[Theory]
	[InlineData("[]")]
	[InlineData("""[{ "Id": "plain", "Description": "No name." }]""")]
	[InlineData("""[{ "Id": "plain", "Name": "A", "Description": "a" }, { "Id": "plain", "Name": "B", "Description": "b" }]""")]
	public void Entry_OnABrokenCatalog_ThrowsBeforeAnyHandlerOrPatch(string catalog)
	{
		string folder = Directory.CreateTempSubdirectory().FullName;
		Directory.CreateDirectory(Path.Combine(folder, "assets"));
		File.WriteAllText(Path.Combine(folder, "assets", "styles.json"), catalog);
		foreach (string file in new[] { "manifest.json", "CabinStyles.dll" })
		{
			// Only the manifest and the DLL are copied, so the catalog Entry finds is the
			// styles.json written above.
			File.Copy(Path.Combine(AppContext.BaseDirectory, file), Path.Combine(folder, file));
		}

		Mod mod = ModLoader.Load(folder);

		Assert.Throws<InvalidDataException>(() => mod.Entry(mod.Helper));
		Assert.Null(mod.Helper.Events.Content.AssetRequested);
		Assert.Null(mod.Helper.Events.GameLoop.SaveLoaded);
		Assert.False(Harmony.HasAnyPatches(ModId));
		Directory.Delete(folder, recursive: true);
	}
}
