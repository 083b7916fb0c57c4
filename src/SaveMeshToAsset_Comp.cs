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

#if UNITY_EDITOR
  public void GenerateAsset() {
    resultingAsset = Save(meshFilter.sharedMesh, assetName);
  }

  /// <summary>
  /// A copy of the mesh saved as the asset Assets/name.asset.
  /// </summary>
  public static Mesh Save(Mesh mesh, string name) {
    var asset = Instantiate(mesh);
    asset.name = name;
    AssetDatabase.CreateAsset(asset, "Assets/" + name + ".asset");
    return asset;
  }
#endif
} // class
