/*
 * Asset holding the camera pose for the overview and, for each of three clan slots, a camera pose,
 * island positions and a center-island position. GetClanData maps index 0 to 2 onto the three
 * fields, throws for any other index, and never returns null.
 */
using System;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.ClanWar
{
    public class ConfigIslandPosition : ScriptableObject
    {
        public ClanData Clan1;
        public ClanData Clan2;
        public ClanData Clan3;

        public Vector3 Scale;

        public Vector3 CameraPosition;
        public Quaternion CameraRotation;

        public ClanData GetClanData(int clanIndex)
        {
            ClanData res;
            switch (clanIndex)
            {
                case 0:
                    res = Clan1;
                    break;
                case 1:
                    res = Clan2;
                    break;
                case 2:
                    res = Clan3;
                    break;
                default:
                    throw new Exception("Wrong clanIndex=" + clanIndex);
            }
            // A missing slot gets a new empty ClanData stored back into its field, so later calls
            // return the same instance; its IslandsPosition array is still null.
            if (res == null)
            {
                res = new ClanData();
                switch (clanIndex)
                {
                    case 0:
                        Clan1 = res;
                        break;
                    case 1:
                        Clan2 = res;
                        break;
                    case 2:
                        Clan3 = res;
                        break;
                }
            }
            return res;
        }

        [Serializable]
        public class ClanData
        {
            public Vector3 CameraPosition;
            public Quaternion CameraRotation;
            public Vector3[] IslandsPosition;
            public Vector3 CenterIslandPosition;
        }
    }
}
