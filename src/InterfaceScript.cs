using UnityEngine;

/// <summary>
/// The race HUD. Its panel shows pick-ups and warnings.
/// </summary>
public class InterfaceScript : MonoBehaviour
{
	public InterfacePanelScript interfacePanelScript;
	
	void Awake()
	{
		Scripts.interfaceScript = this;
		GameObject tPanel = new GameObject("InterfacePanel");
		tPanel.transform.parent = transform;
		interfacePanelScript = tPanel.AddComponent<InterfacePanelScript>();
	}
}
