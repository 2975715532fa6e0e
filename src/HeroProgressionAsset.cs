/*
 * Loads the hero templates whose IDs are serialized on this asset and turns each loaded template
 * into a HeroInstance. CreateHeroInstancesCR is a coroutine that starts one asynchronous load per
 * ID and yields frames until HeroAssetLoaded has run once per ID. It then builds instances from
 * the collected templates. The callback and the coroutine share the load counter and the template
 * list, so the counter must be reset before the loads are issued. GetHeroInstanceByTemplate looks
 * up an instance by its template afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Platform.Logging;
using Platform.Utility;
using UnityEngine;
using Logger = Platform.Logging.Logger;

public class HeroProgressionAsset : TemplateObject
{
    /// <summary>
    /// Tag passed with every log message from this class.
    /// </summary>
    public const string SUBSYSTEM = nameof(HeroProgressionAsset);
    
    [SerializeField]
    [TemplateIDField(typeof(HeroTemplateAsset), "Hero Templates")]
    private List<int> m_heroTemplateTIDs = new List<int>();
    
    /// <summary>
    /// Filled by HeroAssetLoaded in callback arrival order, without nulls or repeats.
    /// </summary>
    private List<HeroTemplateAsset> m_loadedTemplates = new List<HeroTemplateAsset>();
    private List<HeroInstance> m_heroInstances = new List<HeroInstance>();
    private int m_loadCallbackCount = 0;

    public List<HeroInstance> HeroInstances { get { return m_heroInstances; } }

    public IEnumerator CreateHeroInstancesCR()
    {
        Stopwatch opTime = Stopwatch.StartNew();
        // If the game client already holds hero data, the coroutine logs an error and ends without
        // loading or creating anything.
        if (MonoSingleton<GameClient>.HasInstance && MonoSingleton<GameClient>.Instance.HeroDataInstances != null && MonoSingleton<GameClient>.Instance.HeroDataInstances.Count > 0)
        {
            Logger.LogError(SUBSYSTEM, "CreateHeroInstancesCR() called outside of the initializtion loop. This function will create and leak hero objects if not used correctly");
            opTime.Stop();
            Logger.LogError(SUBSYSTEM, "CreateHeroInstancesCR - opTime = " + opTime.ElapsedMilliseconds);
            yield break;
        }
        // With an empty ID list this is true at once (0 == 0), so nothing is loaded.
        if (m_heroInstances.Count == m_heroTemplateTIDs.Count)
        {
            Logger.LogError(SUBSYSTEM, "CreateHeroInstancesCR() all heros allready instanced");
            opTime.Stop();
            Logger.LogError(SUBSYSTEM, "CreateHeroInstancesCR - opTime = " + opTime.ElapsedMilliseconds);
            yield break;
        }
        if (m_loadedTemplates.Count == m_heroTemplateTIDs.Count)
        {
            Logger.LogStatus(SUBSYSTEM, "CreateHeroInstancesCR() all hero assets allready loaded");
        }
        else
        {
            // Loading priority is raised for this batch, and the previous value is restored once
            // every callback has arrived.
            ThreadPriority currPriority = Application.backgroundLoadingPriority;
            Application.backgroundLoadingPriority = ThreadPriority.High;
            m_loadCallbackCount = 0;
            
            for (int currItem = 0; currItem < m_heroTemplateTIDs.Count; ++currItem)
            {
                Runnable.Run(AssetFactory.Instance().AsyncLoadAsset<HeroTemplateAsset>(m_heroTemplateTIDs[currItem], HeroAssetLoaded), "HeroAssetLoaded");
            }
    
            // Null and already-listed templates are never added, so the wait counts callbacks
            // rather than loaded templates.
            while (m_loadCallbackCount < m_heroTemplateTIDs.Count)
                yield return null;
                
                
            Application.backgroundLoadingPriority = currPriority;
        }
        
        // The index given to each instance is its place in m_loadedTemplates, which follows
        // callback order. For example, with IDs [7, 3], if 3 finishes first, its template gets
        // index 0.
        for (int i = 0; i < m_loadedTemplates.Count; ++i)
        {
            HeroTemplateAsset heroTemp = m_loadedTemplates[i];
            if (heroTemp != null)
            {
                HeroInstance heroInstance = new HeroInstance(heroTemp, i);
                m_heroInstances.Add(heroInstance);
            }
        }
        if (m_heroInstances.Count <= 0)
        {
            Logger.LogError(SUBSYSTEM, "CreateHeroInstancesCR() - Templates null/empty! No heroes to create");
            opTime.Stop();
            Logger.LogError(SUBSYSTEM, "CreateHeroInstancesCR() - opTime = " + opTime.ElapsedMilliseconds);
            yield break;
        }
        opTime.Stop();
        Logger.LogStatus(SUBSYSTEM, "CreateHeroInstancesCR - opTime = " + opTime.ElapsedMilliseconds);
    }
    
    private void HeroAssetLoaded(object a_pObject)
    {
        // Counting before the cast means a callback still advances the wait even if the cast
        // throws.
        ++m_loadCallbackCount;
        HeroTemplateAsset newLoadedHeroTemp = (HeroTemplateAsset)a_pObject;
        if (newLoadedHeroTemp != null && !m_loadedTemplates.Contains(newLoadedHeroTemp))
        {
            m_loadedTemplates.Add(newLoadedHeroTemp);
        }
    }

    public HeroInstance GetHeroInstanceByTemplate(HeroTemplateAsset a_heroTemplate)
    {
        HeroInstance heroInstance = null;
        // Searches the list on Game.instance.HeroProgressionData rather than this object's own
        // list. Returns the first instance whose HeroTemplate matches by ==, or null when none
        // does.
        for (int i = 0; i < Game.instance.HeroProgressionData.HeroInstances.Count; ++i)
        {
            HeroInstance currentHeroInst = Game.instance.HeroProgressionData.HeroInstances[i];
            if (currentHeroInst.HeroTemplate == a_heroTemplate)
            {
                heroInstance = currentHeroInst;
                break;
            }
        }
        return heroInstance;
    }
}
