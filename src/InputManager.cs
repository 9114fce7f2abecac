using UnityEngine;
using Virtualis;

/// <summary>
/// Manage actions bounded to the inputs
/// </summary>
public class InputManager : MonoBehaviour
{
    [SerializeField]
    private KeyCode calibrationKey;

    private void Update()
    {
        // GetKey is true on every frame the key is held, so Calibrate runs once per frame for as
        // long as it stays down.
        if(Input.GetKey(calibrationKey))
        {
            Singleton<GameManager>.Instance.Calibrate();
        }
    }
}
