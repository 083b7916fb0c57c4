/*
 * Clan bunker building: it exposes its level description cast to ClanBunkerLevel, a constant range
 * and a resources field, and dispatches itself to visitors.
 */
using Common.Geometry;
using BelriNex.Model.Config;
using BelriNex.Model.Types;

namespace BelriNex.Model.User
{
    public class ClanBunkerBuilding : Building
    {
        public ClanBunkerBuilding()
        {
        }

        public ClanBunkerLevel ClanBunkerLevelDescription
        {
            get { return (ClanBunkerLevel) LevelDescription;}
        }
        
        public override void Accept(IBuildingVisitor visitor)
        {
            visitor.Visit(this);
        }

        public const int Range = 12;
        public Resources Resources;
    }
}
