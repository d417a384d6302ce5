// Stand-in for the game: its graphics device, its own assets, the loaded save's farmers and
// locations, and its season. The host (the example or a test) fills in the save.
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using StardewModdingAPI;
using StardewValley.Buildings;
using StardewValley.GameData.Buildings;

namespace StardewValley
{
	public class Game1 : Game
	{
		public static GraphicsDeviceManager graphics = null!;

		/// <summary>The game's content, read through SMAPI's cache once a mod is loaded.</summary>
		public static GameContentHelper content = null!;

		/// <summary>The save's locations.</summary>
		public static List<GameLocation> locations = new();

		/// <summary>The save's farmers; the first is the host.</summary>
		public static List<Farmer> farmers = new();

		/// <summary>The farmer this game plays.</summary>
		public static Farmer player = null!;

		public static string currentSeason = "spring";

		/// <summary>Makes the graphics device, on the thread that must make every texture call.</summary>
		public Game1()
		{
			graphics = new GraphicsDeviceManager(this);
			graphics.ApplyChanges();
		}

		public static Farmer? MasterPlayer => farmers.FirstOrDefault();

		public static IEnumerable<Farmer> getAllFarmers()
		{
			return farmers;
		}

		public static Farm? getFarm()
		{
			return locations.OfType<Farm>().FirstOrDefault();
		}

		public static string GetSeasonKeyForLocation(GameLocation? location)
		{
			return currentSeason;
		}

		/// <summary>The game's own asset: its building data and blank building sheets.</summary>
		internal static object LoadGameAsset(string assetName)
		{
			return assetName switch
			{
				"Data/Buildings" => new Dictionary<string, BuildingData>
				{
					["Cabin"] = new()
					{
						Name = "Cabin",
						Description = "A home for a farmhand.",
						Texture = "Buildings/Cabin",
						SourceRect = new Rectangle(0, 0, 80, 112),
						Skins = [new BuildingSkin { Id = "Log Cabin", Name = "Log Cabin", Texture = "Buildings/Log Cabin" }]
					},
					["Farmhouse"] = new()
					{
						Name = "Farmhouse",
						Description = "The farm's house.",
						Texture = "Buildings/houses",
						SourceRect = new Rectangle(0, 0, 160, 144)
					}
				},
				"Buildings/Cabin" or "Buildings/Log Cabin" => BlankSheet(assetName, 240, 112),
				"Buildings/houses" => BlankSheet(assetName, 160, 432),
				_ => throw new ContentLoadException($"The game has no asset '{assetName}'.")
			};
		}

		private static Texture2D BlankSheet(string assetName, int width, int height)
		{
			return new Texture2D(graphics.GraphicsDevice, width, height) { Name = assetName };
		}
	}

	public class Farmer
	{
		public long UniqueMultiplayerID { get; set; }
		public Dictionary<string, string> modData { get; } = new();
		public bool isUnclaimedFarmhand { get; set; }
		public int HouseUpgradeLevel { get; set; }
	}

	public class GameLocation
	{
		public List<Building> buildings { get; } = new();
	}

	public class Farm : GameLocation { }

	/// <summary>A value of a networked object; setting a different value raises its change.</summary>
	public sealed class NetField<T>(T initialValue, System.Action? changed = null)
	{
		private T value = initialValue;

		public T Value
		{
			get => this.value;
			set
			{
				if (!EqualityComparer<T>.Default.Equals(this.value, value))
				{
					this.value = value;
					changed?.Invoke();
				}
			}
		}
	}
}

namespace StardewValley.Locations
{
	/// <summary>A cabin's interior, which records its farmhand.</summary>
	public class Cabin : GameLocation
	{
		public long OwnerId { get; set; }
		public bool HasOwner => this.OwnerId != 0;
	}
}
