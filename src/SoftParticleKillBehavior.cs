/*
 * Fades out a pooled effect object and sends it back to the pool. Start records each child
 * particle system, trail renderer and LineRendererWrapper chosen by the manage flags, with their
 * original settings and per-step shrink amounts. UpdateTrailRenderers and UpdateLineRenderers
 * subtract those amounts on each call until a renderer reaches zero. RemoveObject restores the
 * recorded settings, clears the completion flags and hands the object to the pool manager. Start
 * runs once per component, so the defaults captured on first activation are the ones restored on
 * every return.
 */
using UnityEngine;
using System.Collections.Generic;

public class SoftParticleKillBehavior : MonoBehaviour
{
    public float m_forceRemoveTimer = 5.0f; //after this timer triggers, it will kill the particle system, even if it is looping. 

    public bool m_manageLineRenderers = false;

    public bool m_manageTrailRenderers = false;
    public bool m_collapseTrailWidth = false;
    public bool m_quickCollapseTrailEnd = false;
    public bool m_disableAnimator = false;

    public bool m_manageParticleSystems = true;

    bool m_trailRenderersComplete = false;
    bool m_lineRenderersComplete = false;

    public struct ParticleSystemData
    {
        public ParticleSystem m_particleSystem;
        public bool m_isLooping;

        public void Reset()
        {
            // Only systems that looped originally get looping back; non-looping ones are left
            // alone.
            if (m_isLooping)
            {
                m_particleSystem.loop = true;
            }
        }
    }

    public struct TrailRendererData
    {
        public TrailRenderer m_trail;

        public float m_startWidthAdjustmentRate;
        public float m_endWidthAdjustmentRate;

        public float m_trailStartWidthDefault;
        public float m_trailEndWidthDefault;
        public float m_trailTimeDefault;

        public void Reset()
        {
            // Skips a trail renderer that has since been destroyed, which Unity reports as null.
            if (m_trail != null)
            {
                m_trail.startWidth = m_trailStartWidthDefault;
                m_trail.endWidth = m_trailEndWidthDefault;
                m_trail.time = m_trailTimeDefault;
            }
        }
    }

    public struct LineRendererData
    {
        public LineRendererWrapper m_lineRendererWrapper;
        public float m_startWidthAdjustmentRate;
        public float m_endWidthAdjustmentRate;

        public void Reset()
        {
            m_lineRendererWrapper.Reset();
        }
    }

    private List<ParticleSystemData> m_particleSystems;
    private List<TrailRendererData> m_trailRenderers;
    private List<LineRendererData> m_lineRenderers;
    /// <summary>
    /// Fraction of each original width removed per step; 0.1 takes about ten steps to reach zero.
    /// </summary>
    public float m_widthReductionRatePerFrame = 0.1f;
    /// <summary>
    /// Seconds subtracted per step, unlike the width rate, which scales with the original width: a
    /// time of 1.0 takes ten steps.
    /// </summary>
    public float m_trailTimeReductionRatePerFrame = 0.1f;

    public bool IsActive { get; set; }

    void Start()
    {
        IsActive = true;

        if (m_manageParticleSystems)
        {
            m_particleSystems = new List<ParticleSystemData>();
            ParticleSystem[] particleSystems = gameObject.GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem particleSystem in particleSystems)
            {
                ParticleSystemData psd = new ParticleSystemData();
                psd.m_particleSystem = particleSystem;
                psd.m_isLooping = particleSystem.loop;

                m_particleSystems.Add(psd);
            }
        }

        if (m_manageTrailRenderers)
        {
            m_trailRenderers = new List<TrailRendererData>();
            TrailRenderer[] trailRenderers = gameObject.GetComponentsInChildren<TrailRenderer>();
            foreach (TrailRenderer tr in trailRenderers)
            {
                TrailRendererData trd = new TrailRendererData();
                trd.m_trail = tr;
                // Example: a start width of 0.5 at rate 0.1 shrinks by 0.05 per call.
                trd.m_startWidthAdjustmentRate = tr.startWidth * m_widthReductionRatePerFrame;
                trd.m_endWidthAdjustmentRate = tr.endWidth * m_widthReductionRatePerFrame;
                trd.m_trailStartWidthDefault = tr.startWidth;
                trd.m_trailEndWidthDefault = tr.endWidth;
                trd.m_trailTimeDefault = tr.time;
                m_trailRenderers.Add(trd);

            }
        }

