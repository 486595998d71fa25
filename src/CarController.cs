using UnityEngine;

/// <summary>
/// An input scheme for the player car. Each frame that its input is active, it reads the device into
/// the four inputs that CarScriptMCar reads.
/// </summary>
public abstract class CarController : MonoBehaviour
{
	public float horizontalInput;
	public float verticalInput;
	public float driftInput;
	public float nitroInput;
	private bool pInputActive;
	
	/// <summary>
	/// Input starts active only when the race is on, so a controller swapped in during the race works at
	/// once, and one added before the start waits for ActivateInput.
	/// </summary>
	public void Initialize()
	{
		pInputActive = Scripts.levelScript.levelState == LevelScript.gameState.RACE;
	}
	
	public void ActivateInput()
	{
		pInputActive = true;
	}
	
	/// <summary>
	/// The inputs drop to 0 and stay there until ActivateInput.
	/// </summary>
	public void DeactivateInput()
	{
		pInputActive = false;
		horizontalInput = 0f;
		verticalInput = 0f;
		driftInput = 0f;
		nitroInput = 0f;
	}
	
	/// <summary>
	/// Removes this controller from the car.
	/// </summary>
	public void Destroy()
	{
		Destroy(this);
	}
	
	void Update()
	{
		if(pInputActive)
		{
			ReadInput();
		}
	}
	
	protected abstract void ReadInput();
}
