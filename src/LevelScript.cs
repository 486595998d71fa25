using UnityEngine;

/// <summary>
/// The level's start: it initialises the player car, holds it in the countdown, then starts the race
/// and hands the input to the player.
/// </summary>
public class LevelScript : MonoBehaviour
{
	public enum gameState
	{
		COUNTDOWN,
		RACE,
		FINISHED,
		DESTROYED
	}
	
	public gameState levelState = gameState.COUNTDOWN;
	private float pCountdownTime = 3f;
	
	void Awake()
	{
		Scripts.levelScript = this;
	}
	
	void Start()
	{
		Scripts.carScriptMCar.Initialize();
	}
	
	void Update()
	{
		if(levelState == gameState.COUNTDOWN)
		{
			pCountdownTime -= Time.deltaTime;
			if(pCountdownTime <= 0f)
			{
				levelState = gameState.RACE;
				Scripts.carScriptMCar.ActivateInput();
			}
		}
	}
	
	/// <summary>
	/// Called by the car when it has blown up.
	/// </summary>
	public void Destroyed()
	{
		levelState = gameState.DESTROYED;
	}
}
