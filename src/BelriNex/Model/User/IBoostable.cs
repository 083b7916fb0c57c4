using BelriNex.Model.Config;
using System;

namespace BelriNex.Model.User {
    /// <summary>
    /// Boost returns nothing, so a failure surfaces only as the exception.
    /// </summary>
    public interface IBoostable {
        BoostConfig Config { get; }
        DateTime BoostStart { get; }
        DateTime BoostStop { get; }
        TimeSpan BoostLeft { get; }

        /// <summary> Boost this building or throw exception Boost is not available. </summary>
        void Boost();
    }
}
