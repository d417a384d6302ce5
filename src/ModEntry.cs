using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HarmonyLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using StardewModdingAPI;
using StardewModdingAPI.Events;
using StardewValley;
using StardewValley.Buildings;
using StardewValley.GameData.Buildings;
using StardewValley.Locations;
using StardewValley.Menus;
using System.Security.Cryptography;

namespace CabinStyles;

#pragma warning disable AvoidNetField

/// <summary>The cabin style content mod's entry point.</summary>
public sealed class ModEntry : Mod
{
	/// <summary>The unique ID for this mod.</summary>
	private const string ModId = "garnovex.CabinStyles";

	/// <summary>The asset name prefix for all cabin building skin IDs.</summary>
	private const string SkinIdPrefix = ModId + ".";

	/// <summary>The base asset name for all standalone cabin textures.</summary>
	private const string TextureAssetPrefix = "Mods/" + ModId + "/Textures";

	/// <summary>The base asset name for farmhouse textures containing cabin stages.</summary>
	private const string FarmhouseTextureAssetPrefix =
		"Mods/" + ModId + "/FarmhouseTextures";

	/// <summary>The asset-name prefix for harmless makeshift farmhouse skins.</summary>
	private const string MirroredTextureAssetPrefix =
		"Mods/" + ModId + "/MirroredCabinTextures";

	/// <summary>The custom skin that reproduces the cabin's normal texture for farmhouses.</summary>
	private const string BaseCabinMirrorSkinId = ModId + ".base-cabin";

	/// <summary>The synchronized player model-data key containing the selected style.</summary>
	private const string SelectedStyleKey = ModId + "/SelectedStyle";

	/// <summary>The synchronized style selection that uses normal cabin or farmhouse art.</summary>
	private const string DefaultStyleToken = "default";

	/// <summary>Quantum Farm's persistent original-owner flag on its cabin proxies.</summary>
	private const string HomesteadProxyOwnerKey = "dortatro.QuantumFarm/HomeProxyOwnerId";

	/// <summary>Quantum Farm's assigned-plot flag on real and proxy cabin buildings.</summary>
	private const string MainFarmPlotKey = "dortatro.QuantumFarm/MainFarmPlot";

	/// <summary>Quantum Farm's permanent main-farm plot assignment on a farmhand.</summary>
	private const string MainFarmPlotAssignmentKey =
		"dortatro.QuantumFarm/MainFarmPlotAssignment";

	/// <summary>The active mod instance.</summary>
	private static ModEntry? Instance { get; set; }

	/// <summary>The cabin style definitions loaded from JSON.</summary>
	private IReadOnlyList<CabinStyleDefinition> Styles { get; set; } =
		Array.Empty<CabinStyleDefinition>();

	/// <summary>Makeshift farmhouse skin IDs mapped to internal texture-asset names.</summary>
	private Dictionary<string, string> MirroredTextureSources { get; } =
		new(StringComparer.OrdinalIgnoreCase);

	/// <summary>The farm season for which cabin textures were last loaded and invalidated.</summary>
	private string? LoadedSeason { get; set; }

	/// <summary>Whether this mod is currently replacing every cabin's skin.</summary>
	private bool IsSynchronizingHomes { get; set; }

	/// <summary>The mod entry point, called after the mod is first loaded.</summary>
	/// <param name="helper">Provides simplified APIs for writing mods.</param>
	public override void Entry(IModHelper helper)
	{
		Instance = this;
		Styles = helper.Data.ReadJsonFile<List<CabinStyleDefinition>>("assets/styles.json")
			?? throw new InvalidDataException(
				"The cabin style catalog at assets/styles.json is missing or invalid.");
		// Validation runs before patching and event registration, so a bad catalog fails loading
		// without leaving partial hooks behind.
		ValidateCatalog(Styles);
		ApplyHarmonyPatches();

		helper.Events.Content.AssetRequested += this.OnAssetRequested;
		helper.Events.GameLoop.SaveLoaded += this.OnSaveLoaded;
		helper.Events.GameLoop.DayStarted += this.OnDayStarted;
		helper.Events.GameLoop.UpdateTicked += this.OnUpdateTicked;
		helper.Events.GameLoop.ReturnedToTitle += this.OnReturnedToTitle;
	}

