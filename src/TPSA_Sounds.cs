using UnityEngine;
using System;

/// <summary>
/// The scene's impact sounds, and the hit sounds: HitAudios[i] is the clip for the surface tag HitTags[i].
/// </summary>
public class TPSA_Sounds : MonoBehaviour {

	public static TPSA_Sounds Instance;
	public AudioClip[] FxAudios;
	public string[] HitTags;
	public AudioClip[] HitAudios;

	void Awake () {
		Instance = this;
	}
	public AudioClip SelectRandomFxAudio(){
		return FxAudios[ UnityEngine.Random.Range( 0, FxAudios.Length ) ];
	}
	public AudioClip SelectHitAudio( string surfaceTag ){
		int index = Array.IndexOf( HitTags, surfaceTag );
		return index < 0 ? null : HitAudios[index];
	}
}
