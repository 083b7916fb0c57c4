/*
 * Abstract setter that publishes a dark and a bright tint color to two global shader properties
 * named by the subclass. It puts them in the Awake parameter set, with no update params and no
 * keywords.
 */
using WELVALIO.Extensions;
using UnityEngine;

namespace Shaders.Params {
  public abstract class SetShaderBlackWhitePointBase : GlobalParamSetterBase {
    /// <summary>
    /// The dark default is black with zero alpha; the bright default is white, with alpha 1 from
    /// the three-argument Color constructor.
    /// </summary>
    public Color TintDarkTo = new Color(0f/255f, 0f/255f, 0f/255f, 0f);
    public Color TintBrightTo = new Color(255f/255f, 255f/255f, 255f/255f);
    public float ScaleIntensity = 1;

    protected abstract void GetPropertyName(out string darkProp, out string brightProp);


    protected override void LoadParams(out GlobalParam[] paramsAwake, out GlobalParam[] paramsUpdate, out string[] keywords) {
      string propDark;
      string propBright;

      GetPropertyName(out propDark, out propBright);

      // Getter methods are passed, not computed colors; each passes its tint through ScaledRGB
      // with ScaleIntensity.
      paramsAwake = new GlobalParam[] {
        GlobalParam.New(propDark, GetTintDarkColor),
        GlobalParam.New(propBright, GetTintBrightColor),
      };

      paramsUpdate = new GlobalParam[0];
      keywords = new string[0];
    }


    Color GetTintBrightColor() {
      return TintBrightTo.ScaledRGB(ScaleIntensity);
    }

    Color GetTintDarkColor() {
      return TintDarkTo.ScaledRGB(ScaleIntensity);
    }
  } // class
} // ns
