// Small replacement for Sound Manager, written from its callers in src/. Audio is a device here:
// clips are blank and named, and each call sets up and returns the AudioSource it would play on.
using System.Collections.Generic;
using UnityEngine;

public class SoundManager : MonoBehaviour
{
	const int Sources = 8;
	static Dictionary<string, AudioClip> s_clips;
	static GameObject s_soundObject;
	static int s_nextSource;

	public static AudioClip music;
	public static bool musicLoops;
	public static bool mutedMusic;
	public static bool mutedSFX;
	public static float musicVolume = 1f;
	public static bool ignoreLevelLoad;

	public static AudioClip Load (string clipName)
	{
		if (s_clips == null) s_clips = new Dictionary<string, AudioClip> ();
		AudioClip clip;
		if (!s_clips.TryGetValue (clipName, out clip)) {
			clip = new AudioClip ();
			clip.name = clipName;
			s_clips[clipName] = clip;
		}
		return clip;
	}

	public static AudioClip LoadFromGroup (string groupName)
	{
		// Returns one clip named after the group, whereas Sound Manager picks from the group's
		// clips.
		return Load (groupName);
	}

	static AudioSource Source (GameObject target)
	{
		if (target != null) return target.GetComponent<AudioSource> () ?? target.AddComponent<AudioSource> ();
		if (s_soundObject == null) {
			s_soundObject = new GameObject ("SoundManager");
			DontDestroyOnLoad (s_soundObject);
			for (int i = 0; i < Sources; i++) s_soundObject.AddComponent<AudioSource> ();
		}
		s_nextSource = (s_nextSource + 1) % Sources;
		return s_soundObject.GetComponents<AudioSource> ()[s_nextSource];
	}

	static AudioSource Play (GameObject target, AudioClip clip, bool loop, float volume, float pitch)
	{
		AudioSource source = Source (target);
		source.clip = clip;
		source.loop = loop;
		source.volume = volume;
		source.pitch = pitch;
		source.mute = mutedSFX;
		source.Play ();
		return source;
	}

	public static AudioSource PlaySFX (AudioClip clip, float volume = 1f, float pitch = 1f)
	{
		return Play (null, clip, false, volume, pitch);
	}

	public static AudioSource PlaySFX (AudioClip clip, float volume, float pitch, Vector3 location)
	{
		AudioSource source = PlaySFX (clip, volume, pitch);
		source.transform.position = location;
		return source;
	}

	public static AudioSource PlaySFX (GameObject target, AudioClip clip, bool looping, float volume, float pitch)
	{
		return Play (target, clip, looping, volume, pitch);
	}

	public static AudioSource PlaySFXLoop (GameObject target, AudioClip clip, bool tillDestroy, float volume = 1f, float pitch = 1f, float maxDuration = 0f)
	{
		// tillDestroy and maxDuration are ignored, so the loop never ends by itself, whereas Sound
		// Manager can stop it on destruction or after the duration.
		return Play (target, clip, true, volume, pitch);
	}

	public static AudioSource PlayCappedSFX (AudioClip clip, string cappedID, float volume, float pitch)
	{
		// cappedID is ignored, so overlapping plays are not capped as they are in Sound Manager.
		return PlaySFX (clip, volume, pitch);
	}

	public static void Play (AudioClip clip, bool loop)
	{
		music = clip;
		musicLoops = loop;
	}

	public static void PlayImmediately (AudioClip clip, bool loop)
	{
		Play (clip, loop);
	}

	public static void MuteMusic (bool toggle)
	{
		mutedMusic = toggle;
	}

	public static void MuteSFX (bool toggle)
	{
		mutedSFX = toggle;
	}

	public static void SetVolumeMusic (float volume)
	{
		musicVolume = volume;
	}

	public static void SetIgnoreLevelLoad (bool ignore)
	{
		ignoreLevelLoad = ignore;
	}

	public static void StopSFXObject (GameObject target)
	{
		foreach (AudioSource source in target.GetComponents<AudioSource> ()) source.Stop ();
	}

	public static void PauseSFXObject (GameObject target)
	{
		foreach (AudioSource source in target.GetComponents<AudioSource> ()) source.Pause ();
	}

	public static void UnPauseSFXObject (GameObject target)
	{
		foreach (AudioSource source in target.GetComponents<AudioSource> ()) source.UnPause ();
	}
}
