/*
 * Edits the user's city from the client: building levels, unit levels and obstacles, plus saving
 * and loading whole cities as JSON files in a levels folder and running test battles. Each change
 * method asks BuildingActions for a status. Only when doIt is true and the status is Success does
 * it store the city and send the same change through the editor tee; with doIt false nothing is
 * stored or sent and the status is just returned. FromJson replaces the city from a defender
 * description, stores it, uploads the whole serialised user and notifies the Mediator. Test builds
 * an attacker from the current city and starts a battle against the JSON defender, optionally with
 * clan units read from a text file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Common.Geometry;
using Common.Net;
using Common.Nexus;
using Common.Nexus.MiniJSON;
using Common.Objects;
using BelriNex.Common.Net;
using BelriNex.Common.Net.RPC;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using ResourceId = BelriNex.Model.Types.ResourceId;
using WeaponType = BelriNex.Model.Types.WeaponType;

namespace BelriNex.Client.Net
{
    public class EditorService : BaseService
    {
        private readonly ILogger _log;
        private readonly IEditor _editor;
        private readonly DataFolder _levels;

        internal EditorService(Mediator mediator, string dataFolder) : base(mediator)
        {
            _log = LogMaker.GetClassLogger(LogFactory, typeof(EditorService));
            // EditorTee combines an EditorLogger writing to CommandsLog and an EditorProxy on the
            // session addressed with ObjectId.None.
            _editor = new EditorTee(new EditorLogger(CommandsLog), new EditorProxy(Session, ObjectId.None));
            // If this fixed local folder exists it replaces the given dataFolder, so levels are
            // listed, saved and loaded under it instead.
            if (Directory.Exists("d:\\skyclash")) {
                dataFolder = "d:\\skyclash";
            }
            _levels = new DataFolder(Path.Combine(dataFolder, "levels"));
        }

        public IEnumerable<string> ListLevels()
        {
            return _levels.List();
        }

        public void Save()
        {
            // Saves under User.Name, which is the name LoadFromJson sets when a level is loaded.
            _levels.Save(User.Name, Json.Serialize(User.City.ToJson(), false));
        }

        public void Load(string name)
        {
            LoadFromJson(_levels.Load(name), name);
        }

        public void LoadFromJson(string json, string userName)
        {
            // A top-level JSON value that is not an object fails this cast.
            FromJson((Dictionary<string, object>)Json.Deserialize(json));
            // The name is changed only after FromJson has uploaded the city, so that upload
            // carries the user's name from before the load.
            User.ChangeName(userName);
        }

        public ChangeCityReply ChangeLevel(int index, int level, bool doIt = false)
        {
            ChangeCityReply status = BuildingActions.ChangeLevel(User, index, level, doIt);
            if (doIt)
            {
                if (status == ChangeCityReply.Success)
                {
                    // Local storage is updated before the server is told, and only on Success; the
                    // other change methods below follow the same order.
                    StoreCity();
                    _editor.ChangeLevel(index, level);
                }
                else
                {
                    _log.Error("Failed to change level {0}, {1}: {2}", index, level, status);
                }
            }
            return status;
        }

        public ChangeCityReply ChangeUnitLevel(WeaponType type, int id, int level, bool doIt)
        {
            ChangeCityReply status = BuildingActions.ChangeUnitLevel(User, type, id, level, doIt);
            if (doIt)
            {
                if (status == ChangeCityReply.Success)
                {
                    StoreCity();
                    _editor.ChangeUnitLevel(type, id, level);
                }
                else
                {
                    _log.Error("Failed to change unit level {0} {1}, {2}: {3}", type, id, level, status);
                }
            }
            return status;
        }

        public ChangeCityReply AddObstacle(ObstacleDescription description, FVector pos, Rotation rotation, bool doIt)
        {
            ChangeCityReply status = BuildingActions.AddObstacle(User, description, pos, rotation, doIt);
            if (doIt) {
                if (status == ChangeCityReply.Success)
                {
                    StoreCity();
                    _editor.AddObstacle(description.Id, pos, rotation);
                }
                else
                {
                    _log.Error("Failed to add obstacle {0}, {1}, {2}: {3}", description, pos, rotation, status);
                }
            }
            return status;
        }
        
        public ChangeCityReply MoveObstacle(int index, FVector pos, Rotation rotation, bool doIt)
        {
            ChangeCityReply status = BuildingActions.MoveObstacle(User, index, pos, rotation, doIt);
            if (doIt) {
                if (status == ChangeCityReply.Success)
                {
                    StoreCity();
                    _editor.MoveObstacle(index, pos, rotation);
                }
                else
                {
                    _log.Error("Failed to move obstacle {0}, {1}, {2}: {3}", index, pos, rotation, status);
                }
            }
            return status;
        }

        public void FromJson(Dictionary<string, object> root)
        {
            User.City.FromDefender(Defender.FromJson(root));
            StoreCity();
            ByteWriter bw = ThisThread.Writer();
            // Writes every block listed in User.Modified.Serialization into the writer, which is
            // then wrapped in a ByteView and uploaded in one call.
            BlockSerializationUtils.WriteAll(User.Modified.Serialization, User, bw);
            _editor.Upload(new ByteView(bw));
            // Listeners are told last, after the city is stored and uploaded.
            Mediator.UserUpdatedByEditor();
        }

        public void Test(Dictionary<string, object> root, bool pve, bool callListener = true)
        {
            var hqLevel = BuildingsUtils.HqLevel(User.City.Buildings);
            // The attacker uses the authed user id, the HQ level of the current buildings, weapons
            // made from buildings, weapons and research, and an array of the current clan units.
            var attacker = new Attacker
            {
                Id = Auth.User, HqLevel = hqLevel,
                Weapons = Attacker.MakeWeapons(User.City.Buildings, User.City.Weapons, User.City.Research, null, false),
                ClanUnits = User.City.Weapons.ClanUnits.ToArray()
            };
            Test(root, attacker, pve, callListener);
        }

        public void Test(Dictionary<string, object> root, Attacker attacker, bool pve, bool callListener = true)
        {
            Defender defender = Defender.FromJson(root);
            Config config = User.Config;
            // The defender's resources are filled from the building config before the battle
            // starts.
            defender.FillResources(config.Building);
            
            string[] lines = null;
            try {
                // Reads the clan unit file from the working directory first, then from a fixed
                // root path; a failure in either read is ignored and leaves lines null.
                lines = File.ReadAllLines("clanbunker.txt");
            } catch (Exception) {
                
            }

            try {
                if (lines == null) {
                    lines = File.ReadAllLines("c:\\clanbunker.txt");
                }
            } catch (Exception) {
                    
            }

            if (lines != null) {
                var units = new List<Weapon>();
                for (int i = 1; i <= 9; ++i) {
                    if (i > lines.Length) {
                        break;
                    }
                    string l = lines[i - 1].Trim();
                    if (string.IsNullOrEmpty(l)) {
                        continue;
                    }
                    string[] split = l.Split(' ');
                    units.Add(new Weapon(WeaponType.Unit, i, split.Length <= 1 ? 1 : int.Parse(split[1]), int.Parse(split[0])));
                }
                // Once the file has been read, its units replace the defender's clan units, even
                // if none were parsed.
                defender.ClanUnits = units.ToArray();
            }

            // The third argument is 1 for a PvE test and 0 otherwise.
            Battle.Test(attacker, defender, !pve ? 0 : 1, 0, FakeSetting.None, callListener);
        }
    }
}
