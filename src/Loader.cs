using UnityEngine;

/// <summary>
/// Loads the game's assets from the engine's Resources, at bundle + "/" + path.
/// </summary>
public static class Loader
{
	/// <summary>
	/// Returns a new instance of the prefab.
	/// </summary>
	public static GameObject LoadGameObject(string aBundle, string aPath)
	{
		return (GameObject)Object.Instantiate(Resources.Load(aBundle + "/" + aPath));
	}
	
	public static Material LoadMaterial(string aBundle, string aPath)
	{
		return (Material)Resources.Load(aBundle + "/" + aPath);
	}
	
	public static Texture LoadTexture(string aBundle, string aPath)
	{
		return (Texture)Resources.Load(aBundle + "/" + aPath);
	}
}
