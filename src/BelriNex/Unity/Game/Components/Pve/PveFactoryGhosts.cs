/*
 * Shows ghost factory models on PvE map cells and hides them again. The constructor indexes every
 * island's cells to that island's prefab config. SetFactory then adds or removes one ghost per
 * cell. AddFactory loads the prefab asynchronously through PveLinks and places it from the island
 * config or, when none fits, from values derived from the cell coordinates. A per-cell token in
 * _pending lets a late load callback tell whether its request still stands, so hiding or clearing
 * a cell before the load returns leaves no stray instance.
 */
using System.Collections.Generic;
using UnityEngine;
using Common.Geometry;
using BelriNex.Model.Pve;
using Vector = Common.Geometry.Vector;

namespace BelriNex.Unity.Game.Components.Pve
{
  public class PveFactoryGhosts
  {
    private readonly Transform _parent;
    private readonly Dictionary<Vector, PveConfigWithBundleList.PveMapOneIslandPrefabConfig> _config;
    /// <summary>
    /// Cells counted as shown; the value stays null while the prefab loads or when the load yields
    /// no GameObject.
    /// </summary>
    private readonly Dictionary<Vector, GameObject> _added;
    private readonly Dictionary<Vector, object> _pending = new Dictionary<Vector, object>();
    private readonly PveLinks _pveLinks;

    public PveFactoryGhosts(Transform parent)
    {
      _parent = parent;
      _added = new Dictionary<Vector, GameObject>(32);
      _config = new Dictionary<Vector, PveConfigWithBundleList.PveMapOneIslandPrefabConfig>(128);

      _pveLinks = Share.PrefabLinks.PveLinks;
      var islands = _pveLinks.GetAllIslands();

      foreach (var island in islands)
      {
        foreach (var cell in island.Coords)
        {
          // A cell listed by several islands keeps the config of the island enumerated last.
          _config[(Vector) cell] = island;
        }
      }
    }

    public void SetFactory(Vector pos, bool visible)
    {
      // Presence in _added decides the state, not a loaded instance, so repeated calls while a
      // load is pending start no second load.
      var added = _added.ContainsKey(pos);
      if (visible)
      {
        if (!added)
        {
          AddFactory(pos);
        }
      }
      else
      {
        if (added)
        {
          DelFactory(pos);
        }
      }
    }

    public void Clear()
    {
      foreach (var ghost in _added.Values)
      {
        UnityEngine.Object.Destroy(ghost);
      }
      _added.Clear();
      _pending.Clear();
    }

    private void AddFactory(Vector pos)
    {
      Vector3 factoryScale;
      Vector3 factoryPos;
      PveMapIsland.PveFactoryType factoryType;
      PveConfigWithBundleList.PveMapOneIslandPrefabConfig icfg;
      if (!_config.TryGetValue(pos, out icfg) || icfg.FactoryScale.sqrMagnitude < 0.00001f)
      {
        // With no usable config the type comes from the coordinates, e.g. cell (1, 2) gives 1 + (2
        // * 102 + 1) % 3 = 1 + 205 % 3 = 2.
        var iFactC = 1 + (pos.Y * 102 + pos.X) % 3;
        factoryType = (PveMapIsland.PveFactoryType) iFactC;
        factoryPos = ViewPve.CellCenter2View(new Vector(pos.X, pos.Y));
        factoryPos.y = -0.48f;
        factoryScale = new Vector3(0.95f, 0.95f, 0.95f);
      }
      else
      {
        factoryType = icfg.FactoryType;
        factoryPos = icfg.FactoryPos;
        factoryScale = icfg.FactoryScale;
      }
      // The cell is recorded before the load starts; a callback whose request was hidden, cleared
      // or replaced in the meantime is ignored.
      var token = new object();
      _pending[pos] = token;
      // The null entry marks the cell as added at once, so SetFactory sees it before the callback
      // runs.
      _added[pos] = null;
      _pveLinks.LoadPrefab(GetFactoryGhostsPrefabName(factoryType),
        (name, o) =>
        {
          object current;
          if (!_pending.TryGetValue(pos, out current) || current != token)
          {
            return;
          }
          _pending.Remove(pos);
          GameObject ghostFactory = null;
          var prefab = o as GameObject;
          if (prefab != null)
          {
            ghostFactory = UnityEngine.Object.Instantiate(prefab);

            var ghostTransform = ghostFactory.transform;
            ghostTransform.SetParent(_parent, false);
            ghostTransform.localScale = factoryScale;
            ghostTransform.position = factoryPos;
          }
          else if (Share.IsDebug)
          {
            Debug.LogWarning("Undefined ghost factory prefab for PveCampaign at " + pos + " type=" + factoryType);
          }
          // Stored even when null, so the cell still counts as added and SetFactory(pos, true)
          // will not retry the load.
          _added[pos] = ghostFactory;
        });
    }

    private string GetFactoryGhostsPrefabName(PveMapIsland.PveFactoryType factoryType)
    {
      // None maps to a null name; other types become "GhostFactory_" followed by the enum member
      // name.
      return factoryType == PveMapIsland.PveFactoryType.None ? null : "GhostFactory_" + factoryType;
    }

    private void DelFactory(Vector pos)
    {
      GameObject ghostFactory;
      _added.TryGetValue(pos, out ghostFactory);
      // Removing the _pending token as well makes a still-running load ignore its result.
      _added.Remove(pos);
      _pending.Remove(pos);
      if (ghostFactory != null)
      {
        UnityEngine.Object.Destroy(ghostFactory);
      }
    }
  }
}
