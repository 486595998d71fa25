using UnityEngine;

/// <summary>
/// Left and right arrows steer, up is throttle, down brakes and reverses, Space drifts, LeftShift boosts.
/// </summary>
public class CarKeyboardInput : CarController
{
	protected override void ReadInput()
	{
		horizontalInput = Key(KeyCode.RightArrow) - Key(KeyCode.LeftArrow);
		verticalInput = Key(KeyCode.UpArrow) - Key(KeyCode.DownArrow);
		driftInput = Key(KeyCode.Space);
		nitroInput = Key(KeyCode.LeftShift);
	}
	
	private float Key(KeyCode aKey)
	{
		return Input.GetKey(aKey) ? 1f : 0f;
	}
}
