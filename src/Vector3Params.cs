/*
 * Serializable holder of three floats returned as a Vector3, or as a Vector4 whose fourth
 * component is lastComponent, 0 by default.
 */
using System;
using UnityEngine;

[Serializable]
public class Vector3Params
{
    public float one;
    public float two;
    public float three;

    public Vector3Params(float one, float two, float three) {
        this.one = one;
        this.two = two;
        this.three = three;
    }

    public Vector3 toVector3() {
        return new Vector3(one, two, three);
    }

    public Vector4 toVector4(float lastComponent = 0f) {
        return new Vector4(one, two, three, lastComponent);
    }
}            
