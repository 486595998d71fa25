using UnityEngine;

public class CheckpointManager : MonoBehaviour
{
	/// <summary>
	/// The track, whose colliders lose their physics material when the car blows up.
	/// </summary>
	public GameObject track;
	/// <summary>
	/// The last checkpoint passed; at first the start.
	/// </summary>
	public Transform checkpoint;
	
	void Awake()
	{
		Scripts.checkpointManager = this;
	}
	
	/// <summary>
	/// Puts the car back at the last checkpoint, upright and at rest.
	/// </summary>
	public void ResetCar()
	{
		Transform tCar = Scripts.carScriptMCar.transform;
		tCar.position = checkpoint.position;
		tCar.rotation = checkpoint.rotation;
		tCar.rigidbody.velocity = Vector3.zero;
		tCar.rigidbody.angularVelocity = Vector3.zero;
	}
	
	public void RemoveTrackPhysicsMaterial()
	{
		foreach(Collider tCollider in track.GetComponentsInChildren<Collider>())
		{
			tCollider.material = null;
		}
	}
}
