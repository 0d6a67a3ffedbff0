using UnityEngine;

public static class TPSA_Utils {

	/// <summary>
	/// Plays the clip at the position on an object under parent, removed when the clip ends.
	/// </summary>
	public static void PlaySoundAtPosition( AudioClip clip, Vector3 position, float volume, Transform parent, float pitch ){
		if ( clip == null )
			return;

		GameObject sound = new GameObject( "Sound " + clip.name );
		sound.transform.position = position;
		SetParentToObject( sound, parent );
		AudioSource source = sound.AddComponent<AudioSource>();
		source.clip = clip;
		source.volume = volume;
		source.pitch = pitch;
		source.Play();
		Object.Destroy( sound, clip.length / pitch );
	}
	public static void SetParentToObject( GameObject obj, Transform parent ){
		obj.transform.parent = parent;
	}
}
