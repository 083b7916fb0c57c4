/*
 * Warms up each assigned ShaderVariantCollection in Awake, or whenever WarmUpAll is called.
 * Collections that already report isWarmedUp are skipped, and each name is logged either way.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Shaders
{
  public class ShaderVariantsWarmUp : MonoBehaviour
  {
    [Button("WarmUpAll","Warm-Up All Variants")] public bool warmUpAllBtn = false;
    [ShaderCollectionWithWarmUp()]
    public List<ShaderVariantCollection> shaderVariantCollections = new List<ShaderVariantCollection>();


    public void WarmUpAll ()
    {
      int count = shaderVariantCollections.Count;
      for (int i = 0; i < count; i++) {
        ShaderVariantCollection shaderVariantCollection = shaderVariantCollections [i];
        // Checking isWarmedUp first lets WarmUpAll run again, from Awake and later by hand,
        // without warming a collection twice.
        if (shaderVariantCollection.isWarmedUp) {
          Debug.Log ("Shader Collection is already Warmed-Up: " + shaderVariantCollection.name);
        } else {
          shaderVariantCollection.WarmUp ();
          Debug.Log ("Shader Collection Warmed-Up: " + shaderVariantCollection.name);
        }
      }
    }


    private void Awake ()
    {
      WarmUpAll ();
    }
  } // class
} // ns
