using UnityEngine;

/// <summary>
/// Keeps this object between the sun and the car that it belongs to, along the light's direction and
/// at its starting distance from the car.
/// </summary>
public class ShadowCastPosition : MonoBehaviour
{
	public Transform lightTransform;
	private float pDistance;
	
	void Start()
	{
		pDistance = transform.localPosition.magnitude;
	}
	
	void LateUpdate()
	{
		transform.position = transform.parent.position - lightTransform.forward * pDistance;
		transform.rotation = lightTransform.rotation;
	}
}
