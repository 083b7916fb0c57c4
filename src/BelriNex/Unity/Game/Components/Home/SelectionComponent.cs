/*
 * Marks an object as selected by pushing a selection state into its model's highlight and lifting
 * the model by 0.01 on y. This runs again on each model swap and each state change. The component
 * remembers which model it lifted so the offset is applied once. Destroy unsubscribes, resets the
 * state to None and lowers the model.
 */
using BelriNex.Unity.Game.BuildingGameObject;
using UnityEngine;
using Unity.Utils;

namespace BelriNex.Unity.Game.Components.Home
{
  class SelectionComponent : IDestroyableComponent
  {
    readonly ObjectComponent _object;
    SelectionState _state;
    GameObject _movedModel;
    readonly Vector3 _moveModel = new Vector3(0f, 0.01f, 0f);

    public SelectionComponent(ObjectComponent highlightComponent, SelectionState state)
    {
      _object = highlightComponent;
      _object.ModelUpdated += OnModelUpdated;
      _state = state;
      OnModelUpdated();
    }

    public SelectionState State
    {
      get { return _state; }
      set
      {
        if (_state != value)
        {
          _state = value;
          OnModelUpdated();
        }
      }
    }

    /// <summary>
    /// Returns null when the container has no ObjectComponent or already holds a
    /// SelectionComponent. New components start in the Ok state.
    /// </summary>
    public static SelectionComponent Create(Container<IComponent> container)
    {
      if (container != null)
      {
        var o = container.Get<ObjectComponent>();
        if (o != null && container.Get<SelectionComponent>() == null)
          return new SelectionComponent(o, SelectionState.Ok);
      }
      return null;
    }

    /// <summary>
    /// Also called from the constructor, so a model present at creation is lifted and highlighted
    /// at once.
    /// </summary>
    void OnModelUpdated()
    {
      var m = _object.Model;
      if (m != null)
      {
        MoveModel(m, true);
        var hl = m.GetComponent<IBuildingHighlight>();
        if (hl != null)
          hl.State = State;
      }
    }

    /// <summary>
    /// Lifting the model that is already lifted does nothing. Otherwise any previously lifted model
    /// is lowered first, so after a swap the old model returns to place before the new one rises.
    /// Passing up = false only lowers.
    /// </summary>
    void MoveModel(GameObject model, bool up)
    {
      if (_movedModel == model)
      {
        if (up)
          return;
      }
      if (_movedModel != null)
      {
        _movedModel.transform.localPosition -= _moveModel;
        _movedModel = null;
      }
      if (model != null)
      {
        if (up)
        {
          _movedModel = model;
          _movedModel.transform.localPosition += _moveModel;
        }
      }
    }

    public void Destroy()
    {
      _object.ModelUpdated -= OnModelUpdated;
      // The setter still runs OnModelUpdated, which sends None to the highlight and keeps the
      // current model lifted. The next call then lowers it.
      State = SelectionState.None;
      MoveModel(_movedModel, false);
    }
  }
}
