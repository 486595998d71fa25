using UnityEngine;

/// <summary>
/// A shadow of the target: a Camera renders the target into a square RenderTexture of textureSize, and
/// a Projector casts it, both sized to targetForRadius's bounds, the edge faded by fadeoutTexture and
/// the darkness set by lightness (1 is no shadow).
/// </summary>
public class CharacterShadow : MonoBehaviour
{
	public GameObject target;
	public GameObject targetForRadius;
	public Texture fadeoutTexture;
	public int textureSize;
	public float lightness;
	private Camera pCamera;
	private Projector pProjector;
	
	void Start()
	{
		RenderTexture tShadowTexture = new RenderTexture(textureSize, textureSize, 0);
		pCamera = gameObject.AddComponent<Camera>();
		pCamera.orthographic = true;
		pCamera.cullingMask = 1 << target.layer;
		pCamera.targetTexture = tShadowTexture;
		
		Material tShadowMaterial = new Material(Shader.Find("Projector/Multiply"));
		tShadowMaterial.SetTexture("_ShadowTex", tShadowTexture);
		tShadowMaterial.SetTexture("_FalloffTex", fadeoutTexture);
		tShadowMaterial.SetColor("_Color", new Color(lightness, lightness, lightness, 1));
		pProjector = gameObject.AddComponent<Projector>();
		pProjector.orthographic = true;
		pProjector.material = tShadowMaterial;
	}
	
	void LateUpdate()
	{
		float tRadius = targetForRadius.renderer.bounds.extents.magnitude;
		pCamera.orthographicSize = tRadius;
		pProjector.orthographicSize = tRadius;
	}
}
