/*
 * Cannonball that cleans itself up and turns into debris once it hits something.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class Canon_Ball : MonoBehaviour
{
    public AudioClip explosionClip;
    private bool _alreadyPlayedSound = false;

    private void Start()
    {
        // Drag and speed are each scaled by a random 0.75–1.25 so that shots differ. This runs
        // once, after Fire has given the ball its speed.
        GetComponent<Rigidbody>().drag *= Random.Range(0.75f, 1.25f);
        GetComponent<Rigidbody>().velocity *= Random.Range(0.75f, 1.25f);
    }

    private void Update()
    {
        if (transform.position.y < -10f)
        {
            Destroy(gameObject);
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        // After any hit, the collider is removed within half a second and the ball within ten.
        Destroy(gameObject.GetComponent<Collider>(), 0.5f);
        Destroy(gameObject, 10f);
            
        if (collision.gameObject.CompareTag("Destructible"))
        {
            GetComponent<SphereCollider>().radius = 2f;
        }
        
        // Retagged so the spent ball can be picked as a target by Canon and removed by
        // BlockDestroyer.
        gameObject.tag = "Destructible";

        if (!_alreadyPlayedSound)
        {
            // The sound plays from a separate object, which is destroyed one second after the clip
            // ends, once per ball.
            GameObject soundContainer = new GameObject();
            soundContainer.name = "ExplosionSource";
            soundContainer.transform.position = transform.position;
            AudioSource source = soundContainer.AddComponent<AudioSource>();
            source.clip = explosionClip;
            source.playOnAwake = false;
            source.Play();
            source.pitch = Random.Range(1.4f, 2.4f);
            source.volume = 0.1f;
            Destroy(source.gameObject, explosionClip.length + 1f);

            _alreadyPlayedSound = true;
        }
    }
}