	/// <summary>Patch methods that support better syncing of mod data.</summary>
	private void ApplyHarmonyPatches() {
		// The manifest ID scopes these patches to this mod in Harmony.
		var harmony = new Harmony(ModManifest.UniqueID);

		// Allow the skin options.
		// Because we don't change anything in Building_CanBeReskinned_Postfix if the current
		// player is the main farm home owner/the mod is run in single-player, we don't have to
		// explicitly check if we are in multiplayer.
		harmony.Patch(
			original: AccessTools.Method(typeof(Building), nameof(Building.CanBeReskinned), [typeof(bool)]),
			postfix: new HarmonyMethod(GetType(), nameof(Building_CanBeReskinned_Postfix))
		);
		harmony.Patch(
			original: AccessTools.Method(typeof(CarpenterMenu), "HasPermissionsToPaint", [typeof(Building)]),
			postfix: new HarmonyMethod(GetType(), nameof(CarpenterMenu_HasPermissionsToPaint_Postfix))
		);

		// Sync the changes. We need a little more control whether this needs a call to
		// SynchronizeOwnerHomes (and whether the player is the owner) for the changes to not
		// override the farmer's permanent style selection when they change another farmer's home.
		harmony.Patch(
			original: AccessTools.Method(typeof(BuildingSkinMenu), nameof(BuildingSkinMenu.SetSkin), [typeof(BuildingSkinMenu.SkinEntry)]),
			prefix: new HarmonyMethod(GetType(), nameof(BuildingSkinMenu_SetSkin_Prefix)),
			postfix: new HarmonyMethod(GetType(), nameof(BuildingSkinMenu_SetSkin_Postfix))
		);

		// Change the source rects (in scope for this mod) consistent.
		harmony.Patch(
			original: AccessTools.Method(typeof(Building), nameof(Building.getSourceRect), []),
			postfix: new HarmonyMethod(GetType(), nameof(Building_GetSourceRect_Postfix))
		);
	}

	/// <summary>Adds the cabin styles to building data and loads their textures.</summary>
	private void OnAssetRequested(object? sender, AssetRequestedEventArgs e)
	{
		if (e.NameWithoutLocale.IsEquivalentTo("Data/Buildings", useBaseName: false))
		{
			e.Edit(asset =>
			{
				var buildings = asset.AsDictionary<string, BuildingData>().Data;
				if (!buildings.TryGetValue("Cabin", out BuildingData? cabin) ||
					!buildings.TryGetValue("Farmhouse", out BuildingData? farmhouse))
				{
					this.Monitor.Log(
						"Data/Buildings must contain both 'Cabin' and 'Farmhouse' entries for cabin styles.",
						LogLevel.Error);
					return;
				}

				RegisterMirroredCabinSkins(cabin, farmhouse);
				AddStyles(cabin, GetTextureAssetName);
				AddStyles(farmhouse, GetFarmhouseTextureAssetName);
			}, AssetEditPriority.Late);
			return;
		}

		CabinStyleDefinition? requestedStyle = Styles.FirstOrDefault(
			style => e.NameWithoutLocale.IsEquivalentTo(GetTextureAssetName(style)));
		if (requestedStyle is not null)
		{
			// Load the season-aware path when the cached texture is created, not during this
			// request. Calling GetTexturePath/GetCurrentFarmSeason here would re-enter the
			// asset being loaded.
			e.LoadFrom(
				() => this.Helper.ModContent.Load<Texture2D>(
					requestedStyle.GetTexturePath(GetCurrentFarmSeason())),
				AssetLoadPriority.Exclusive);
			return;
		}

		requestedStyle = Styles.FirstOrDefault(
			style => e.NameWithoutLocale.IsEquivalentTo(GetFarmhouseTextureAssetName(style)));
		if (requestedStyle is not null)
		{
			e.LoadFrom(
				() => this.Helper.ModContent.Load<Texture2D>(
					requestedStyle.GetFarmhouseTexturePath(GetCurrentFarmSeason())),
				AssetLoadPriority.Exclusive);
			return;
		}

		// A default KeyValuePair has a null Key, so a null Key means no mirrored asset matched.
		KeyValuePair<string, string> mirroredTexture = MirroredTextureSources
			.FirstOrDefault(pair => e.NameWithoutLocale.IsEquivalentTo(pair.Key));
		if (mirroredTexture.Key is not null)
		{
			e.LoadFrom(
				() => this.CreateFarmhouseTexture(mirroredTexture.Value),
				AssetLoadPriority.Exclusive);
		}
	}

