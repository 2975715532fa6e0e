/*
 * Named list of Unity gradients rendered into a small lookup texture, with one four-row band per
 * gradient. GetTexture reuses the TextureBaker's cache when one exists, keyed by this set's
 * GetHashCode; otherwise it builds a fresh texture on every call.
 */
using System;
using UnityEngine;

[System.Serializable]
public class GradientSet
{
	[SerializeField] private string name;
	[SerializeField] private Gradient[] gradients;

	public GradientSet() {}
	/// <summary>
	/// Deep copy: each gradient is rebuilt from the source's colour and alpha keys rather than
	/// shared.
	/// </summary>
	public GradientSet(GradientSet a_gradientSet)
	{
		name = a_gradientSet.name;
		gradients = new Gradient[a_gradientSet.gradients.Length];
		for(int x = 0; x < gradients.Length; ++x)
		{
			gradients[x] = new Gradient();
			gradients[x].SetKeys(a_gradientSet.gradients[x].colorKeys, a_gradientSet.gradients[x].alphaKeys);
		}
	}

	public string Name 				{ get { return name; } 		set { name = value; }}
	public Gradient[] Gradients 	{ get { return gradients; }}

	public Texture2D GetTexture (TextureBaker a_baker)
	{
		if ((Application.isEditor && 
			!Application.isPlaying) || !a_baker.HasCache())
		{
			return CreateGradientTexture (gradients, "Generated GradientSet Texture ["+name+"]");
		}

		TextureBaker.CacheEntry  cacheEntry = a_baker.FindCacheEntry (GetHashCode ());
		if (cacheEntry != null)
		{
			// FindCacheEntry removed the hit, so reinserting it moves it to the front of the
			// recently-used order.
			a_baker.AddCacheEntry (cacheEntry);
			return cacheEntry.result;
		}

		Texture2D generatedGradient = CreateGradientTexture (gradients, "Generated GradientSet Texture ["+name+"]");
		a_baker.AddCacheEntry (new TextureBaker.CacheEntry(GetHashCode(), generatedGradient));
		return generatedGradient;
	}

	private int NextPowerOf2 (int n)
	{
		// Smallest power of two at least n: 12 gives 16 and 16 stays 16; non-positive input or
		// overflow past int.MaxValue yields 8.
		if (n <= 0)
			return 8;

		int x = 1;
		while (x > 0 && x < n)
			x <<= 1;

		if (x <= 0)
			return 8;

		return x;
	}

	private Texture2D CreateGradientTexture (Gradient[] gradients, string textureName)
	{
		int w = NextPowerOf2 (gradients.Length * 4);
		Texture2D gradientTex = new Texture2D (w, w, TextureFormat.RGBA32, false);
		gradientTex.wrapMode = TextureWrapMode.Clamp;
		gradientTex.filterMode = FilterMode.Point;

		if (gradients != null && gradients.Length > 0)
		{
			Color[] texels = new Color [w * w];
			int gradientIndex = 0;
			// Bands fill from the top row downward; e.g. 3 gradients give w = 16 and bands at rows
			// 12–15, 8–11 and 4–7, leaving rows 0–3 at the array's default colour.
			for (int y = w - 4; y >= 0; y -= 4)
			{
				for (int x = 0; x < w; ++x)
				{
					float pct = x / (float)w;
					texels[(y+0)*w + x] = gradients[gradientIndex].Evaluate (pct);
					texels[(y+1)*w + x] = gradients[gradientIndex].Evaluate (pct); 
					texels[(y+2)*w + x] = gradients[gradientIndex].Evaluate (pct); 
					texels[(y+3)*w + x] = gradients[gradientIndex].Evaluate (pct); 
				}
				gradientIndex ++;
				if (gradientIndex >= gradients.Length)
					break;
			}
			gradientTex.SetPixels (texels);
			gradientTex.Apply ();

		}
		gradientTex.name = textureName;

		return gradientTex;
	}
}
