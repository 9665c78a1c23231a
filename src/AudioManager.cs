/*
 * Keeps one persistent audio player, configured in the inspector as named entries. Awake gives
 * each entry its own AudioSource, and Play, Stop and IsPlaying find entries by name. An unknown
 * name is ignored rather than reported.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class AudioManager : MonoBehaviour {
	protected static AudioManager instance;

	[Serializable]
	public class SoundSource {
		public string name;
		public bool bgm;
		public AudioClip clip;
		[HideInInspector] 
		public AudioSource source;
		public float volume = 1f;
	}

	public List<SoundSource> sources = new List<SoundSource> ();

	public static AudioManager Instance {
		get {
			return instance;
		}
	}

	public static bool HasInstance {
		get {
			if (instance != null) {
				return true;
			}
			return false;
		}
	}
	
	void Awake () {
		// A later copy, for example one in a newly loaded scene, destroys itself, so the first
		// instance stays alive across scene loads.
		if (instance != null) {
			Destroy (gameObject);
			return;
		} else {
			instance = this;
			DontDestroyOnLoad (gameObject);
		}

		for (int i = 0; i < sources.Count; i++) {
			var s = sources [i];
			var source = gameObject.AddComponent<AudioSource> ();
			s.source = source;
			source.clip = s.clip;
			source.playOnAwake = false;
			// Background-music entries loop until stopped; every other entry plays once.
			if (s.bgm) {
				source.loop = true;
			} else {
				source.loop = false;
			}
			source.volume = s.volume;
		}
	}

	public void Play (string s) {
		Play (s, 0f);
	}

	public void Play (string s, float delay) {

		// Stopping first makes a sound that is already playing restart from the beginning instead
		// of being ignored.
		if (IsPlaying (s)) {
			Stop (s);
		}
 
		SoundSource source = Find (s);
		if (source != null && source.source != null) {
			// A delay of 0 plays at once; a delay of 0.5 starts playback half a second later.
			if (delay == 0) {
				source.source.Play ();
			} else {
				source.source.PlayDelayed (delay);
			}
		}
	}

	public bool IsPlaying (string s) {
		SoundSource source = Find (s);
		if (source != null && source.source != null) {
			return source.source.isPlaying;
		}
		return false;
	}

	public void Stop (string s) {
		SoundSource source = Find (s);
		if (source != null && source.source != null && source.source.isPlaying) {
			source.source.Stop ();
		}
	}
	
	public void StopAll () {
		foreach (SoundSource source in sources) {
			if (source != null && source.source != null && source.source.isPlaying) {
				source.source.Stop ();
			}
		}
	}

	/// <summary>
	/// Linear search that returns the first entry with a matching name. Duplicate names shadow
	/// later entries, and no match gives null.
	/// </summary>
	SoundSource Find (string s) {
		foreach (SoundSource source in sources) {
			if (source.name == s) {
				return source;
			}
		}
		return null;
	}
}
