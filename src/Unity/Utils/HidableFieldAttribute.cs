/*
 * Field attribute that carries the name of another variable and an inverse flag, for a property
 * drawer to read from this PropertyAttribute.
 */
using System;
using UnityEngine;

namespace Unity.Utils
{
	[AttributeUsage (AttributeTargets.Field)]
	public class HidableFieldAttribute : PropertyAttribute
	{
        public readonly string VariableName;
        public readonly bool IsInverse;


        public HidableFieldAttribute(string variableName, bool inverse = false)
        {
            VariableName = variableName;
            IsInverse = inverse;
		}
	}
} // Namespace Unity.Utils
