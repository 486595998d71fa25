using System.Collections.Generic;

/// <summary>
/// The state of the current race that the HUD and the medals read.
/// </summary>
public static class GameData
{
	public static float carSpeed;
	public static float nitroPercentage;
	public static float driftPercentage;
	// Medal 6 is the longest drift, 7 the longest nitro run, 8 the cars blown up.
	public static Dictionary<string, DicEntry> medalProgression = new Dictionary<string, DicEntry>()
	{
		{"Medal6", new DicEntry()},
		{"Medal7", new DicEntry()},
		{"Medal8", new DicEntry()}
	};
}
