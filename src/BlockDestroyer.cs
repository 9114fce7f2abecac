using UnityEngine;

/// <summary>
///  Detect when an object enter the zone and destroy it if it does.
///  Used to detect when a ball miss its target and destroy it. 
/// </summary>
[RequireComponent(typeof(BoxCollider))]
public class BlockDestroyer : MonoBehaviour
{
    private void Awake()
    {
        // Forcing trigger mode here means the scene collider needs no manual setup, and
        // OnTriggerEnter fires instead of a physical bounce.
        GetComponent<BoxCollider>().isTrigger = true;    
    }

    private void OnTriggerEnter(Collider other)
    {
        // Only tagged objects are removed, so the tracked limbs and the ground passing through the
        // zone are left alone.
        if(other.gameObject.CompareTag("Destructible"))
            Destroy(other.gameObject);
    }
}
