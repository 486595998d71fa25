using System.Linq;
using UnityEngine;
using Xunit;

// The game keeps its state in statics, as the engine's scripts do, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A test on a new example scene, its race started.
/// </summary>
public abstract class RaceTest
{
	protected Scene pScene;
	protected CarScriptMCar pCar;

	protected void Race(string aController = "KeyboardInput", string aCar = "Mule", int aTrack = 1, int aStage = 1)
	{
		Data.muteAllSound = false;
		Data.highDetails = false;
		pScene = new Scene(aCar, aTrack, aController, aStage);
		pCar = pScene.carScript;
		pScene.Run("151");
		Assert.Equal(LevelScript.gameState.RACE, Scripts.levelScript.levelState);
	}

	protected string[] Sounds()
	{
		return Object.FindObjectsOfType<AudioSource>().Where(tSource => tSource.isPlaying).Select(tSource => tSource.clip.name).ToArray();
	}
}
