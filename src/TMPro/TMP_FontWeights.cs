/*
 * Serializable pair of regular and italic font assets.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [System.Serializable]
    public struct TMP_FontWeights
    {
        public TMP_FontAsset regularTypeface;
        public TMP_FontAsset italicTypeface;
    }
}
