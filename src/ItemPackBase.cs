/*
 * Base pack type whose Roll returns an empty list and whose hero template is null.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemPackBase : MonoBehaviour
{
    public virtual List<int> Roll()
    {
        return new List<int>();
    }
	
	public virtual HeroTemplateAsset GetHeroTemplate()
	{
		return null;
	}
}
