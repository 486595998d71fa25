using System;
using System.Globalization;

/// <summary>
/// Starts the game on the placeholder scene: dotnet run --project example -- [car] [track] [controller]
/// [rallyStage]. Each line read, "frames [item ...]", runs that many frames and prints one status line.
/// </summary>
public static class Program
{
	public static void Main(string[] aArguments)
	{
		Scene tScene = new Scene(aArguments.Length > 0 ? aArguments[0] : "Mule",
			aArguments.Length > 1 ? int.Parse(aArguments[1], CultureInfo.InvariantCulture) : 1,
			aArguments.Length > 2 ? aArguments[2] : "KeyboardInput",
			aArguments.Length > 3 ? int.Parse(aArguments[3], CultureInfo.InvariantCulture) : 1);
		string tLine;
		while((tLine = Console.ReadLine()) != null)
		{
			if(tLine.Trim().Length == 0 || tLine.StartsWith("#"))
			{
				continue;
			}
			string tWrong = tScene.Run(tLine);
			if(tWrong.Length > 0)
			{
				Console.WriteLine("not understood: " + tWrong);
			}
			Console.WriteLine(tScene.Status());
		}
	}
}
