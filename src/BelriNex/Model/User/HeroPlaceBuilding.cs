/*
 * Building that holds one hero, packing the hero id and hero level into the single HeroId integer
 * and resolving the hero's unit description from config.
 */
using BelriNex.Model.Config;

namespace BelriNex.Model.User
{
    public class HeroPlaceBuilding : Building
    {
        public const int Range = 8;

        public HeroPlaceBuilding()
        {
        }

        public HeroPlaceLevel HeroPlaceLevelDescription
        {
            get { return (HeroPlaceLevel) LevelDescription;}
        }
        
        public override void Accept(IBuildingVisitor visitor)
        {
            visitor.Visit(this);
        }

        public int Hero { get { return HeroId & 0xff; } }
        public int HeroLevel { get { return HeroId >> 8; } }

        public void Set(int hero, int level)
        {
            // The hero id takes the low 8 bits and the level the bits above, e.g. hero 5 at level
            // 3 gives 773; ids must stay within 0 to 255 to read back unchanged.
            HeroId = hero + (level << 8);
            Modified();
        }

        public UnitDescription HeroUnit(Config.Config config)
        {
            return config.Unit[config.Hero[Hero].UnitDescription];
        }

        internal int HeroId;

        public override int ExtraBlock { get { return 2; } }
    }
}
