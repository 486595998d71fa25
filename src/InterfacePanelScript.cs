using UnityEngine;

/// <summary>
/// The HUD panel: a pick-up text and a nitro warning that blinks on each beep. It makes its own texts.
/// </summary>
public class InterfacePanelScript : MonoBehaviour
{
	private TextMesh pPickUpText;
	private TextMesh pNitroWarningText;
	private float pNitroWarningTime;
	
	void Awake()
	{
		pPickUpText = AddText("PickUpText", "");
		pNitroWarningText = AddText("NitroWarningText", "NITRO WARNING");
		pNitroWarningText.gameObject.SetActive(false);
	}
	
	private TextMesh AddText(string aName, string aText)
	{
		GameObject tText = new GameObject(aName);
		tText.transform.parent = transform;
		TextMesh tTextMesh = tText.AddComponent<TextMesh>();
		tTextMesh.text = aText;
		return tTextMesh;
	}
	
	/// <summary>
	/// Shows "type amount", e.g. "Drift 12".
	/// </summary>
	public void PickUp(string aType, int aAmount)
	{
		pPickUpText.text = aType + " " + aAmount;
	}
	
	/// <summary>
	/// Shows the nitro warning for a tenth of a second.
	/// </summary>
	public void NitroWarning()
	{
		pNitroWarningTime = 0.1f;
		pNitroWarningText.gameObject.SetActive(true);
	}
	
	void Update()
	{
		pNitroWarningTime -= Time.deltaTime;
		if(pNitroWarningTime <= 0f)
		{
			pNitroWarningText.gameObject.SetActive(false);
		}
	}
}
