/// <summary>
/// The game's scripts that others call, each registered by itself when it starts.
/// </summary>
public static class Scripts
{
	public static CarScriptMCar carScriptMCar;
	public static AudioManager audioManager;
	public static LevelScript levelScript;
	public static InterfaceScript interfaceScript;
	public static MedalsManager medalsManager;
	public static CheckpointManager checkpointManager;
}
