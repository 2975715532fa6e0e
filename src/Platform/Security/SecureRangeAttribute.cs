/*
 * Unity PropertyAttribute holding a float Min and Max and a Constraints value, Both by default;
 * the setters are protected, so only subclasses can change them after construction.
 */
using UnityEngine;

namespace Platform.Security
{
    public class SecureRangeAttribute : PropertyAttribute
    {
		public enum Constraints
		{
			Both = 0,
			Minimum = 1,
			Maximum = 2
		}

	    public SecureRangeAttribute(float a_min, float a_max, Constraints a_constraint = Constraints.Both)
	    {
		    Constraint = a_constraint;
	        Min = a_min;
	        Max = a_max;
	    }

		public Constraints Constraint { get; protected set; }
		public float Min { get; protected set; }
		public float Max { get; protected set; }
    }

}
