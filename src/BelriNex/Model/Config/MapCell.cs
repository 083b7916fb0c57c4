/*
 * One grid cell of the map: sail and explore durations, an island flag and optional content.
 * ToString shows ExploreTime under the label ResearchTime and leaves out SailTime.
 */
namespace BelriNex.Model.Config
{
    #region Usings

    using System;

    #endregion

    public struct MapCell
    {
        public TimeSpan SailTime;
        public TimeSpan ExploreTime;
        public bool Isle;
        public ICellContent Content;

        public override string ToString()
        {
            return string.Format("{{ResearchTime: {0}, Isle: {1}, Content: {2}}}", ExploreTime, Isle, Content);
        }
    }
}
