/*
 * One map area: its generation config, the cells it covers and its monster ids. PveMapConfig
 * indexes areas by these cells.
 */
namespace BelriNex.Model.Config
{
    using global::Common.Geometry;
    using global::Common.Nexus;

    public class PveMapArea
    {
        public GenerationConfig Generation;
        public Vector[] Cells;
        public int[] Monsters;

        public override string ToString()
        {
            return string.Format( "{{Generation: {0}, Cells: {1}, Monsters: {2}}}", Generation, Output.Enumerable( Cells ),
                Output.Enumerable( Monsters ) );
        }
    }
}
