/*
 * Grid config for one PVE map. It holds cells in rows, areas by id, sail speed drop steps and
 * named islands. Assigning Cells or Areas rebuilds derived lookups: works by id and the hidden
 * cell count, or the cell to area index and MaxAreaId. It also converts between grid vectors and
 * spreadsheet-style names such as "B3", with letters naming columns and row numbers counted from
 * the bottom.
 */
namespace BelriNex.Model.Config
{
    #region Usings

    using System;
    using System.Collections.Generic;

    using global::Common.Geometry;
    using global::Common.Nexus;

    #endregion

    public class PveMapConfig
    {
        /// <summary>
        /// Indexed as [row][column], which is [Y][X].
        /// </summary>
        private MapCell[][] _cells;
        private IDictionary<int, PveMapArea> _areas;
        /// <summary>
        /// Rebuilt from cell contents each time Cells is assigned.
        /// </summary>
        private readonly IDictionary<int, PveWork> _works = new Dictionary<int, PveWork>();
        public Vector Hq;
        public TimeSpan CollectInterval;
        public PveSpeedDrop[] SpeedDrop;
        public IDictionary<string, Vector[]> Islands;
        /// <summary>
        /// Rebuilt from area cell lists each time Areas is assigned.
        /// </summary>
        private readonly IDictionary<Vector, int> _cell2Area = new Dictionary<Vector, int>();

        /// <summary>
        /// The four orthogonal unit steps.
        /// </summary>
        public static readonly Vector[] Neighbors = new[]
        {
            new Vector( 1, 0 ),
            new Vector( 0, 1 ),
            new Vector( 0, -1 ),
            new Vector( -1, 0 )
        };

        public MapCell[][] Cells
        {
            get { return _cells; }
            // Assigning a new array rebuilds the works and HiddenCells, but changing elements in
            // place does not.
            set
            {
                _cells = value;
                UpdateCells();
            }
        }

        public IDictionary<int, PveMapArea> Areas
        {
            get { return _areas; }
            // Rebuilds the cell to area index. A cell listed in two areas makes the dictionary Add
            // throw.
            set
            {
                _areas = value;
                UpdateAreas();
            }
        }

        /// <summary>
        /// Largest area key, and never below 0.
        /// </summary>
        public int MaxAreaId { get; private set; }
        public int Rows { get { return Cells.Length; } }
        /// <summary>
        /// Reads only row 0, so rows are taken to share one length.
        /// </summary>
        public int Cols { get { return Cells[ 0 ].Length; } }

        /// <summary>
        /// Yields in row-major order, with keys as (column, row) vectors.
        /// </summary>
        public IEnumerable<KeyValuePair<Vector, PveCampaign>> Campaigns
        {
            get
            {
                for ( int j = 0; j != Cells.Length; ++j )
                {
                    for ( int i = 0; i != Cells[ j ].Length; ++i )
                    {
                        var p = Cells[ j ][ i ].Content as PveCampaign;
                        if ( p != null )
                            yield return new KeyValuePair<Vector, PveCampaign>( new Vector( i, j ), p );
                    }
                }
            }
        }

        /// <summary>
        /// Count of cells with a nonzero ExploreTime, set when Cells is assigned.
        /// </summary>
        public long HiddenCells { get; private set; }

        public bool InMap( int x, int y )
        {
            return x >= 0 && y >= 0 && x < Cols && y < Rows;
        }

        public bool InMap( Vector vector )
        {
            return vector.X >= 0 && vector.Y >= 0 && vector.X < Cols && vector.Y < Rows;
        }

        /// <summary>
        /// Y picks the row and X the column. There is no bounds check, so use InMap first.
        /// </summary>
        public MapCell GetCell( Vector pos )
        {
            return Cells[ pos.Y ][ pos.X ];
        }

