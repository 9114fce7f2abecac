/*
 * Plays fireworks by manually emitting particles from each listed system, with launch, burst and
 * victory sounds. LaunchFirework starts two coroutines per system that share a
 * ParticleSystemEmission. One staggers the start and emits nbFireworkPerSystem particles. The
 * other waits for launching and plays a boom whenever the live particle count drops below the
 * launched count. The victory sound delay depends on Variables.EnableFireworks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Fireworks : MonoBehaviour
{
	/// <summary>
	/// Found by a scene search on first access; an exception is swallowed, and a null result is
	/// searched for again on the next access.
	/// </summary>
	private static Fireworks _instance;

    /// This singleton can be accessed via the Instance property
    public static Fireworks Instance
	{
		get
		{
			if(_instance == null)
				try { _instance = FindObjectOfType<Fireworks>(); } catch {}

			return _instance;
		}
	}

    /// <summary>
    /// Holds the state shared by the emitting and watching coroutines of one system.
    /// </summary>
    class ParticleSystemEmission
    {
        public ParticleSystem particleSystem;
        public bool launching;
        public int nbLaunched;
    }

    [Header("Particle Systems")]
    public List<ParticleSystem> mainParticleSystems;
    public int nbFireworkPerSystem = 2;

    [Header("Delays")]
    public float delayBetweenEmits = 0.5f;
    public float delayVictorySound = 0.25f;
    public float delayVictorySoundWithoutFireworks = 0.1f;

    [Header("Audio Sources")]
    public AudioSource launchSource;
    public AudioSource boomSource;
    public AudioSource victorySource;

    [Header("Random Pitch")]
    public float minPitchLaunch = 1.4f;
    public float maxPitchLaunch = 1.6f;

    public float minPitchBoom = 0.8f;
    public float maxPitchBoom = 1f;

    private void Update()
	{

    }

    public void PlayVictorySound ()
    {
        if (victorySource != null)
            StartCoroutine (PlayVictorySound (Variables.EnableFireworks ? delayVictorySound : delayVictorySoundWithoutFireworks));
    }

    private IEnumerator PlayVictorySound (float delay)
    {
        if (delay > 0.001f)
            yield return new WaitForSeconds (delay);

        victorySource.Play ();
    }

    public void LaunchFirework ()
    {
        if (Variables.EnableFireworks)
        {
            for (int i = 0; i < mainParticleSystems.Count; i++)
            {
                var pse = new ParticleSystemEmission ();
                pse.particleSystem = mainParticleSystems[i];
                // Example: with 4 systems and a 0.5 s delay, the systems start at 0, 0.125, 0.25
                // and 0.375 s.
                StartCoroutine (LaunchParticlesManualEmission (pse, i * (delayBetweenEmits / mainParticleSystems.Count)));
                StartCoroutine (CheckParticleDeath (pse));
            }
        }
    }

    private IEnumerator LaunchParticlesManualEmission (ParticleSystemEmission pse, float delay = -1)
    {
        if (pse.particleSystem != null)
        {
	        // Stopping first keeps the system idle during its stagger delay; particles appear only
	        // through manual Emit calls.
	        pse.particleSystem.Stop ();
	        if (delay > 0.001f)
	            yield return new WaitForSeconds (delay);

	        pse.particleSystem.Play ();
	        pse.launching = true;
	        for (int i = 0; i < nbFireworkPerSystem; i++)
	        {
		        EmitFirework (pse.particleSystem);
		        // nbLaunched counts emitted particles still believed to be alive, and the watcher
		        // decrements it.
		        pse.nbLaunched++;
		        yield return new WaitForSeconds (delayBetweenEmits);
	        }
        }
    }

    private IEnumerator CheckParticleDeath (ParticleSystemEmission pse)
    {
        while (!pse.launching)
            yield return null;

        // The buffer is sized to maxParticles so GetParticles can report every live particle.
        ParticleSystem.Particle[] particles = new ParticleSystem.Particle[pse.particleSystem.main.maxParticles];

        while (pse.launching)
        {
            // A count below nbLaunched means a particle has died. Only one boom plays per frame,
            // so several deaths in one frame are counted over the following frames.
            if (pse.particleSystem.GetParticles (particles) < pse.nbLaunched)
            {
                pse.nbLaunched--;
                BoomSound ();
            }
            if (pse.nbLaunched <= 0)
                pse.launching = false;

            yield return null;
        }
    }

    private void EmitFirework (ParticleSystem particleSystem)
    {
        if (particleSystem == null) return;

        particleSystem.Emit (1);
        LaunchSound ();
    }

    private void LaunchSound ()
    {
        if (launchSource == null) return;

        // Each launch gets a random pitch within the configured range so repeated sounds vary.
        launchSource.pitch = Random.Range (minPitchLaunch, maxPitchLaunch);
        launchSource.Play ();
    }

    private void BoomSound()
    {
        if(boomSource == null) return;

        boomSource.pitch = Random.Range (minPitchBoom, maxPitchBoom);
        boomSource.Play();
    }
}
