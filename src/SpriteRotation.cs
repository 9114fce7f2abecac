/*
 * Forces a fixed 15-degree world tilt every frame, even in the editor.
 */
using UnityEngine;

[ExecuteAlways]
public class SpriteRotation : MonoBehaviour
{
    void Update()
    {
        transform.eulerAngles = new Vector3(15, 0, 0);
    }
}
