/*
 * Plays the ending background animation for a fixed span of a_totalTime. ShowPlanet looks at the
 * most recently saved planet. When that planet's star total equals the global star total, it shows
 * the planet in gray, grows it, swaps it to color and shrinks it through PlayPlanetFX. Otherwise,
 * or when no planet is found, it spawns blocked-planet effects and grows and then shrinks their
 * particles. Start calls HidePlanet so all visuals begin hidden.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Platform.Utility;

public class EndingBackgroundUI : MonoBehaviour
{
    [SerializeField]
    private Image m_planetImage;
    [SerializeField]
    private Image m_planetGrayImage;
    [SerializeField]
    private GameObject m_restorationObject;
    [SerializeField]
    private SpecificSoundGroup m_restorationSound;
    /// <summary>
    /// Set only by the anomaly branch of ShowPlanet; HidePlanet deactivates it when present.
    /// </summary>
    private GameObject m_blockedPlanetFX;
    [SerializeField]
    private float m_restorationWaitTime = 4f;
    /// <summary>
    /// Length of the final shrink in both animations, and also of the particle growth in
    /// ScaleAnomaly.
    /// </summary>
    [SerializeField]
    private float m_scaleDownTime = 0.5f;
    [SerializeField]
    private float m_scaleTime = 0.5f;

	// Use this for initialization
	void Start()
    {
        HidePlanet();
	}

    public void ShowPlanet(float a_totalTime)
    {
        // Get the Most Recently updated planet
        HomeworldMapData data = GameClient.Instance.ClientConstants.HomeworldMapData;
        HomeworldMapData.PlanetData recentPlanetData = data.GetMostRecentlySavedPlanet();
        if (recentPlanetData != null)
        {
            // Only an exact match plays the restoration; any other total takes the anomaly branch.
            if (recentPlanetData.TotalStarCount == GlobalStats.TotalStars.Value)
            {
				SpriteDisplayData planetData = MonoSingleton<AssetCacher>.Instance.CacheAsset<SpriteDisplayData>(recentPlanetData.PlanetSpriteTID,
					1, AssetCacher.FlushMethod.Remove);
				if (planetData != null)
                {
					m_planetImage.sprite = planetData.UISprite;
					m_planetGrayImage.sprite = planetData.UISprite;
                }

                // Both images share the sprite and differ by material, so swapping which one is
                // active turns the planet from gray to color.
                m_planetGrayImage.material = data.PlanetUnsavedMaterial;
                m_planetImage.gameObject.SetActive(false);
                m_planetGrayImage.gameObject.SetActive(true);
                StartCoroutine(PlayPlanetFX(a_totalTime));
            }
            else
            {
                m_blockedPlanetFX = data.CreateBlockedPlanetFX(transform);
                // An end scale of 2 grows each particle system's start size from 0 to double its
                // current value, e.g. 0.5 to 1.0.
                StartCoroutine(ScaleAnomaly(2.0f, a_totalTime));
            }
        }
        else
        {
            m_blockedPlanetFX = data.CreateBlockedPlanetFX(transform);
            StartCoroutine(ScaleAnomaly(2.0f, a_totalTime));
        }
    }

    public void HidePlanet()
    {
        if (m_planetImage != null)
        {
            m_planetImage.gameObject.SetActive(false);
        }
        if (m_planetGrayImage != null)
        {
            m_planetGrayImage.gameObject.SetActive(false);
        }
        if (m_blockedPlanetFX != null)
        {
            m_blockedPlanetFX.SetActive(false);
        }
        if (m_restorationObject != null)
        {
            m_restorationObject.SetActive(false);
        }
    }

    private IEnumerator ScaleAnomaly(float a_endScale, float a_totalTime)
    {
        for (int i = 0; i < m_blockedPlanetFX.transform.childCount; ++i)
        {
            Transform fxChild = m_blockedPlanetFX.transform.GetChild(i);
            ParticleSystem system = fxChild.GetComponent<ParticleSystem>();
            if (system != null)
            {
                StartCoroutine(ScaleAnomalyCR(system, 0.0f, system.startSize * a_endScale));
            }
        }

        // With a total of 5 s and a scale-down time of 0.5 s, shrinking starts 4.5 s after the
        // growth began and ends near 5 s.
        yield return new WaitForSeconds(a_totalTime - m_scaleDownTime);
        for (int i = 0; i < m_blockedPlanetFX.transform.childCount; ++i)
        {
            Transform fxChild = m_blockedPlanetFX.transform.GetChild(i);
            ParticleSystem system = fxChild.GetComponent<ParticleSystem>();
            if (system != null)
            {
                // Starts from the current start size, which is the grown size once growth has
                // finished.
                StartCoroutine(ScaleAnomalyCR(system, system.startSize , 0.0f));
            }
        }
    }

    private IEnumerator ScaleAnomalyCR(ParticleSystem a_system, float a_startSize, float a_endSize)
    {
        float time = Time.time;
        while (Time.time - time < m_scaleDownTime)
        {
            // The fraction runs from 0 toward 1 over m_scaleDownTime, so the size moves linearly
            // from start to end.
            float newSize = Mathf.Lerp(a_startSize, a_endSize, (Time.time - time) / m_scaleDownTime);
            a_system.startSize = newSize;

            a_system.gameObject.SetActive(false);
            a_system.gameObject.SetActive(true);

            yield return null;
        }
    }

    private IEnumerator PlayPlanetFX(float a_totalTime)
    {
        if (m_restorationSound != null)
        {
            m_restorationSound.Play();
        }

        float time = Time.time;
        while (Time.time - time < m_scaleTime)
        {
            float newScale = Mathf.Lerp(0.0f, 1.0f, (Time.time - time) / m_scaleTime);
            m_planetGrayImage.transform.localScale = new Vector2(newScale, newScale);

            yield return null;
        }
        // The loop stops just short of a fraction of 1, so the scale is set exactly to full size
        // afterward.
        m_planetGrayImage.transform.localScale = new Vector2(1.0f, 1.0f);

        if (m_restorationObject != null)
        {
            m_restorationObject.SetActive(true);
        }

        yield return new WaitForSeconds(m_restorationWaitTime);

        m_planetGrayImage.gameObject.SetActive(false);
        m_planetImage.gameObject.SetActive(true);

        // Growth time is not counted in a_totalTime: with a total of 10, scale time 0.5, wait 4
        // and scale-down 0.5, the steps take 0.5 + 4 + 5.5 + 0.5 = 10.5 s.
        float timeRemaining = a_totalTime - m_restorationWaitTime;
        yield return new WaitForSeconds(timeRemaining - m_scaleDownTime);
        

        time = Time.time;
        while (Time.time - time < m_scaleDownTime)
        {
            float newScale = Mathf.Lerp(1.0f, 0.0f, (Time.time - time) / m_scaleDownTime);
            m_planetImage.transform.localScale = new Vector2(newScale, newScale);

            yield return null;
        }
        // Ends fully shrunk rather than at the last lerped scale.
        m_planetImage.transform.localScale = new Vector2(0.0f, 0.0f);
    }

}
