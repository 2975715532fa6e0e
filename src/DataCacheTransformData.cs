/*
 * Serializable holder for a transform's ID and name strings, both marked PF_SAVE and defaulting to
 * empty.
 */
using UnityEngine;
using System;


[System.Serializable]

public class DataCacheTransformData
{
   [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
   public string m_sTransformID = string.Empty;

   [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
   public string m_sTransformName = string.Empty;

}
