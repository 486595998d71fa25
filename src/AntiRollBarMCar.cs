using UnityEngine;

/// <summary>
/// Ties the two wheels of an axle: each physics step pushes their sides toward equal suspension travel.
/// </summary>
public class AntiRollBarMCar : MonoBehaviour
{
	public WheelCollider WheelL;
	public WheelCollider WheelR;
	private float pAntiRoll = 5000f;
	
	void FixedUpdate()
	{
		WheelHit tHit;
		bool tGroundedL = WheelL.GetGroundHit(out tHit);
		float tTravelL = tGroundedL ? Travel(WheelL, tHit) : 1f;
		bool tGroundedR = WheelR.GetGroundHit(out tHit);
		float tTravelR = tGroundedR ? Travel(WheelR, tHit) : 1f;
		
		float tAntiRollForce = (tTravelL - tTravelR) * pAntiRoll;
		if(tGroundedL)
		{
			rigidbody.AddForceAtPosition(WheelL.transform.up * -tAntiRollForce, WheelL.transform.position);
		}
		if(tGroundedR)
		{
			rigidbody.AddForceAtPosition(WheelR.transform.up * tAntiRollForce, WheelR.transform.position);
		}
	}
	
	/// <summary>
	/// How far the suspension is extended, from 0 (compressed) to 1 (fully out).
	/// </summary>
	private float Travel(WheelCollider aWheel, WheelHit aHit)
	{
		return (-(aWheel.transform.InverseTransformPoint(aHit.point).y - aWheel.center.y) - aWheel.radius) / aWheel.suspensionDistance;
	}
}
