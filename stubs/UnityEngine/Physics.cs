// Stands in for the engine's colliders and Rigidbody: shapes the game's own physics reads; a Rigidbody only falls and moves by its velocity.
namespace UnityEngine {
	public class Collider : Component {
		public bool enabled = true;
		public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
	}

	public class SphereCollider : Collider {
		public float radius = 0.5f;
		public Vector3 center;
		public override Bounds bounds {
			get {
				Vector3 s = transform.lossyScale;
				float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
				return new Bounds(transform.TransformPoint(center), new Vector3(r, r, r) * 2f);
			}
		}
	}

	public class BoxCollider : Collider {
		public Vector3 size = Vector3.one;
		public Vector3 center;
		public override Bounds bounds {
			get {
				Vector3 h = size * 0.5f;
				var b = new Bounds(transform.TransformPoint(center - h), Vector3.zero);
				for (int i = 1; i < 8; i++) b.Encapsulate(transform.TransformPoint(center + new Vector3((i & 1) != 0 ? h.x : -h.x, (i & 2) != 0 ? h.y : -h.y, (i & 4) != 0 ? h.z : -h.z)));
				return b;
			}
		}
	}

	public struct RaycastHit {
		public Vector3 point { get; set; }
	}

	public class Rigidbody : Component {
		static readonly System.Collections.Generic.List<Rigidbody> _inPlay = new System.Collections.Generic.List<Rigidbody>();
		public bool isKinematic;
		public bool useGravity = true;
		public Vector3 velocity, angularVelocity;

		internal override void Activated() { if (!_inPlay.Contains(this)) _inPlay.Add(this); }

		// A fixed step of the bodies in play: gravity speeds them up and their velocity moves them (they collide with nothing).
		internal static void FixedStep(float dt) {
			_inPlay.RemoveAll(r => r._destroyed || r._go == null || !r._go.activeInHierarchy);
			foreach (Rigidbody r in _inPlay.ToArray()) {
				if (r.isKinematic) continue;
				if (r.useGravity) r.velocity += new Vector3(0f, -9.81f, 0f) * dt;
				r.transform.position += r.velocity * dt;
			}
		}
	}
}
