// Stand-in for the Unity engine: plain physics, holding only what the project calls. Bodies take their
// added forces and the push of their grounded wheels, then move by their velocity: no rotation from
// forces, no gravity, no collisions. Raycasts hit MeshColliders' meshes.
using System;
using System.Linq;

namespace UnityEngine
{
	public enum ForceMode
	{
		Force = 0,
		VelocityChange = 2
	}

	public enum RigidbodyInterpolation
	{
		None = 0,
		Interpolate = 1
	}

	[Flags]
	public enum RigidbodyConstraints
	{
		None = 0,
		FreezePosition = 14,
		FreezeRotation = 112
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public Vector3 angularVelocity;
		public Vector3 centerOfMass;
		public float mass = 1f;
		public float drag;
		public bool isKinematic;
		public RigidbodyInterpolation interpolation;
		public RigidbodyConstraints constraints;
		private Vector3 pVelocityChange;

		public void AddForce(Vector3 aForce, ForceMode aMode = ForceMode.Force)
		{
			pVelocityChange += aMode == ForceMode.Force ? aForce * (Time.fixedDeltaTime / mass) : aForce;
		}

		public void AddRelativeForce(Vector3 aForce, ForceMode aMode = ForceMode.Force)
		{
			AddForce(transform.rotation * aForce, aMode);
		}

		public void AddForceAtPosition(Vector3 aForce, Vector3 aPosition)
		{
			AddForce(aForce);
		}

		public void AddTorque(Vector3 aTorque, ForceMode aMode)
		{
		}

		public void AddRelativeTorque(float aX, float aY, float aZ)
		{
		}

		/// <summary>
		/// One physics step: the added forces, then each grounded wheel's motor push along the body's
		/// forward and its brake against the forward motion (never past a stop), drag, and the move.
		/// </summary>
		internal void Step()
		{
			Vector3 tChange = pVelocityChange;
			pVelocityChange = Vector3.zero;
			if (isKinematic || (constraints & RigidbodyConstraints.FreezePosition) != 0)
			{
				return;
			}
			velocity += tChange;
			Vector3 tForward = transform.forward;
			WheelCollider[] tWheels = GetComponentsInChildren<WheelCollider>().Where(tWheel => tWheel.enabled && tWheel.isGrounded).ToArray();
			foreach (WheelCollider tWheel in tWheels)
			{
				velocity += tForward * (tWheel.motorTorque / tWheel.radius * Time.fixedDeltaTime / mass);
				float tForwardSpeed = Vector3.Dot(velocity, tForward);
				float tBrake = Mathf.Min(Mathf.Abs(tForwardSpeed), tWheel.brakeTorque / tWheel.radius * Time.fixedDeltaTime / mass);
				velocity -= tForward * (tForwardSpeed < 0 ? -tBrake : tBrake);
			}
			velocity = velocity * Mathf.Max(0f, 1f - drag * Time.fixedDeltaTime);
			transform.position += velocity * Time.fixedDeltaTime;
			foreach (WheelCollider tWheel in tWheels)
			{
				tWheel.rpm = Vector3.Dot(velocity, tForward) / (2f * (float)Math.PI * tWheel.radius) * 60f;
			}
		}
	}

	public class PhysicMaterial : Object
	{
	}

	public class Collider : Component
	{
		public PhysicMaterial material;
	}

	public class BoxCollider : Collider
	{
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh;
	}

	public struct JointSpring
	{
		public float spring;
		public float damper;
		public float targetPosition;
	}

	public struct WheelFrictionCurve
	{
		public float extremumSlip;
		public float extremumValue;
		public float asymptoteSlip;
		public float asymptoteValue;
		public float stiffness;
	}

	public struct WheelHit
	{
		public Vector3 point;
	}

