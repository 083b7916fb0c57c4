/*
 * Map cell content marking a campaign by name. PveMapConfig finds campaigns by scanning for this
 * type.
 */
namespace BelriNex.Model.Config
{
    public class PveCampaign : ICellContent
    {
        public string Name;

        public PveCampaign( string name )
        {
            Name = name;
        }

        public void Accept( ICellContentVisitor visitor )
        {
            visitor.Visit( this );
        }
    }
}