        if (m_manageLineRenderers)
        {
            m_lineRenderers = new List<LineRendererData>();
            LineRendererWrapper[] lineRenderers = gameObject.GetComponentsInChildren<LineRendererWrapper>();
            foreach (LineRendererWrapper lr in lineRenderers)
            {
                LineRendererData lrd = new LineRendererData();
                lrd.m_lineRendererWrapper = lr;
                lrd.m_startWidthAdjustmentRate = lrd.m_lineRendererWrapper.CurrentStartWidth * m_widthReductionRatePerFrame;
                lrd.m_endWidthAdjustmentRate = lrd.m_lineRendererWrapper.CurrentEndWidth * m_widthReductionRatePerFrame;
                m_lineRenderers.Add(lrd);
            }
        }
    }

    private void UpdateTrailRenderers()
    {
        if (!m_manageTrailRenderers || m_trailRenderersComplete)
        {
            return;
        }

        // With neither collapse mode set there is nothing to animate, so the trails count as done
        // at once.
        if (!m_collapseTrailWidth && !m_quickCollapseTrailEnd)
        {
            m_trailRenderersComplete = true;
        }

        if (m_trailRenderers == null || m_trailRenderers.Count == 0)
        {
            m_trailRenderersComplete = true;
        }

        if (!m_trailRenderersComplete)
        {
            foreach (TrailRendererData item in m_trailRenderers)
            {
                if (m_collapseTrailWidth)
                {
                    // Both widths must reach zero. Fixed steps can overshoot below zero by less
                    // than one step, which the <= test accepts.
                    if (item.m_trail.startWidth <= 0 && item.m_trail.endWidth <= 0)
                    {
                        m_trailRenderersComplete = true;
                    }
                    else
                    {
                        item.m_trail.startWidth -= item.m_startWidthAdjustmentRate;
                        item.m_trail.endWidth -= item.m_endWidthAdjustmentRate;
                    }
                }

                if (m_quickCollapseTrailEnd)
                {
                    if (item.m_trail.time <= 0)
                    {
                        m_trailRenderersComplete = true;
                    }
                    else
                    {
                        item.m_trail.time -= m_trailTimeReductionRatePerFrame;
                    }
                }

                // The first trail to finish ends the whole group; any others keep their current
                // width and time.
                if (m_trailRenderersComplete)
                {
                    break;
                }
            }
        }
    }

    private void UpdateLineRenderers()
    {
        if (!m_manageLineRenderers || m_lineRenderersComplete)
        {
            return;
        }

        if (m_lineRenderers == null || m_lineRenderers.Count == 0)
        {
            m_lineRenderersComplete = true;
        }

        foreach (LineRendererData item in m_lineRenderers)
        {
            // As with trails, the first line to reach zero width stops shrinking for every line.
            if (item.m_lineRendererWrapper.CurrentStartWidth <= 0 && item.m_lineRendererWrapper.CurrentEndWidth <= 0)
            {
                m_lineRenderersComplete = true;
                break;
            }
            else
            {
                float newSW = item.m_lineRendererWrapper.CurrentStartWidth - item.m_startWidthAdjustmentRate;
                float newEW = item.m_lineRendererWrapper.CurrentEndWidth - item.m_endWidthAdjustmentRate;
                item.m_lineRendererWrapper.SetWidth(newSW, newEW);
            }
        }
    }
    private void RemoveObject()
    {
        // The flags are cleared so the next use of this pooled instance fades again.
        m_trailRenderersComplete = false;
        m_lineRenderersComplete = false;

        IsActive = false;

        if (m_manageParticleSystems && m_particleSystems != null)
        {
            foreach (ParticleSystemData psd in m_particleSystems)
            {
                psd.Reset();
            }
        }

        if (m_manageTrailRenderers && m_trailRenderers != null)
        {
            foreach (TrailRendererData trd in m_trailRenderers)
            {
                trd.Reset();
            }
        }

        if (m_manageLineRenderers && m_lineRenderers != null)
        {
            foreach (LineRendererData lrd in m_lineRenderers)
            {
                lrd.Reset();
            }
        }

        if (m_disableAnimator)
        {
            Animator anim = gameObject.GetComponent<Animator>();
            // When m_disableAnimator is set, the Animator on this object is enabled again before
            // the object is returned.
            if (anim)
            {
                anim.enabled = true;
            }
        }

        // Returned only after restoration, so the pooled copy carries its original settings.
        GameClient.Instance.PoolManager.ReturnObject(gameObject);
    }
}
