/*
 * Holds an inspector-set list of rigidbodies; its Update does nothing.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class CastleDoorEasterEgg : MonoBehaviour
{
	public List<Rigidbody> rigidbodies = new List<Rigidbody>();

	private void Update()
	{
		
	}
}
