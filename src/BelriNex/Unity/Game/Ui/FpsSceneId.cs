/*
 * Scene ids: Home 0, Battle 1 and Pve 2.
 */
namespace BelriNex.Unity.Game.Ui {
    public enum FpsSceneId {
        Home,
        Battle,
        Pve
    }
}
