using System.Collections.Generic;
using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

/// <summary>
/// Editor helper that gathers assets depending on sourceAssets into the dependent list.
/// </summary>
[AddComponentMenu("Assets/List Dependent")]
public class ListDependent : MonoBehaviour {
  public bool recursiveSearch;
  public List<UnityEngine.Object> sourceAssets;

  [Button("SetList", "Find Dependent", -1)]
  public bool doListBtn;

  [Space(10)]
  [ObjectWithSelectButton(false)]
  public List<UnityEngine.Object> dependent = new List<UnityEngine.Object>();

  /// <summary>
  /// Not serialized, because it is private and has no SerializeField.
  /// </summary>
  private List<string> srcAssetPaths;

#if UNITY_EDITOR
  public void SetList() {
    srcAssetPaths = sourceAssets.ConvertAll(a => AssetDatabase.GetAssetPath(a));
    dependent.Clear();
    foreach (var path in AssetDatabase.GetDependencies(srcAssetPaths.ToArray(), recursiveSearch))
      if (!srcAssetPaths.Contains(path))
        dependent.Add(AssetDatabase.LoadMainAssetAtPath(path));
  }
#endif
}