	private void RegisterMirroredCabinSkins(BuildingData cabin, BuildingData farmhouse)
	{
		farmhouse.Skins ??= [];
		cabin.Skins ??= [];
		// Every Data/Buildings edit rebuilds the map from scratch. Entries from cabin skins that
		// have since been removed do not linger.
		this.MirroredTextureSources.Clear();
		HashSet<string> farmhouseSkinIds = farmhouse.Skins.Where(
			skin => skin?.Id is not null).Select(skin => skin.Id!).ToHashSet(StringComparer.Ordinal);

		// Preserve the stone's default appearance explicitly. Leaving the selection empty
		// would only work while the farmhouse was actually using what currently happens to
		// be skin[0]; a mod adapting farmhouses to multi-skin cabin data could otherwise
		// select the wrong image.
		if (farmhouseSkinIds.Add(BaseCabinMirrorSkinId))
		{
			farmhouse.Skins.Add(new BuildingSkin
			{
				Id = BaseCabinMirrorSkinId,
				Name = cabin.Name ?? "Stone Cabin",
				NameForGeneralType = cabin.NameForGeneralType ?? cabin.Name ?? "Cabin",
				Description = cabin.Description ?? "The cabin's default appearance.",
				Texture = this.RegisterMirroredTexture("base-cabin", cabin.Texture),
				ShowAsSeparateConstructionEntry = false,
				Metadata = new Dictionary<string, string>(cabin.Metadata ?? [])
			});
		}

		// Copy cabin skins dynamically. This lets cabin-skin-pack mods coexist: adapted
		// farmhouses gain their makeshift variants while the cabins remain unchanged.
		foreach (BuildingSkin cabinSkin in cabin.Skins.Where(
			skin => skin?.Id is not null &&
				!skin.Id.StartsWith(SkinIdPrefix, StringComparison.Ordinal) &&
				!string.IsNullOrWhiteSpace(skin.Texture)))
		{
			string textureAssetName = this.RegisterMirroredTexture(
				cabinSkin.Id!, cabinSkin.Texture!);
			// The texture is registered even when the farmhouse already has a skin with this ID.
			// In that case the existing skin is kept and the mirrored asset simply goes unused.
			if (farmhouseSkinIds.Add(cabinSkin.Id!))
			{
				farmhouse.Skins.Add(new BuildingSkin
				{
					Id = cabinSkin.Id,
					Name = cabinSkin.Name,
					NameForGeneralType = cabinSkin.NameForGeneralType,
					Description = cabinSkin.Description,
					Texture = textureAssetName,
					Condition = cabinSkin.Condition,
					ShowAsSeparateConstructionEntry = false,
					Metadata = new Dictionary<string, string>(cabinSkin.Metadata ?? [])
				});
			}
		}
	}

