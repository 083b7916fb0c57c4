/*
 * Builds plain-text dumps of a user's city and of a PVE map for inspection. Render for a user
 * always writes one header line of profile fields. When full is set, it adds divider-headed
 * sections: resources against capacity, each weapon list with learned level and count per weapon,
 * clan weapons, and buildings with their remaining build time. With obstacles set, it also adds
 * obstacles and their workers' remaining time. Render for a map draws a character grid, one text
 * line per row with the highest row first, picking one symbol per cell by a fixed priority.
 */
using System.Text;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Pve;
using BelriNex.Model.Types;

namespace BelriNex.Model.User
{
  public static class UserUtils
  {
    /// <summary>
    /// Writes a section heading framed by five equals signs on each side and ends it with a
    /// newline.
    /// </summary>
    public static void AppendDiv(this StringBuilder sb, string title)
    {
      sb.Append("===== ").Append(title).Append(" =====\n");
    }

    public static string Render(this User user, bool full, bool obstacles)
    {
      StringBuilder sb = new StringBuilder();
      sb.AppendDiv("user: " + user.Name + ", rating: " + user.Rating + ", clan: " + user.Clan + ", rank: " + user.ClanRank + ", shield: " + user.Shield + ", country: " + user.Country + ", league: " + user.League + "/" + user.LeagueIndex + "/" + user.UnseenLeagueChange);

      // Without full, the result is only the header line.
      if (!full) return sb.ToString();

      StringBuilder resources = new StringBuilder();
      foreach (ResourceId id in Resources.All)
      {
        if (resources.Length > 0) resources.Append(", ");
        // Each entry reads "id: amount/capacity". The comma is added only once the builder holds
        // text, so the joined line has no leading separator.
        resources.Append(id).Append(": ").Append(user.City.Resources.Value[id]).Append("/").Append(user.City.Buildings.ResourceCapacity(id));
      }
      sb.AppendDiv(resources.ToString());
      foreach (WeaponList list in user.City.Weapons)
      {
        sb.AppendDiv(list.Type + ", weight: " + list.Weight + ", locked: " + list.Locked + ", capacity: " + user.City.Buildings.WeaponCapacity(list.Type));
        foreach (ProducedWeapon weapon in list)
        {
          IWeaponDescription description = user.Config.GetWeaponDescription(list.Type, weapon.DescriptionId);
          int level = user.City.Research.LearnedLevel(list.Type, weapon.DescriptionId);
          // The level printed is the learned research level for the id, because a produced entry
          // carries only id and count. Clan weapons below print their own stored level instead.
          sb.AppendFormat("    {0}[{1}]: {2}\n", description.Name, level, weapon.Count);
        }
      }
      sb.AppendDiv("clan weapons");
      foreach (Weapon weapon in user.City.Weapons.ClanUnits)
      {
        IWeaponDescription description = user.Config.GetWeaponDescription(weapon.Type, weapon.DescriptionId);
        sb.AppendFormat("    {0}[{1}]: {2}\n", description.Name, weapon.Level, weapon.Count);
      }
      sb.AppendDiv("buildings");
      BuildingDescription wallDescription = user.Config.Building[SpecialBuilding.Wall];
      foreach (Building building in user.City.Buildings)
      {
        // Buildings whose description is the wall building are listed only when obstacles is set.
        if (!obstacles && building.Description == wallDescription)
          continue;
        sb.AppendFormat("   {0}) {1}\n", building.Index, building);
        if (building.UnderConstruction)
          sb.AppendFormat("      {0}\n", BuildingUtils.BuildTimeLeft(building));
      }
      if (obstacles)
      {
        sb.AppendDiv("obstacles: " + Output.Enumerable(user.City.Obstacles.NextObstacle));
        int index = 0;
        foreach (Obstacle obstacle in user.City.Obstacles)
        {
          sb.AppendFormat("   {0}) {1}\n", index, obstacle);
          // The remaining time is printed only when the obstacle's parent has a worker for it,
          // meaning its removal is in progress.
          IWorker worker = obstacle.Parent.Workers.Find(obstacle);
          if (worker != null)
            sb.AppendFormat("      {0}\n", WorkerUtils.DurationLeft(worker));
          ++index;
        }
      }
      sb.AppendDiv("/city");
      return sb.ToString();
    }

    public static string Render(this PveMap map, PveConfig config, bool showHidden = false)
    {
      StringBuilder sb = new StringBuilder();
      // Rows run from Rows-1 down to 0, so the highest row is printed first; for example, Rows = 3
      // prints rows 2, 1, 0.
      for (int row = map.Rows; row-- > 0;)
      {
        for (int col = 0; col != map.Cols; ++col)
        {
          Vector cell = new Vector(col, row);
          char r;
          // Priority is: current position '@', return-path cells, path points, HQ, hidden cells,
          // and finally cell content.
          if (cell == map.Path.Position)
            r = '@';
          else
          {
            int retIndex = map.Path.Return.IndexOf(cell);
            if (retIndex >= 0)
              r = retIndex < map.Path.PointIndex ? 'r' : 'R';
            else
            {
              int ptIndex = map.Path.Points.IndexOf(cell);
              if (ptIndex >= 0)
                r = map.Path.Return.Count == 0 && ptIndex >= map.Path.PointIndex ? '*' : '+';
              else if (cell == map.ConfigMap.Hq)
                r = 'H';
              else if (!map.Revealed(cell) && !showHidden)
                r = !map.Explored(cell) ? 'X' : 'E';
              else
              {
                MapCell mapCell = map[cell];
                if (mapCell.Content is PveWork)
                  r = 'W';
                else if (mapCell.Content is PveNpc)
                  r = 'Q';
                else if (mapCell.Content is PveCampaign)
                  r = 'C';
                else if (mapCell.Isle)
                  r = 'I';
                else if (mapCell.Content is PveTreasure)
                  r = ((PveTreasure) mapCell.Content).Remote ? 'G' : 'T';
                else if (mapCell.Content is PveMine)
                {
                  PveMine mine = (PveMine) mapCell.Content;
                  // Mines show 'M' when the map reports them collectable and 'm' otherwise.
                  r = map.Collectable(mine.Id) ? 'M' : 'm';
                }
                else if (mapCell.Content is PveFight)
                  r = 'F';
                else
                  r = '.';
              }
            }
          }
          sb.Append(r);
        }
        sb.AppendLine();
      }
      return sb.ToString();
    }
  }
}
