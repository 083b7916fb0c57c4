/*
 * Describes one obstacle kind: what collecting it costs and how long that takes, its rewards, its
 * group and weight, and its footprint size. It plugs into the city object interface through
 * DescriptionId and Size.
 */
namespace BelriNex.Model.Config
{
    using System.Text;
    using global::Common.Geometry;
    using global::Common.Nexus;
    using BelriNex.Model.Types;

    public class ObstacleDescription : Description, ICityObjectDescription
    {
        public Cost CollectCost;
        public System.TimeSpan CollectTime;
        public ResourceId RewardResource;
        public int Group;
        public int Weight;

        public ObstacleReward[] Rewards;

        public FInt Width { get; set; }
        public FInt Height { get; set; }
        public int DescriptionId { get { return Id; } }
        /// <summary>
        /// A nonzero raw width marks the obstacle as fixed in position, so a zero width means it is
        /// not.
        /// </summary>
        public bool FixedPosition { get { return Width.RawValue != 0; } }

        public FSize Size( Rotation rotation )
        {
            // Width and height swap whenever the R90 bit is set in the rotation. Example: a 2x3
            // obstacle with that bit reports 3x2.
            return ( rotation & Rotation.R90 ) != 0 ? new FSize( Height, Width ) : new FSize( Width, Height );
        }

        protected override void AppendFields( StringBuilder sb )
        {
            base.AppendFields( sb );
            // Adds the obstacle fields after the base description fields, and writes the rewards
            // through Output.Enumerable.
            sb.Append( ",collect=" ).Append( CollectCost ).Append( "," ).Append( CollectTime ).Append( "),size=" )
                .Append( Width ).Append( "x" ).Append( Height )
                .Append(",group=").Append(Group)
                .Append(",weight=").Append(Weight)
                .Append("),reward=").Append(RewardResource).Append(",").Append(Output.Enumerable(Rewards));
        }
    }
}
