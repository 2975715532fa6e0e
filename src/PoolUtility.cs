using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Utility functions common to most object pool clients
/// </summary>
public static class PoolUtility
{
    /// <summary>
    /// Adjust the parent of a game object for pooling
    /// </summary>
    /// <remarks>
    /// The Unity method does not preserve position unless a stay-in-place flag is passed. If the player
    /// collides with a pool object during its hide+reap routine then it teleports to zero.
    /// </remarks>
    public static void SetObjectParent(GameObject a_child, GameObject a_parent)
    {
        if (a_child == null || a_parent == null)
        {
            return;
        }

        var childTransform = a_child.transform;
        var parentTransform = a_parent.transform;
        SetObjectParent(childTransform, parentTransform);
    }

    /// <summary>
    /// Adjust the parent of a game object for pooling
    /// </summary>
    /// <remarks>
    /// The Unity method does not preserve position unless a stay-in-place flag is passed. If the player
    /// collides with a pool object during its hide+reap routine then it teleports to zero.
    /// </remarks>
    public static void SetObjectParent(Transform a_child, Transform a_parent)
    {
        if (a_child == null || a_parent == null)
        {
            return;
        }
        // Skipping the same parent avoids resetting rotation and scale.
        if (a_child.parent == a_parent)
        {
            return;
        }
        var scale = a_child.localScale;
        var rotation = a_child.localRotation;
        // False keeps local values, so the local position is carried to the new parent; rotation
        // and scale are restored explicitly.
        a_child.SetParent(a_parent, false);
        a_child.localRotation = rotation;
        a_child.localScale = scale;
    }

    /// <summary>
    /// Disable the particle systems in a game object.
    /// </summary>
    /// <param name="a_object"></param>
    public static void DisableParticleSystems(GameObject a_object)
    {
        var systems = a_object.GetComponentsInChildren<ParticleSystem>();
        if (systems != null)
        {
            foreach (var system in systems)
            {
                var emissionModule = system.emission;
                emissionModule.enabled = false;
                system.Stop(false);
            }
        }
    }

    /// <summary>
    /// Enable the particle systems an object.
    /// </summary>
    /// <param name="a_object"></param>
    public static void EnableParticleSystems(GameObject a_object)
    {
        // Includes inactive children, unlike DisableParticleSystems.
        var systems = a_object.GetComponentsInChildren<ParticleSystem>(true);
        if (systems != null)
        {
            foreach (var system in systems)
            {
                var emissionModule = system.emission;
                emissionModule.enabled = true;
                // Resets each system to time zero so a reused effect starts fresh.
                system.Simulate(0, false, true);
                system.Play(false);
            }
        }
    }

    /// <summary>
    /// Gets the template ID of a game object.
    /// </summary>
    /// <returns>The template ID.</returns>
    /// <param name="a_object">An object.</param>
    public static uint GetTemplateID(GameObject a_object)
    {
        if (a_object == null)
        {
            // 0 is the result for a missing object, so Push treats it as an untracked TID.
            return 0;
        }

        var template = a_object.GetComponent<TemplateID>();
        if (template != null)
        {
            return (uint)template;
        }
        // Falls back to the name, which is why CreateInstance strips the clone suffix.
        return (uint)AssetFactory.Instance().FindIDByObjectName(a_object.name, true);
    }

    /// <summary>
    /// Find all of the texture baking components from the prefab and copy to the passed List.
    /// </summary>
    /// <param name="a_outList">List to store textures.</param>
    public static void GetTextures(GameObject a_object, List<BakedTexture> a_outList)
    {
        if (a_outList == null || a_object == null)
        {
            return;
        }
        a_outList.Clear();
        a_outList.AddRange(a_object.GetComponentsInChildren<BakedTexture>(true));
    }
}
