// Stand-in for SMAPI's content pipeline, which is also the game's content manager here: a cache of
// assets that, on a miss, raises AssetRequested, takes the highest-priority LoadFrom (else the game's
// own asset), applies the edits in priority order and keeps the result until it is invalidated.
using System;
using System.Collections.Generic;
using System.Linq;
using StardewModdingAPI.Events;
using StardewValley;

namespace StardewModdingAPI;

public enum AssetEditPriority { Default = 0, Late = 1000 }

public enum AssetLoadPriority { Exclusive = int.MaxValue }

/// <summary>The cache of game assets that mods load, edit and invalidate.</summary>
public sealed class GameContentHelper(ContentEvents events)
{
	private readonly Dictionary<string, object> cache = new(StringComparer.OrdinalIgnoreCase);

	public T Load<T>(string assetName) where T : notnull
	{
		if (!this.cache.TryGetValue(assetName, out object? asset))
		{
			var request = new AssetRequestedEventArgs(assetName);
			events.AssetRequested?.Invoke(this, request);
			asset = this.cache[assetName] = request.CreateAsset();
		}

		return (T)asset;
	}

	public bool InvalidateCache(string assetName)
	{
		return this.cache.Remove(assetName);
	}
}

/// <summary>An asset name, compared as SMAPI does: without regard to case.</summary>
public sealed class AssetName(string name)
{
	public string Name { get; } = name;

	/// <summary>Whether this is the given asset; names here carry no locale, so the base name is the name.</summary>
	public bool IsEquivalentTo(string assetName, bool useBaseName = false)
	{
		return string.Equals(this.Name, assetName, StringComparison.OrdinalIgnoreCase);
	}
}

/// <summary>An asset being edited.</summary>
public sealed class AssetData(object data)
{
	public object Data { get; } = data;

	public AssetDataForDictionary<TKey, TValue> AsDictionary<TKey, TValue>() where TKey : notnull
	{
		return new((IDictionary<TKey, TValue>)this.Data);
	}
}

public sealed record AssetDataForDictionary<TKey, TValue>(IDictionary<TKey, TValue> Data);

/// <summary>A request for an asset that is not in the cache.</summary>
public sealed class AssetRequestedEventArgs(string assetName) : EventArgs
{
	private readonly List<(Func<object> Load, AssetLoadPriority Priority)> loads = new();
	private readonly List<(Action<AssetData> Apply, AssetEditPriority Priority)> edits = new();

	public AssetName NameWithoutLocale { get; } = new(assetName);

	public void LoadFrom(Func<object> load, AssetLoadPriority priority)
	{
		this.loads.Add((load, priority));
	}

	public void Edit(Action<AssetData> apply, AssetEditPriority priority = AssetEditPriority.Default)
	{
		this.edits.Add((apply, priority));
	}

	internal object CreateAsset()
	{
		object asset = this.loads.Count > 0
			? this.loads.OrderByDescending(load => load.Priority).First().Load()
			: Game1.LoadGameAsset(assetName);
		var data = new AssetData(asset);
		foreach (var edit in this.edits.OrderBy(edit => edit.Priority))
		{
			edit.Apply(data);
		}

		return asset;
	}
}
