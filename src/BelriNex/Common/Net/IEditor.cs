/*
 * Declares IEditor, void calls that change building and unit levels, place or move obstacles and
 * upload a ByteView; AddObstacle takes an id and MoveObstacle takes an index, each with an FVector
 * and a Rotation.
 */
using BelriNex.Model.Messages;
using Common.Nexus;
using Common.Geometry;
using BelriNex.Model.Config;
using BelriNex.Model.Types;

namespace BelriNex.Common.Net
{
    public interface IEditor
    {
        void ChangeLevel(int index, int level);
        void ChangeUnitLevel(WeaponType type, int id, int level);
        void AddObstacle(int id, FVector position, Rotation rotation);
        void MoveObstacle(int index, FVector position, Rotation rotation);
        void Upload(ByteView data);
    }
}
