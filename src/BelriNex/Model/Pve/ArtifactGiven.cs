/*
 * PvE event recording which artifact piece was given. Visitors dispatch on it by type.
 */
namespace BelriNex.Model.Pve
{
	public struct ArtifactGiven : IPveEventContent
	{
	    public int Piece;

	    public ArtifactGiven(int piece)
	    {
	        Piece = piece;
	    }

	    public void Accept(IPveEventContentVisitor visitor)
		{
			visitor.Visit(this);
		}

		public override string ToString()
		{
			return string.Format("{{Piece: {0}}}", Piece);
		}	    
	}	
}
