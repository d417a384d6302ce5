// Stand-in for the game's buildings, their data in Data/Buildings and the menus that paint them.
// A building reads its data and texture through Game1.content; setting its skin reloads its texture.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using StardewValley.Buildings;
using StardewValley.GameData.Buildings;

namespace StardewValley.Buildings
{
	public class Building
	{
		public readonly NetField<string> buildingType;
		public readonly NetField<string?> skinId;
		public readonly NetField<long> owner = new(0);
		public readonly GameLocation? indoors;

		/// <summary>The building's sheet, loaded when it is first drawn.</summary>
		public Lazy<Texture2D> texture = null!;

		public Building(string type, GameLocation? indoors = null)
		{
			this.buildingType = new(type);
			this.skinId = new(null, this.resetTexture);
			this.indoors = indoors;
			this.resetTexture();
		}

		public Dictionary<string, string> modData { get; } = new();

		public bool isCabin => this.buildingType.Value == "Cabin";

		public GameLocation? GetIndoors()
		{
			return this.indoors;
		}

		/// <summary>The building's entry in Data/Buildings.</summary>
		public BuildingData? GetData()
		{
			return Game1.content.Load<Dictionary<string, BuildingData>>("Data/Buildings")
				.GetValueOrDefault(this.buildingType.Value);
		}

		public static BuildingSkin? GetSkin(string? skinId, BuildingData? data)
		{
			return skinId is null ? null : data?.Skins?.FirstOrDefault(skin => skin.Id == skinId);
		}

		/// <summary>The texture asset of the building's skin, else of its data.</summary>
		public string textureName()
		{
			BuildingData? data = this.GetData();
			return GetSkin(this.skinId.Value, data)?.Texture ?? data?.Texture ?? $"Buildings/{this.buildingType.Value}";
		}

		public void resetTexture()
		{
			this.texture = new Lazy<Texture2D>(() => Game1.content.Load<Texture2D>(this.textureName()));
		}

		/// <summary>Whether the building's data has skins to choose from.</summary>
		public virtual bool CanBeReskinned(bool ignoreSeparateConstructionEntries = false)
		{
			return this.GetData()?.Skins?.Any(
				skin => ignoreSeparateConstructionEntries || !skin.ShowAsSeparateConstructionEntry) == true;
		}

		public virtual Rectangle getSourceRect()
		{
			return this.ApplySourceRectOffsets(this.GetData()?.SourceRect ?? Rectangle.Empty);
		}

		/// <summary>The stand-in's buildings have no offsets, so the rectangle is used as given.</summary>
		public Rectangle ApplySourceRectOffsets(Rectangle sourceRect)
		{
			return sourceRect;
		}
	}
}

namespace StardewValley.GameData.Buildings
{
	public class BuildingData
	{
		public string? Name;
		public string? NameForGeneralType;
		public string? Description;
		public string Texture = "";
		public Rectangle SourceRect;
		public Dictionary<string, string>? Metadata;
		public List<BuildingSkin>? Skins;
	}

	public class BuildingSkin
	{
		public string? Id;
		public string? Name;
		public string? NameForGeneralType;
		public string? Description;
		public string? Texture;
		public string? Condition;
		public bool ShowAsSeparateConstructionEntry;
		public Dictionary<string, string>? Metadata;
	}
}

namespace StardewValley.Menus
{
	public class CarpenterMenu
	{
		/// <summary>The building's owner and the host may paint it.</summary>
		public virtual bool HasPermissionsToPaint(Building building)
		{
			return building.owner.Value == Game1.player.UniqueMultiplayerID || StardewModdingAPI.Context.IsMainPlayer;
		}
	}

	/// <summary>The menu in which a player picks a building's skin.</summary>
	public class BuildingSkinMenu(Building targetBuilding)
	{
		public Building Building { get; } = targetBuilding;

		public virtual void SetSkin(SkinEntry skin)
		{
			this.Building.skinId.Value = skin.Id;
		}

		public sealed class SkinEntry(string? id)
		{
			/// <summary>The skin ID, or null for the building's default look.</summary>
			public string? Id { get; } = id;
		}
	}
}