        public TimeSpan CalcSailTime( Vector pos, int load )
        {
            // SpeedDrop must be sorted by Percent, and load must be at least its first Percent. A
            // load with no exact match falls back to the step below it. Example: steps at 0, 50
            // and 80 with load 60 give ~2, so index 1 is used.
            int i = Array.BinarySearch( SpeedDrop, 0, SpeedDrop.Length, new PveSpeedDrop() { Percent = load } );
            if ( i < 0 )
                i = ~i - 1;
            int percent = SpeedDrop[ i ].Value;
            // Scales sail time by 100 over the step's Value. Example: 10 min at Value 50 gives 20
            // min.
            return MathUtils.Div( MathUtils.Mul( GetCell( pos ).SailTime, 100 ), percent );
        }

        /// <summary>
        /// Letters form a base-26 column with no zero digit (A=1, Z=26, AA=27), and the digits
        /// after them give a row counted from the bottom. Example: "aa1" with 10 rows gives X 26, Y
        /// 9. A name with no digit throws.
        /// </summary>
        public static Vector ParseCell( int rows, string cell )
        {
            int col = 0;
            cell = cell.ToUpperInvariant();
            for ( int i = 0; i != cell.Length; ++i )
            {
                if ( Char.IsDigit( cell[ i ] ) )
                    return new Vector( col - 1, rows - Int32.Parse( cell.Substring( i ) ) );
                col = col * ( 'Z' - 'A' + 1 ) + ( cell[ i ] - 'A' + 1 );
            }
            throw new Exception( string.Format( "Invalid cell: {0}", cell ) );
        }

        public Vector ParseCell( string cell )
        {
            return ParseCell( Rows, cell );
        }

        /// <summary>
        /// Inverse of ParseCell. Example: X 26 gives 26%26 -&gt; 'A', then q=0 gives 'A', so "AA",
        /// followed by rows - Y.
        /// </summary>
        public static string RenderCell( int rows, Vector p )
        {
            int r = rows - p.Y;
            string c = string.Empty;
            for ( int q = p.X; q >= 0; q = q / ( 'Z' - 'A' + 1 ) - 1 )
            {
                c = (char)( 'A' + ( q % ( 'Z' - 'A' + 1 ) ) ) + c;
            }
            return c + r;
        }

        public string RenderCell( Vector p )
        {
            return RenderCell( Rows, p );
        }

        /// <summary>
        /// Returns -1 for a cell that belongs to no area.
        /// </summary>
        public int AreaByCell( Vector cell )
        {
            int r;
            return !_cell2Area.TryGetValue( cell, out r ) ? -1 : r;
        }

        /// <summary>
        /// A missing id throws by default and returns null only when mandatory is false.
        /// </summary>
        public PveWork Work( int id, bool mandatory = true )
        {
            PveWork r;
            if ( _works.TryGetValue( id, out r ) )
                return r;
            if ( mandatory )
                throw new Exception( string.Format( "No such work: {0}", id ) );
            return null;
        }

        /// <summary>
        /// Returns the first campaign in row-major order with that name, or null if none matches.
        /// </summary>
        public Vector? CampaignPoint( string name )
        {
            foreach ( var kvp in Campaigns )
            {
                if ( kvp.Value.Name == name )
                    return kvp.Key;
            }
            return null;
        }

        private void UpdateAreas()
        {
            int maxAreaId = 0;
            _cell2Area.Clear();
            foreach(var a in Areas)
            {
                maxAreaId = Math.Max( a.Key, maxAreaId );
                foreach(var c in a.Value.Cells)
                {
                    _cell2Area.Add( c, a.Key );
                }
            }
            MaxAreaId = maxAreaId;
        }

        private void UpdateCells()
        {
            int da = 0;
            _works.Clear();
            for(int j = 0; j != _cells.Length; ++j)
            {
                var row = _cells[j];
                for (int i = 0; i != row.Length; ++i )
                {
                    var c = row[i];
                    // Cells with zero ExploreTime are not counted as hidden.
                    if ( c.ExploreTime != TimeSpan.Zero )
                        ++da;
                    var w = c.Content as PveWork;
                    if(w != null)
                    {
                        // Two works with the same id make Add throw.
                        _works.Add( w.Id, w );
                    }
                }
            }
            HiddenCells = da;
        }
    }
}
