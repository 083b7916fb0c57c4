using System.Collections.Generic;
using UnityEngine;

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
}
