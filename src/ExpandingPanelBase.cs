/*
 * Base for panels whose content is filled from one untyped argument through Set.
 */
using UnityEngine;

#pragma warning disable 1591

public abstract class ExpandingPanelBase : MonoBehaviour
{
	public abstract void Set(object a_param);
}
