using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

[AddComponentMenu("Mesh Generators/Save Mesh to Asset")]
public class SaveMeshToAsset_Comp : MonoBehaviour {
  public MeshFilter meshFilter;  
  public Mesh resultingAsset;  
  [Button("GenerateAsset", "Save mesh to asset")] public bool generateAssetBtn = false;
  public string assetName = "saved_mesh";

    
} // class
