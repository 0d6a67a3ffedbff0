using UnityEngine;
using System;

/// <summary>
/// The scene's hit particles: Particles[i] is the prefab for the surface tag Tags[i].
/// </summary>
public class TPSA_HitParticle : MonoBehaviour {

	public static TPSA_HitParticle Instance;
	public string[] Tags;
	public GameObject[] Particles;

	void Awake () {
		Instance = this;
	}
	public GameObject SelectHitParticle( string surfaceTag ){
		int index = Array.IndexOf( Tags, surfaceTag );
		return index < 0 ? null : Particles[index];
	}
}
