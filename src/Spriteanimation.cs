/*
 * Flips through sprites at animationSpeed frames per second and slides the sprite left across each
 * cycle. It also moves the parent forward along its right axis.
 */
using System.Collections.Generic;
using UnityEngine;

public class Spriteanimation : MonoBehaviour
{
    public float speed = 1;
    public float animationSpeed = 10;

    public float displacement;

    public List<Sprite> sprites = new List<Sprite>();
    private SpriteRenderer _spriteRenderer;

    private void Start()
    {
        _spriteRenderer = GetComponent<SpriteRenderer>();
    }

    private void Update()
    {
        // Example: at time 1.25, speed 10 and 4 sprites, the index is 12 % 4 = 0.
        var index = Mathf.FloorToInt(Time.time * animationSpeed) % sprites.Count;
        _spriteRenderer.sprite = sprites[index];

        transform.localPosition = new Vector3(0, 1.75f, 0) + displacement * Vector3.left * ((Time.time * animationSpeed) % sprites.Count) / sprites.Count;
        transform.parent.position += transform.parent.right * speed * Time.deltaTime;
    }
}
