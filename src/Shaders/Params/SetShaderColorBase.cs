/*
 * Abstract setter that publishes one color, passed through ScaledRGB with ScaleIntensity, to a
 * global shader property named by the subclass. That property goes in the Awake set, and keywords
 * come from an overridable list, empty by default.
 */
using WELVALIO.Extensions;
using UnityEngine;

namespace Shaders.Params {
  public abstract class SetShaderColorBase : GlobalParamSetterBase {
    public Color Color = new Color(255f/255f, 255f/255f, 255f/255f);
    public float ScaleIntensity = 1;

    protected abstract string GetPropertyName(); 


    protected virtual string[] GetKeywordNames() {
      return new string[0];
    }


    protected override void LoadParams(out GlobalParam[] paramsAwake, out GlobalParam[] paramsUpdate, out string[] keywords) {
      string propName;

      propName = GetPropertyName();

      paramsAwake = new GlobalParam[] {
        GlobalParam.New(propName, GetColor),
      };

      paramsUpdate = new GlobalParam[0];
      keywords = GetKeywordNames();
    }


    Color GetColor() {
      return Color.ScaledRGB(ScaleIntensity);
    }
  } // class
} // ns
