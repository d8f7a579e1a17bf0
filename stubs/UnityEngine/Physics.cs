// Stand-in for Unity's Collider, BoxCollider, Collider2D, Rigidbody2D and Collision2D: plain components; no physics is simulated.
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
	}

	public sealed class BoxCollider : Collider
	{
		public Vector3 size { get; set; } = Vector3.one;
	}

	public class Collider2D : Behaviour
	{
	}

	public sealed class Rigidbody2D : Component
	{
		// No physics runs here: the torque is only recorded.
		public float lastTorque { get; private set; }

		public void AddTorque(float torque) { lastTorque = torque; }
	}

	public class Collision2D
	{
	}
}
