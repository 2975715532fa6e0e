/*
 * Adds a CreateETLObjectType key and a public parameterless constructor to each of the three
 * partial template classes.
 */
using UnityEngine;
using Platform;
using Platform.Logging;


[CreateETLObjectType("BakedTextureParams")]
public partial class BakedTextureParamsTemplate : TemplateObject
{
	public BakedTextureParamsTemplate () {}
}

[CreateETLObjectType("GradientSets")]
public partial class GradientSetsTemplate : TemplateObject
{
	public GradientSetsTemplate () {}
}

[CreateETLObjectType("MaterialReference")]
public partial class MaterialReferenceTemplate : TemplateObject
{
	public MaterialReferenceTemplate () {}
}
