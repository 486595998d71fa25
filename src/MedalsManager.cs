using UnityEngine;

public class MedalsManager : MonoBehaviour
{
	void Awake()
	{
		Scripts.medalsManager = this;
	}
	
	/// <summary>
	/// The medal's progress keeps the best value reached.
	/// </summary>
	public void UpdateMedal(int aMedal, int aValue)
	{
		DicEntry tProgress = GameData.medalProgression["Medal" + aMedal];
		if(aValue > tProgress.i)
		{
			tProgress.i = aValue;
		}
	}
}
