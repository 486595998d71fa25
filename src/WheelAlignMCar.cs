using UnityEngine;

/// <summary>
/// Turns the wheel model each frame: it rolls by its collider's rpm and steers by its steer angle.
/// </summary>
public class WheelAlignMCar : MonoBehaviour
{
	public WheelCollider CorrespondingCollider;
	private float pRotationValue;
	
	void Update()
	{
		// rpm × 360° / 60 s gives degrees per second.
		pRotationValue = (pRotationValue + CorrespondingCollider.rpm * 6f * Time.deltaTime) % 360f;
		transform.localRotation = Quaternion.Euler(pRotationValue, CorrespondingCollider.steerAngle, 0);
	}
}
