// Stand-in for SMAPI, the game's mod loader: the mod base class, its helper and log, and the loader
// that reads a mod folder's manifest.json, loads its EntryDll and hands the mod a helper for that
// folder. Only the members the mod calls, and those a host needs to run it, are here.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Microsoft.Xna.Framework.Graphics;
using StardewModdingAPI.Events;
using StardewValley;

namespace StardewModdingAPI;

/// <summary>The base class of a mod's entry point.</summary>
public abstract class Mod
{
	public IModHelper Helper { get; internal set; } = null!;
	public Monitor Monitor { get; internal set; } = null!;
	public Manifest ModManifest { get; internal set; } = null!;

	/// <summary>Called once the mod is loaded.</summary>
	public abstract void Entry(IModHelper helper);
}

/// <summary>The APIs given to a mod.</summary>
public interface IModHelper
{
	ModEvents Events { get; }
	DataHelper Data { get; }
	ModContentHelper ModContent { get; }
	GameContentHelper GameContent { get; }
}

/// <summary>A helper for one mod folder.</summary>
public sealed class ModHelper : IModHelper
{
	public ModHelper(string directoryPath)
	{
		this.Data = new DataHelper(directoryPath);
		this.ModContent = new ModContentHelper(directoryPath);
		this.GameContent = new GameContentHelper(this.Events.Content);
	}

	public ModEvents Events { get; } = new();
	public DataHelper Data { get; }
	public ModContentHelper ModContent { get; }
	public GameContentHelper GameContent { get; }
}

/// <summary>Reads JSON files from the mod folder.</summary>
public sealed class DataHelper(string directoryPath)
{
	private static readonly JsonSerializerOptions Options = new() { PropertyNameCaseInsensitive = true };

	/// <summary>The file's JSON, or null where the file is missing.</summary>
	public T? ReadJsonFile<T>(string path) where T : class
	{
		string fullPath = Path.Combine(directoryPath, path);
		return File.Exists(fullPath) ? JsonSerializer.Deserialize<T>(File.ReadAllText(fullPath), Options) : null;
	}
}

/// <summary>Loads files from the mod folder.</summary>
public sealed class ModContentHelper(string directoryPath)
{
	/// <summary>Loads a PNG from the mod folder as a texture named after its path.</summary>
	public T Load<T>(string path) where T : notnull
	{
		Texture2D texture = Texture2D.FromFile(Game1.graphics.GraphicsDevice, Path.Combine(directoryPath, path));
		texture.Name = path;
		return (T)(object)texture;
	}
}

public enum LogLevel { Warn, Error }

/// <summary>Writes a mod's log to the console.</summary>
public sealed class Monitor(string modName)
{
	private readonly System.Collections.Generic.HashSet<string> loggedOnce = new();

	public void Log(string message, LogLevel level)
	{
		Console.WriteLine($"[{modName}] {level}: {message}");
	}

	public void LogOnce(string message, LogLevel level)
	{
		if (this.loggedOnce.Add(message))
		{
			this.Log(message, level);
		}
	}
}

/// <summary>A mod folder's manifest.json.</summary>
public sealed class Manifest
{
	public string Name { get; set; } = "";
	public string UniqueID { get; set; } = "";
	public string EntryDll { get; set; } = "";
}

/// <summary>The state of the game as mods see it.</summary>
public static class Context
{
	/// <summary>Whether a save is loaded; the host sets it.</summary>
	public static bool IsWorldReady { get; set; }

	public static bool IsMainPlayer => Game1.player is not null && Game1.player == Game1.MasterPlayer;
}

/// <summary>Loads a mod from its folder, as SMAPI does before calling its Entry.</summary>
public static class ModLoader
{
	/// <summary>Reads the folder's manifest, creates the mod from its EntryDll and gives it its helper,
	/// through whose content cache the game now reads. The host calls Entry next.</summary>
	public static Mod Load(string modFolder)
	{
		var helper = new ModHelper(modFolder);
		Manifest manifest = helper.Data.ReadJsonFile<Manifest>("manifest.json")
			?? throw new FileNotFoundException($"No manifest.json in '{modFolder}'.");
		Assembly assembly = Assembly.LoadFrom(Path.Combine(modFolder, manifest.EntryDll));
		Type entryType = assembly.GetTypes().Single(type => type.IsSubclassOf(typeof(Mod)) && !type.IsAbstract);
		var mod = (Mod)Activator.CreateInstance(entryType)!;
		mod.Helper = helper;
		mod.Monitor = new Monitor(manifest.Name);
		mod.ModManifest = manifest;
		Game1.content = helper.GameContent;
		return mod;
	}
}
