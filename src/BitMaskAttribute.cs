/*
 * Property attribute that carries a Type for a custom property drawer to use with the field it
 * marks.
 */
using UnityEngine;
using System;
 
public class BitMaskAttribute : PropertyAttribute {
    public Type propType;
    public BitMaskAttribute (Type aType) {
		propType = aType;
    }
}
