using UnityEngine;

public static class ExtensionMethods
{
	/// <summary>
	/// Plays every ParticleSystem in the object and below it.
	/// </summary>
	public static void PlayInChildren(this GameObject aGameObject)
	{
		foreach(ParticleSystem tSystem in aGameObject.GetComponentsInChildren<ParticleSystem>())
		{
			tSystem.Play();
		}
	}
	
	/// <summary>
	/// Stops every ParticleSystem in the object and below it.
	/// </summary>
	public static void StopInChildren(this GameObject aGameObject)
	{
		foreach(ParticleSystem tSystem in aGameObject.GetComponentsInChildren<ParticleSystem>())
		{
			tSystem.Stop();
		}
	}
	
	/// <summary>
	/// Parents the transform to the object, at its local zero and with no rotation.
	/// </summary>
	public static void ResetToParent(this Transform aTransform, GameObject aParent)
	{
		aTransform.parent = aParent.transform;
		aTransform.localPosition = Vector3.zero;
		aTransform.localRotation = Quaternion.identity;
	}
}