	private string RegisterMirroredTexture(string sourceId, string sourceTexture)
	{
		// Asset names cannot contain every possible skin ID character; the ID hash is also
		// unique after case-folding.
		string hash = Convert.ToHexString(
			SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(sourceId))).ToLowerInvariant();
		string assetName = $"{MirroredTextureAssetPrefix}/{hash}";
		this.MirroredTextureSources[assetName] = sourceTexture;
		return assetName;
	}

	private Texture2D CreateFarmhouseTexture(string sourceAssetName)
	{
		Texture2D source = this.Helper.GameContent.Load<Texture2D>(sourceAssetName);
		// The copy loop reads three 80-pixel stages across and 112 rows down. A smaller sheet
		// would read past the end of the source array, so it is rejected here instead.
		if (source.Width < 240 || source.Height < 112)
		{
			throw new InvalidDataException(
				$"Cabin texture '{sourceAssetName}' must be at least 240x112, " +
				$"but it is {source.Width}x{source.Height}.");
		}

		var sourceData = new Microsoft.Xna.Framework.Color[source.Width * source.Height];
		source.GetData(sourceData);
		// Each output sheet is 160 pixels wide and 432 rows tall, which holds three farmhouse
		// stages of 144 rows each.
		var data = new Microsoft.Xna.Framework.Color[160 * 432];
		for (int stage = 0; stage < 3; stage++)
		{
			for (int row = 0; row < 112; row++)
			{
				// Each 80-pixel cabin stage is placed 32 rows down in its 144-row farmhouse stage.
				int sourceIndex = row * source.Width + (stage * 80);
				// For example, stage 1 at row 0 writes to row 144 + 32 = 176, so the 112 cabin
				// rows fill rows 176 to 287. The rest of the farmhouse stage stays transparent.
				int destinationIndex = ((stage * 144) + 32 + row) * 160;
				Array.Copy(sourceData, sourceIndex, data, destinationIndex, 80);
			}
		}

		var texture = new Texture2D(Game1.graphics.GraphicsDevice, 160, 432);
		texture.Name = $"@{ModId}.MirroredCabinTexture";
		texture.SetData(data);
		return texture;
	}

	/// <summary>Adds the catalog's custom skins to one base building definition.</summary>
	/// <param name="building">The building currently being edited by SMAPI.</param>
	/// <param name="getTextureAssetName">
	/// Selects the standalone building art or the cabin section in a farmhouse sheet.
	/// </param>
	private void AddStyles(
		BuildingData building,
		Func<CabinStyleDefinition, string> getTextureAssetName)
	{
		building.Skins ??= [];
		HashSet<string> existingSkinIds = building.Skins.Where(
			skin => skin?.Id is not null).Select(skin => skin.Id!).ToHashSet(StringComparer.Ordinal);

		foreach (CabinStyleDefinition style in Styles)
		{
			string skinId = GetSkinId(style);
			// IDs are compared ordinally, so an ID that differs only in case is still added.
			if (!existingSkinIds.Add(skinId))
			{
				// Another content mod got there first. Preserve that owner's definition rather
				// than creating a duplicate or overwriting their data.
				continue;
			}

			building.Skins.Add(new BuildingSkin
			{
				Id = skinId,
				Name = style.Name,
				NameForGeneralType = style.Name,
				Description = style.Description,
				Texture = getTextureAssetName(style),
				ShowAsSeparateConstructionEntry = false
			});
		}
	}

	private void OnSaveLoaded(object? sender, SaveLoadedEventArgs e)
	{
		this.RefreshSeasonalTextures(force: true);
		SynchronizeAllHomes();
	}

	private void OnDayStarted(object? sender, DayStartedEventArgs e)
	{
		this.RefreshSeasonalTextures(force: false);
		SynchronizeAllHomes();
	}

	private void OnUpdateTicked(object? sender, UpdateTickedEventArgs e)
	{
		// Temporary homes can appear between date transitions (Quantum Farm Homestead replaces
		// its cabin with a main-farm proxy while the owner is away). A once-per-second sweep
		// keeps those proxies, the farmer's cabin, and farmhand farmhouses in one style.
		if (e.IsMultipleOf(60))
		{
			SynchronizeAllHomes();
		}
	}

	private void OnReturnedToTitle(object? sender, ReturnedToTitleEventArgs e)
	{
		// Force the next loaded save to rerun the initial seasonal setup.
		this.LoadedSeason = null;
		// Cached textures still reflect the last save's season, so they are dropped before another
		// save can use them.
		this.InvalidateTextureCache();
	}

	/// <summary>Invalidates seasonal cabin textures when the game's loaded season changes.</summary>
	/// <param name="force">
	/// Always invalidates the textures, regardless of whether the known season has changed.
	/// </param>
	private void RefreshSeasonalTextures(bool force)
	{
		string season = GetCurrentFarmSeason();
		// Without force, the caches are invalidated only when the season changes. This keeps the
		// daily check cheap.
		if (!force && string.Equals(this.LoadedSeason, season, StringComparison.Ordinal))
		{
			return;
		}

		this.LoadedSeason = season;
		this.InvalidateTextureCache();
		// Buildings hold a reference to their loaded texture. After invalidation they must reload
		// it, or they keep drawing last season's art.
		ResetSelectedHomeTextures();
	}

	/// <summary>Invalidates every seasonal style-texture variant in the content cache.</summary>
	private void InvalidateTextureCache()
	{
		foreach (CabinStyleDefinition style in this.Styles.Where(style => style.Seasonal))
		{
			this.Helper.GameContent.InvalidateCache(GetTextureAssetName(style));
			this.Helper.GameContent.InvalidateCache(GetFarmhouseTextureAssetName(style));
		}
		foreach (string textureAssetName in this.MirroredTextureSources.Keys)
		{
			this.Helper.GameContent.InvalidateCache(textureAssetName);
		}
	}

	/// <summary>Reapplies buildings' selected skins after their texture cache is invalidated.</summary>
	private static void ResetSelectedHomeTextures()
	{
		if (!Context.IsWorldReady)
		{
			return;
		}

		foreach (Building home in GetSupportedHomes())
		{
			home.resetTexture();
		}
	}

	/// <summary>Applies each player's selected cabin skin to every Cabin and homestead Farmhouse.</summary>
	private void SynchronizeAllHomes()
	{
		// Setting skinId on a home can trigger more synchronization through these same handlers.
		// The flag stops that from re-entering while homes are being rewritten.
		if (!Context.IsWorldReady || this.IsSynchronizingHomes)
		{
			return;
		}

		// Farmhands only update their own homes. The host updates every player's homes.
		IEnumerable<Farmer> owners = Context.IsMainPlayer
			? Game1.getAllFarmers()
			: [Game1.player];
		// Each owner is synchronized once, even if the farmer list repeats a multiplayer ID.
		foreach (Farmer owner in owners.Where(owner => owner is not null)
			.GroupBy(owner => owner.UniqueMultiplayerID)
			.Select(group => group.First()))
		{
			this.SynchronizeOwnerHomes(owner);
		}
	}

	/// <summary>Applies an owner's selected base-cabin or farmhouse style to that status group.</summary>
	/// <param name="owner">The farmer whose model data contains the style.</param>
	/// <param name="selectedStyle">A raw selection that differs from stored model data.</param>
	private void SynchronizeOwnerHomes(Farmer owner, string? selectedStyle = null)
	{
		// Use the owner's main-farm home as the reference for their whole set of homes.
		Building? canonicalHome = FindCanonicalMainFarmHome(owner.UniqueMultiplayerID);
		if (canonicalHome is null)
		{
			return;
		}

		// The priority is: an explicit selection first, then the saved selection, then the skin
		// the canonical home currently shows.
		string style = selectedStyle ??
			(owner.modData.TryGetValue(SelectedStyleKey, out string? savedStyle)
				? savedStyle
				: GetStyleToken(canonicalHome, canonicalHome));
		if (canonicalHome.isCabin && string.Equals(style, BaseCabinMirrorSkinId, StringComparison.Ordinal))
		{
			// On a cabin, the base-cabin mirror skin is the same as the default look.
			style = DefaultStyleToken;
		}
		// A saved style that no longer exists on any of the owner's homes, such as one from a
		// removed pack, falls back to the current look of the canonical home.
		if (!IsStyleAvailable(style, owner.UniqueMultiplayerID))
		{
			style = GetStyleToken(canonicalHome, canonicalHome);
		}

		owner.modData[SelectedStyleKey] = style;
		this.IsSynchronizingHomes = true;
		try
		{
			foreach (Building home in GetSupportedHomes())
			{
				if (!TryGetHomeOwnerId(home, out long ownerId) || ownerId != owner.UniqueMultiplayerID)
				{
					continue;
				}

				string? targetSkinId = ResolveTargetSkinId(style, canonicalHome, home);
				// A home whose building data lacks the target skin is left as it is rather than
				// given an unknown skin ID.
				if (targetSkinId is not null &&
					Building.GetSkin(targetSkinId, home.GetData()) is null)
				{
					this.Monitor.LogOnce(
						$"Can't mirror cabin style '{targetSkinId}' to {home.buildingType.Value}; " +
						"that building has no matching skin data.",
						LogLevel.Warn);
					continue;
				}

				// Assigning only on change avoids a net-field write for homes that already match,
				// which would otherwise happen on every sweep each second.
				if (!string.Equals(home.skinId.Value, targetSkinId, StringComparison.Ordinal))
				{
					home.skinId.Value = targetSkinId;
				}
			}
		}
		finally
		{
			this.IsSynchronizingHomes = false;
		}
	}

	private static string GetStyleToken(Building selectedHome, Building canonicalHome)
	{
		string? skinId = selectedHome.skinId.Value;
		if (skinId is null || canonicalHome.isCabin &&
			string.Equals(skinId, BaseCabinMirrorSkinId, StringComparison.Ordinal))
		{
			return DefaultStyleToken;
		}

		return skinId;
	}

	private static string? ResolveTargetSkinId(
		string style,
		Building canonicalHome,
		Building targetHome)
	{
		if (!string.Equals(style, DefaultStyleToken, StringComparison.Ordinal))
		{
			return style;
		}

		// A cabin's `null` skin is its default look; only a farmhouse mirroring a cabin owner's
		// default look needs the explicit makeshift farmhouse skin.
		return !canonicalHome.isCabin || targetHome.isCabin ? null : BaseCabinMirrorSkinId;
	}

	private static bool IsStyleAvailable(string style, long ownerId)
	{
		if (string.Equals(style, DefaultStyleToken, StringComparison.Ordinal))
		{
			return true;
		}

		return GetSupportedHomes().Any(
			home => TryGetHomeOwnerId(home, out long homeOwnerId) &&
				homeOwnerId == ownerId &&
				Building.GetSkin(style, home.GetData()) is not null);
	}

	private static Building? FindCanonicalMainFarmHome(long ownerId)
	{
		GameLocation? farm = Game1.getFarm();
		if (farm is null)
		{
			return null;
		}

		// The main player's canonical home is a farmhouse. A farmhand's canonical home is a cabin.
		bool isMainPlayer = Game1.MasterPlayer?.UniqueMultiplayerID == ownerId;
		return farm.buildings.FirstOrDefault(
			building => IsSupportedHome(building) &&
				TryGetHomeOwnerId(building, out long homeOwnerId) &&
				homeOwnerId == ownerId &&
				(isMainPlayer ? !building.isCabin : building.isCabin));
	}

	private static IEnumerable<Building> GetSupportedHomes()
	{
		if (Game1.locations is null)
		{
			yield break;
		}

		// Farmhands' farmhouses remain ordinary FarmHouse instances. Mod data can identify them
		// and any Quantum Farm cabin proxy currently resident on the main farm.
		foreach (GameLocation location in Game1.locations)
		{
			foreach (Building building in location.buildings)
			{
				if (IsSupportedHome(building))
				{
					yield return building;
				}
			}
		}
	}

	private static bool IsSupportedHome(Building? building)
	{
		return building is not null && (building.isCabin ||
			string.Equals(building.buildingType.Value, "Farmhouse", StringComparison.Ordinal));
	}

	private static bool TryGetHomeOwnerId(Building building, out long ownerId)
	{
		ownerId = 0;
		if (!IsSupportedHome(building))
		{
			return false;
		}

		if (building.modData.TryGetValue(MainFarmPlotKey, out string? plotText))
		{
			// Plot numbers outside 1 to 12 or that fail to parse make the building count as
			// unowned.
			if (!int.TryParse(plotText, out int plot) || plot is < 1 or > 12)
			{
				return false;
			}

			// The plot flag takes priority over every other ownership source. The owner is
			// whichever claimed farmer has this plot assigned.
			Farmer? plotOwner = Game1.getAllFarmers()
				.Where(farmer => farmer is not null && !farmer.isUnclaimedFarmhand)
				.GroupBy(farmer => farmer.UniqueMultiplayerID)
				.Select(group => group.First())
				.FirstOrDefault(farmer => farmer.modData.TryGetValue(
					MainFarmPlotAssignmentKey, out string? assignedPlot) &&
					int.TryParse(assignedPlot, out int assignedValue) &&
					assignedValue == plot);
			// If no farmer holds the plot, the ID stays 0 and the building is treated as unowned.
			ownerId = plotOwner?.UniqueMultiplayerID ?? 0L;
			return plotOwner is not null;
		}

		if (building.modData.TryGetValue(HomesteadProxyOwnerKey, out string? proxyOwner) &&
			long.TryParse(proxyOwner, out ownerId))
		{
			return true;
		}

		if (building.isCabin)
		{
			// A cabin that has an owner but an OwnerId of 0 is still treated as unowned.
			if (building.GetIndoors() is Cabin { HasOwner: true } cabin)
			{
				ownerId = cabin.OwnerId;
				return ownerId != 0;
			}

			// A cabin without an owner stays unclaimed.
			return false;
		}

		// Otherwise a farmhouse belongs to the owner recorded on the building.
		if (building.owner.Value != 0)
		{
			ownerId = building.owner.Value;
			return true;
		}

		// The farm's normal Farmhouse may stop using `owner` after its Cabin-derived proxy is
		// temporarily away, but it certainly belongs to the main player.
		if (Game1.getFarm()?.buildings.Contains(building) == true &&
			!building.modData.ContainsKey(MainFarmPlotKey) &&
			Game1.MasterPlayer is not null)
		{
			ownerId = Game1.MasterPlayer.UniqueMultiplayerID;
			return true;
		}

		return false;
	}

	private static bool IsOwnedByCurrentPlayer(Building building)
	{
		return Context.IsWorldReady && TryGetHomeOwnerId(building, out long ownerId) &&
			ownerId == Game1.player.UniqueMultiplayerID;
	}

	private static void Building_CanBeReskinned_Postfix(
		Building __instance,
		ref bool __result)
	{
		// This only ever narrows permission. Non-home buildings, and homes owned by the current
		// player, keep the game's result.
		if (IsSupportedHome(__instance) && !IsOwnedByCurrentPlayer(__instance))
		{
			__result = false;
		}
	}

	private static void CarpenterMenu_HasPermissionsToPaint_Postfix(
		Building __0,
		ref bool __result)
	{
		if (IsSupportedHome(__0))
		{
			// Unlike the reskin check, this also grants paint permission to owners the game would
			// refuse.
			__result = IsOwnedByCurrentPlayer(__0);
		}
	}

	private static bool BuildingSkinMenu_SetSkin_Prefix(
		BuildingSkinMenu __instance,
		ref bool __state)
	{
		// Returning false skips the game's SetSkin, so a non-owner's selection is never applied.
		// __state carries that decision to the postfix.
		__state = !IsSupportedHome(__instance.Building) || IsOwnedByCurrentPlayer(__instance.Building);
		return __state;
	}

	private static void BuildingSkinMenu_SetSkin_Postfix(
		BuildingSkinMenu __instance,
		bool __state)
	{
		if (!__state || !IsSupportedHome(__instance.Building) || Instance is null)
		{
			return;
		}

		// This is checked again after the skin is set, so only an owner's change becomes their
		// saved style. Changing another farmer's home never overwrites the player's own selection.
		if (!TryGetHomeOwnerId(__instance.Building, out long ownerId) ||
			ownerId != Game1.player.UniqueMultiplayerID)
		{
			return;
		}

		Building? canonicalHome = FindCanonicalMainFarmHome(ownerId);
		if (canonicalHome is null)
		{
			return;
		}

		// The style is read from the building that was just painted. Default-equivalent skins are
		// normalised first so every home resolves consistently.
		string selectedStyle = GetStyleToken(__instance.Building, canonicalHome);
		Game1.player.modData[SelectedStyleKey] = selectedStyle;
		Instance.SynchronizeOwnerHomes(Game1.player, selectedStyle);
	}

	private static void Building_GetSourceRect_Postfix(
		Building __instance,
		ref Rectangle __result)
	{
		// Only Quantum Farm proxies are changed here. Every other building keeps the game's source
		// rectangle.
		if (!__instance.modData.TryGetValue(HomesteadProxyOwnerKey, out string? ownerText) ||
			!long.TryParse(ownerText, out long ownerId))
		{
			return;
		}

		Farmer? owner = Game1.getAllFarmers().FirstOrDefault(farmer => farmer.UniqueMultiplayerID == ownerId);
		BuildingData? data = __instance.GetData();
		if (owner is null || data is null || data.SourceRect == Rectangle.Empty)
		{
			return;
		}

		Rectangle rect = data.SourceRect;
		// Each upgrade level moves down one stage height, up to the third stage. For example, a
		// SourceRect at Y 0 with height 144 and level 3 gives Y 288.
		rect.Y += rect.Height * Math.Min(owner.HouseUpgradeLevel, 2);
		__result = __instance.ApplySourceRectOffsets(rect);
	}

	/// <summary>Gets the current farm season key, or <c>spring</c> outside a loaded save.</summary>
	private static string GetCurrentFarmSeason()
	{
		if (!Context.IsWorldReady)
		{
			// No farm exists before a save is loaded, so asset loads before that time use spring
			// art.
			return "spring";
		}

		return Game1.GetSeasonKeyForLocation(Game1.getFarm());
	}

	/// <summary>Creates the custom building skin ID for a cabin style.</summary>
	/// <param name="style">The cabin style catalog entry.</param>
	private static string GetSkinId(CabinStyleDefinition style)
	{
		return $"{SkinIdPrefix}{style.Id}";
	}

	/// <summary>Creates the content asset name for a cabin style's standalone texture.</summary>
	/// <param name="style">The cabin style catalog entry.</param>
	private static string GetTextureAssetName(CabinStyleDefinition style)
	{
		return $"{TextureAssetPrefix}/{style.Id}";
	}

	/// <summary>Creates the content asset name for a cabin style's farmhouse sheet.</summary>
	/// <param name="style">The cabin style catalog entry.</param>
	private static string GetFarmhouseTextureAssetName(CabinStyleDefinition style)
	{
		return $"{FarmhouseTextureAssetPrefix}/{style.Id}";
	}

	/// <summary>Validates the catalog before any Harmony patches or events are registered.</summary>
	/// <param name="styles">The catalog loaded from <c>assets/styles.json</c>.</param>
	private static void ValidateCatalog(IReadOnlyList<CabinStyleDefinition> styles)
	{
		// Throwing here stops Entry before patches and events are registered, so a broken catalog
		// leaves the game unchanged.
		if (styles.Count == 0)
		{
			throw new InvalidDataException("The cabin style catalog is empty.");
		}

		HashSet<string> ids = new(StringComparer.Ordinal);
		foreach (CabinStyleDefinition style in styles)
		{
			if (string.IsNullOrWhiteSpace(style.Id)
				|| string.IsNullOrWhiteSpace(style.Name)
				|| string.IsNullOrWhiteSpace(style.Description))
			{
				throw new InvalidDataException(
					"Every cabin style requires a non-empty ID, name, and description.");
			}
			if (!ids.Add(style.Id))
			{
				throw new InvalidDataException($"The cabin style ID '{style.Id}' is duplicated.");
			}
		}
	}
}
