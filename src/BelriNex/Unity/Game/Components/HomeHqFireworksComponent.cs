/*
 * Finds the fireworks script under the current model and plays it on Show. The reference is
 * refreshed at construction and on every model update. Show does nothing while no script has been
 * found, and Destroy unsubscribes from model updates.
 */
using Unity.Utils;

namespace BelriNex.Unity.Game.Components
{
  public class HomeHqFireworksComponent : IDestroyableComponent
  {
    readonly global::Unity.Utils.ObjectComponent _modelComponent;
    HqFireworksScript _fireworks;

    public HomeHqFireworksComponent(global::Unity.Utils.ObjectComponent modelComponent)
    {
      _modelComponent = modelComponent;
      _modelComponent.ModelUpdated += OnModelUpdated;
      UpdateModel();
    }

    public void Show()
    {
      if (_fireworks != null)
        _fireworks.RunFireworks();
    }

    void UpdateModel()
    {
      if (_modelComponent.Model != null)
        _fireworks = _modelComponent.Model.GetComponentInChildren<HqFireworksScript>();
    }

    void OnModelUpdated()
    {
      UpdateModel();
    }

    public void Destroy()
    {
      if (_modelComponent != null)
        _modelComponent.ModelUpdated -= OnModelUpdated;
    }
  }
}
