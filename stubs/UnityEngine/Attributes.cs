// Stand-in for the Unity engine: the editor and serialization attributes the game's classes carry (markers; RequireComponent is acted on by AddComponent).
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public abstract partial class PropertyAttribute : Attribute { }

	public sealed partial class SerializeField : Attribute { }

	public sealed partial class HideInInspector : Attribute { }

	public partial class TooltipAttribute : PropertyAttribute
	{
		/// <summary>
		/// Unity keeps this text in a public tooltip field, but this stub drops it. The Header,
		/// Range, Space, TextArea, AddComponentMenu and FormerlySerializedAs constructors below
		/// drop their arguments the same way.
		/// </summary>
		public TooltipAttribute(string tooltip) { }
	}

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public partial class HeaderAttribute : PropertyAttribute
	{
		public HeaderAttribute(string header) { }
	}

	public sealed partial class RangeAttribute : PropertyAttribute
	{
		public RangeAttribute(float min, float max) { }
	}

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public partial class SpaceAttribute : PropertyAttribute
	{
		public SpaceAttribute(float height) { }
	}

	public partial class TextAreaAttribute : PropertyAttribute
	{
		public TextAreaAttribute(int minLines, int maxLines) { }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public partial class RequireComponent : Attribute
	{
		internal readonly Type[] m_types;
		public RequireComponent(Type requiredComponent) { m_types = new[] { requiredComponent }; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_types = new[] { requiredComponent, requiredComponent2 }; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed partial class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName) { }
		public AddComponentMenu(string menuName, int order) { }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed partial class DisallowMultipleComponent : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed partial class ExecuteInEditMode : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed partial class CreateAssetMenuAttribute : Attribute
	{
		public string menuName { get; set; }
	}
}

namespace UnityEngine.Serialization
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public partial class FormerlySerializedAsAttribute : Attribute
	{
		public FormerlySerializedAsAttribute(string oldName) { }
	}
}
