/*
 * Holds a world's fog, ambient light, skybox, halo and flare values from the inspector and copies
 * them into Unity's global RenderSettings when SetRenderSettings is called; the palette name is
 * only exposed for lookup.
 */
using UnityEngine;

public class WorldRenderSettings : MonoBehaviour
{
	[SerializeField] private bool fog;
	[SerializeField] private Color fogColor;
	[SerializeField] private FogMode fogMode;
	[SerializeField] private float fogDensity;
	[SerializeField] private float fogStartDistance;
	[SerializeField] private float fogEndDistance;
	[SerializeField] private Color ambientLight;
	[SerializeField] private Material skybox;
	[SerializeField] private float haloStrength;
	[SerializeField] private float flareStrength;
	[SerializeField] private float flareFadeSpeed;
	[SerializeField] private string palette;

	public string Palette { get { return palette; } }

	public void SetRenderSettings()
	{
		if (skybox != null) { // If skybox is null the Render Setting will throw an exception since it does not accept null values
			RenderSettings.skybox = skybox;
		}

		// The other values are written unconditionally, so with no skybox set the previous skybox
		// stays while fog and lighting change.
		RenderSettings.ambientLight = ambientLight;
		RenderSettings.fogColor = fogColor;
		RenderSettings.fogMode = fogMode;
		RenderSettings.flareFadeSpeed = flareFadeSpeed;
		RenderSettings.flareStrength = flareStrength;
		RenderSettings.fog = fog;
		RenderSettings.fogDensity = fogDensity;
		RenderSettings.fogEndDistance = fogEndDistance;
		RenderSettings.fogStartDistance = fogStartDistance;
		RenderSettings.haloStrength = haloStrength;
	}
}
