using UnityEngine;

/// <summary>
/// Screen areas, as fractions of the screen: a finger at x below 0.25 steers left, from 0.25 to 0.5
/// right. On the right half, the lower part brakes (x below 0.75) or gives throttle, and the upper part
/// drifts (x below 0.75) or boosts.
/// </summary>
public class CarTouchInput : CarController
{
	protected override void ReadInput()
	{
		horizontalInput = 0f;
		verticalInput = 0f;
		driftInput = 0f;
		nitroInput = 0f;
		foreach(Touch tTouch in Input.touches)
		{
			float tX = tTouch.position.x / Screen.width;
			float tY = tTouch.position.y / Screen.height;
			if(tX < 0.25f)
			{
				horizontalInput = -1f;
			}
			else if(tX < 0.5f)
			{
				horizontalInput = 1f;
			}
			else if(tY < 0.5f)
			{
				verticalInput = tX < 0.75f ? -1f : 1f;
			}
			else if(tX < 0.75f)
			{
				driftInput = 1f;
			}
			else
			{
				nitroInput = 1f;
			}
		}
	}
}
