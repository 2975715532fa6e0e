/*
 * Serializable tagged value for one shader property: the type field decides which stored field is
 * meaningful, and Apply writes that field onto a material during a bake. Float and
 * GlobalGradientTexture values live in vector[0]. Gradient entries produce their texture through
 * the TextureBaker when applied.
 */
using System;
using UnityEngine;

[System.Serializable]
public class MaterialProperty
{
	public enum Type
	{
		Float,
		Vector,
		Color,
		Texture,
		GradientTexture,
        GlobalGradientTexture
	};

	[SerializeField] private Type type;
	[SerializeField] private string name;

	[SerializeField] private Texture texture;
	[SerializeField] private Vector4 vector;
	[SerializeField] private Color color;
	[SerializeField] private GradientSet gradientSet;


	public MaterialProperty () {}

	public MaterialProperty(string n, float t)
	{
		type = Type.Float;
		name = n;
		vector[0] = t;
	}

    /// <summary>
    /// Stores the gradient-set index as a float in vector[0]; Apply casts it back to pick a set
    /// from the baker's GradientSetsData.
    /// </summary>
    public MaterialProperty (string n, int g)
    {
        type = Type.GlobalGradientTexture;
        name = n;
        vector[0] = g;
    }

	public MaterialProperty(string n, Vector4 t)
	{
		type = Type.Vector;
		name = n;
		vector = t;
	}

	public MaterialProperty(string n, Color t)
	{
		type = Type.Color;
		name = n;
		color = t;
	}

	public MaterialProperty(string n, Texture t)
	{
		type = Type.Texture;
		name = n;
		texture = t;
	}
	public MaterialProperty(string n, GradientSet a_gradientSet, bool a_copy)
	{
		type = Type.GradientTexture;
		name = n;
		// With a_copy false, the property shares the caller's GradientSet instance.
		gradientSet = a_copy ? new GradientSet(a_gradientSet) : a_gradientSet;
	}

	public string Name 					{ get { return name; }}
	public Type PropertyType 				{ get { return type; }}
	public Vector4 Vector							{ get { return vector; } 		set { vector = value; }}
	public Color ColorValue							{ get { return color; } 		set { color = value; }}
	public Texture TextureValue				{ get { return texture; } 		set { texture = value; }}


	public override int GetHashCode()
	{
		switch(type)
		{
		case MaterialProperty.Type.Float:
			// Floats are scaled by 1000 and truncated, so 0.5 adds 500 and values closer than
			// 0.001 can hash alike.
			return name.GetHashCode() + (int)(vector[0] * 1000.0f);
		case MaterialProperty.Type.Color:
			return name.GetHashCode() + color.GetHashCode();
		case Type.Vector:
			return name.GetHashCode() + (int)(vector[0] * 1000.0f) + (int)(vector[1] * 1000.0f) +
				(int)(vector[2] * 1000.0f) + (int)(vector[3] * 1000.0f);
		case MaterialProperty.Type.Texture:
			return name.GetHashCode() + texture.name.GetHashCode();
		case MaterialProperty.Type.GradientTexture:
			return name.GetHashCode() + gradientSet.Name.GetHashCode();
        case MaterialProperty.Type.GlobalGradientTexture:
            return name.GetHashCode() + (int)vector[0];
		}

		return base.GetHashCode();
	}

	public void Apply(TextureBaker tb, Material m)
	{
		if (tb == null || m == null)
			return;

		// Properties the shader does not declare are ignored silently, as are calls with no baker
		// or material.
		if (m.HasProperty(name))
		{
			switch(type)
			{
			case Type.Float:
				m.SetFloat(name, vector.x);
				break;
			case Type.Color:
				m.SetColor(name, color);
				break;
			case Type.Vector:
				m.SetVector(name, vector);
				break;
			case Type.Texture:
				m.SetTexture(name, texture);
				break;
			case Type.GradientTexture:
				m.SetTexture(name, gradientSet.GetTexture(tb));
				break;
            case Type.GlobalGradientTexture:
                // The index in vector[0] selects a set from the baker's GradientSetsData, and that
                // set's GetTexture may be served from the baker's cache.
                m.SetTexture(name, tb.GradientSetsData.GetGradientSet((int)vector[0]).GetTexture(tb));
                break;
			}
		}
	}
}
