using UnityEngine;

namespace Unity.Utils
{
    /// <summary>
    /// A part of a game object's logic kept in a Container; the scene finds parts by their interfaces.
    /// </summary>
    public interface IComponent
    {
    }

    public interface IUpdatableComponent : IComponent
    {
        void Update();
    }

    public interface IDestroyableComponent : IComponent
    {
        void Destroy();
    }

    public interface I3DModelComponent : IComponent
    {
        GameObject Root { get; }
        GameObject Model { get; }
        bool ModelVisible();
    }
}
