// Stand-in for SMAPI's events: the handlers a mod adds, which the host raises.
using System;

namespace StardewModdingAPI.Events;

public sealed class ModEvents
{
	public ContentEvents Content { get; } = new();
	public GameLoopEvents GameLoop { get; } = new();
}

public sealed class ContentEvents
{
	/// <summary>Raised when an asset that is not cached is loaded.</summary>
	public EventHandler<AssetRequestedEventArgs>? AssetRequested;
}

public sealed class GameLoopEvents
{
	public EventHandler<SaveLoadedEventArgs>? SaveLoaded;
	public EventHandler<DayStartedEventArgs>? DayStarted;
	public EventHandler<UpdateTickedEventArgs>? UpdateTicked;
	public EventHandler<ReturnedToTitleEventArgs>? ReturnedToTitle;
}

public sealed class SaveLoadedEventArgs : EventArgs { }

public sealed class DayStartedEventArgs : EventArgs { }

public sealed class ReturnedToTitleEventArgs : EventArgs { }

/// <summary>Raised each tick, with the ticks since the game started.</summary>
public sealed class UpdateTickedEventArgs(uint ticks) : EventArgs
{
	public bool IsMultipleOf(uint number)
	{
		return ticks % number == 0;
	}
}
