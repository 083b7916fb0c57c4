using UnityEngine;

namespace MeshGenerate.LineRender {
  /// <summary>
  /// Base for line mesh components; subclasses supply points through LinePoints and the mode
  /// through GenerationMode.
  /// </summary>
  public class BaseMono : MonoBehaviour {
    [Space(10)]
    [Button("SaveToAsset", "Save Mesh to Asset")]
    public bool saveBtn;

    [Button("GenerateMesh", "Generate Mesh")]
    public bool genBtn;

    public bool NormalizeOffsetVectors = true;

    public UVsModes UVMode = UVsModes.StretchLine;

    public MeshGenerator.ExtraContent SecondaryU;

    public MeshGenerator.ExtraContent SecondaryV = MeshGenerator.ExtraContent.GraphValue;

    public bool GenerateStart;

    public bool GenerateEnd;

    public AnimationCurve SpecialValueGraph;


    [Space(10)]
    [Header("Vertex Colors")]
    public MeshGenerator.ColorsMode GenerateColorsMode = MeshGenerator.ColorsMode.SingleRamp;

    public Color ConstantColor = Color.white;

    public Gradient CombinedGradient;

    [Space(10)]
    public AnimationCurve ColorRampR;
    public AnimationCurve ColorRampG;
    public AnimationCurve ColorRampB;
    public AnimationCurve ColorRampA;

    [Space(10)]
    public bool AutoSaveMeshToAsset = true;

    public BaseMono() {}

    /// <summary>
    /// By default there are no points; override this to supply the line.
    /// </summary>
    public virtual Vector3[] LinePoints() {
      return new Vector3[0];
    }

    public virtual MeshGenerator.GenerationModes GenerationMode() {
      return MeshGenerator.GenerationModes.ForceContinious;
    }

    /// <summary>
    /// Every inspector setting is copied onto a new ObjectGenerator before Generate runs, so the
    /// generator uses the current values.
    /// </summary>
    public void GenerateMesh() {
      ObjectGenerator g = new ObjectGenerator(LinePoints(), gameObject);

      g.NormalizeOffsetVectors = NormalizeOffsetVectors;
      // Only StretchLine turns on stretched UVs; StretchEnds gives false.
      g.StretchUVs = UVMode == UVsModes.StretchLine;
      g.SecondaryU = SecondaryU;
      g.SecondaryV = SecondaryV;
      g.GenerateStart = GenerateStart;
      g.GenerateEnd = GenerateEnd;
      g.GenerationMode = GenerationMode();
      g.SpecialValueGraph = SpecialValueGraph;
      g.GenerateColorsMode = GenerateColorsMode;
      g.ConstantColor = ConstantColor;
      g.CombinedGradient = CombinedGradient;
      g.ColorRampR = ColorRampR;
      g.ColorRampG = ColorRampG;
      g.ColorRampB = ColorRampB;
      g.ColorRampA = ColorRampA;

      g.Generate();
    }

#if UNITY_EDITOR
    public void SaveToAsset() {
      SaveMeshToAsset_Comp.Save(GetComponent<MeshFilter>().sharedMesh, name);
    }
#endif

    public enum UVsModes {
      StretchEnds,
      StretchLine
    }
  }
}
