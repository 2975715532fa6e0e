/*
 * Marker property attribute with no data, allowed several times on enums or fields, and inherited.
 */
using UnityEngine;
using System;

#region BitEnumAttribute

	[AttributeUsage(AttributeTargets.Enum | AttributeTargets.Field, AllowMultiple=true, Inherited=true)]
	public class BitEnumAttribute : PropertyAttribute {
		public BitEnumAttribute( ) {
		}
	}

#endregion
