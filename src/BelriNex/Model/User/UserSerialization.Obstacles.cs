using Common.Nexus;

namespace BelriNex.Model.User
{
	public partial class UserSerialization
	{
		/// <summary>
		/// Writes what ReadObstacles reads at the latest version: the initial version, the
		/// obstacles, the next generation times and the tutorial-graves flag.
		/// </summary>
		public static bool WriteObstacles (BelriNex.Model.User.User user, int block, ByteWriter writer)
		{
			Obstacles obs = user.City.Obstacles;
			writer.Write7BitEncodedInt(obs.InitialVersion);
			writer.Write7BitEncodedInt(obs.Count);
			foreach (Obstacle obstacle in obs)
				writer.WriteObstacle(obstacle);
			writer.WriteArray(obs.NextObstacle, (w, d) => w.WriteDateTime(d));
			writer.WriteBool(obs.TutorialGravesAdded);
			return true;
		}
	}
}
