/*
 * Destroys its own game object once the particles can have finished: start delay plus duration
 * plus start lifetime, for example 0.5 + 2 + 1 = 3.5 seconds.
 */
using UnityEngine;

public class AutoKillParticles : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		ParticleSystem.MainModule mainModule = this.GetComponent<ParticleSystem>().main;
		float destroyDuration = mainModule.startDelay.constant + mainModule.duration + mainModule.startLifetime.constant;
		Destroy (this.gameObject, destroyDuration);
	}
}
