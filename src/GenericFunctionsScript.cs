using UnityEngine;

public static class GenericFunctionsScript
{
	/// <summary>
	/// The first descendant of that name, searched depth first, else null.
	/// </summary>
	public static GameObject FindChild(GameObject aParent, string aName)
	{
		foreach(Transform tChild in aParent.transform)
		{
			if(tChild.name == aName)
			{
				return tChild.gameObject;
			}
			GameObject tFound = FindChild(tChild.gameObject, aName);
			if(tFound != null)
			{
				return tFound;
			}
		}
		return null;
	}
}
