// Stands in for the engine's ParticleSystem: holds its settings (durations, sizes, colours); no particles are simulated.
namespace UnityEngine {
	public class ParticleSystem : Component {
		public float duration = 5f;
		public float startDelay;
		public float startLifetime = 5f;
		public float startSpeed = 5f;
		public float startSize = 1f;
		public Color startColor = Color.white;
		public bool enableEmission = true;
		public void Play() { }
		public void Stop() { }
		public void Clear() { }
		public void Emit(int count) { }
	}
}
