using UnityEngine;

/// <summary>
/// The touch areas for pedals, drift and nitro, but the device's tilt (acceleration x) steers.
/// </summary>
public class CarTiltInput : CarTouchInput
{
	protected override void ReadInput()
	{
		base.ReadInput();
		horizontalInput = Mathf.Clamp(Input.acceleration.x, -1f, 1f);
	}
}
