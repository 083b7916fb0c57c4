/*
 * Pairs a weapon description id with a count; ToString yields, for example, {desc=3,count=10}.
 */
namespace BelriNex.Model.User
{
	public struct ProducedWeapon
	{
		public int DescriptionId;
		public int Count;

		public ProducedWeapon(int descriptionId, int count)
		{
			this.DescriptionId = descriptionId;
			this.Count = count;
		}

		public override string ToString()
		{
			return string.Format("{{desc={0},count={1}}}", DescriptionId, Count);
		}
	}
}
