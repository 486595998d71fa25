using UnityEngine;

/// <summary>
/// Plays the sound effects, each on its own object named after the last part of its path, so that
/// StopSound("NitroStart") stops "Vehicles/NitroStart".
/// </summary>
public class AudioManager : MonoBehaviour
{
	void Awake()
	{
		Scripts.audioManager = this;
	}
	
	public AudioSource PlaySFX(string aPath)
	{
		return PlaySFX(aPath, 1f, 0);
	}
	
	/// <summary>
	/// Plays the clip "Audio/SFX/" + path + "_SFX" once and then as many times again as aLoops says;
	/// -1 loops until stopped.
	/// </summary>
	public AudioSource PlaySFX(string aPath, float aVolume, int aLoops)
	{
		GameObject tSound = new GameObject(aPath.Substring(aPath.LastIndexOf('/') + 1));
		tSound.transform.parent = transform;
		AudioSource tSource = tSound.AddComponent<AudioSource>();
		tSource.clip = (AudioClip)Resources.Load("Audio/SFX/" + aPath + "_SFX");
		tSource.volume = aVolume;
		tSource.loop = aLoops == -1;
		tSource.Play();
		if(!tSource.loop)
		{
			Destroy(tSound, tSource.clip.length * (aLoops + 1));
		}
		return tSource;
	}
	
	public void StopSound(string aName)
	{
		StopSounds(aName);
	}
	
	public void StopAllSounds()
	{
		StopSounds(null);
	}
	
	/// <summary>
	/// Stops and removes the sounds of that name, or all of them for null.
	/// </summary>
	private void StopSounds(string aName)
	{
		foreach(AudioSource tSource in GetComponentsInChildren<AudioSource>())
		{
			if(aName == null || tSource.name == aName)
			{
				tSource.Stop();
				Destroy(tSource.gameObject);
			}
		}
	}
}
