using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

/// <summary>
/// The shared game data, loaded from Data/Shared.json beside the assembly, and the player's settings.
/// </summary>
public static class Data
{
	public static Dictionary<string, DicEntry> Shared = new DicEntry(JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "Shared.json"))).RootElement).d;
	public static bool muteAllSound;
	public static bool pause;
	public static bool highDetails;
	public static string controller = "TouchInput";
	public static int rallyStage = 1;
}