	/// <summary>
	/// Grounded unless the host sets isGrounded off; rpm is set by the body's physics step.
	/// </summary>
	public class WheelCollider : Collider
	{
		public float mass = 1f;
		public float radius = 0.5f;
		public float suspensionDistance = 0.1f;
		public JointSpring suspensionSpring;
		public WheelFrictionCurve forwardFriction;
		public WheelFrictionCurve sidewaysFriction;
		public Vector3 center;
		public float motorTorque;
		public float brakeTorque;
		public float steerAngle;
		public float rpm;
		public bool isGrounded = true;

		/// <summary>
		/// The contact below the wheel, with the suspension at its spring's target position.
		/// </summary>
		public bool GetGroundHit(out WheelHit aHit)
		{
			aHit = new WheelHit { point = transform.TransformPoint(center + Vector3.down * (radius + suspensionDistance * suspensionSpring.targetPosition)) };
			return isGrounded;
		}
	}

	public struct ContactPoint
	{
		public Vector3 point;
	}

	public class Collision
	{
		public Collider collider;
		public Vector3 relativeVelocity;
		public ContactPoint[] contacts;
	}

	public struct RaycastHit
	{
		public Vector3 point;
		public float distance;
		public int triangleIndex;
		public Vector2 textureCoord;
		public Collider collider;
		public Transform transform { get { return collider.transform; } }
	}

	public static class Physics
	{
		/// <summary>
		/// The nearest hit on a MeshCollider of the masked layers, with the triangle and the texture
		/// coordinate interpolated from the mesh's uv.
		/// </summary>
		public static bool Raycast(Ray aRay, out RaycastHit aHitInfo, float aDistance, int aLayerMask)
		{
			aHitInfo = new RaycastHit { distance = aDistance };
			foreach (MeshCollider tCollider in Host.Live<MeshCollider>().Where(tCollider => (aLayerMask & (1 << tCollider.gameObject.layer)) != 0))
			{
				Mesh tMesh = tCollider.sharedMesh;
				int[] tTriangles = tMesh.triangles;
				for (int i = 0; i < tTriangles.Length / 3; i++)
				{
					Vector3 tA = tCollider.transform.TransformPoint(tMesh.vertices[tTriangles[i * 3]]);
					Vector3 tEdge1 = tCollider.transform.TransformPoint(tMesh.vertices[tTriangles[i * 3 + 1]]) - tA;
					Vector3 tEdge2 = tCollider.transform.TransformPoint(tMesh.vertices[tTriangles[i * 3 + 2]]) - tA;
					Vector3 tP = Vector3.Cross(aRay.direction, tEdge2);
					float tDeterminant = Vector3.Dot(tEdge1, tP);
					if (Mathf.Abs(tDeterminant) < 1e-8f)
					{
						continue;
					}
					Vector3 tOffset = aRay.origin - tA;
					float tU = Vector3.Dot(tOffset, tP) / tDeterminant;
					Vector3 tQ = Vector3.Cross(tOffset, tEdge1);
					float tV = Vector3.Dot(aRay.direction, tQ) / tDeterminant;
					float tDistance = Vector3.Dot(tEdge2, tQ) / tDeterminant;
					if (tU < 0 || tV < 0 || tU + tV > 1 || tDistance < 0 || tDistance >= aHitInfo.distance)
					{
						continue;
					}
					Vector2 tUvA = tMesh.uv[tTriangles[i * 3]];
					Vector2 tUvB = tMesh.uv[tTriangles[i * 3 + 1]];
					Vector2 tUvC = tMesh.uv[tTriangles[i * 3 + 2]];
					float tW = 1 - tU - tV;
					aHitInfo = new RaycastHit
					{
						point = aRay.origin + aRay.direction * tDistance,
						distance = tDistance,
						triangleIndex = i,
						textureCoord = new Vector2(tW * tUvA.x + tU * tUvB.x + tV * tUvC.x, tW * tUvA.y + tU * tUvB.y + tV * tUvC.y),
						collider = tCollider
					};
				}
			}
			return aHitInfo.collider != null;
		}
	}
}
