/*
 * Converts game configuration objects to and from a byte stream, one static read method and one
 * write method per model type. Each writer emits fields in the same order its reader consumes
 * them, so the two must change together. Nested data is built up by passing element readers and
 * writers to the array, list, enumerable, dictionary and pair helpers of ByteReader and
 * ByteWriter, while shared types go to the separate geometry, cost, resource, weapon,
 * quest-condition and cell-content Io classes. Each ConfigIo instance fills three type-keyed
 * delegate tables by reflection when it is constructed. GetRead, GetReadUpdate and GetWrite then
 * return a typed delegate from these tables, or null when the exact type has no entry.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Types;

namespace BelriNex.Common.Net.RPC
{
    /// <summary>
    /// Holds three lookup tables from a model type to its read or write method, plus the static
    /// methods those tables point to. The static methods can also be called directly and compose
    /// with each other without an instance.
    /// </summary>
    public sealed class ConfigIo : IIoProvider
    {
        /// <summary>
        /// Maps a type T to an Action&lt;ByteReader, T&gt; that overwrites the fields of an
        /// existing instance. It is filled by InitReadUpdate and read by GetReadUpdate. The value
        /// type is plain Delegate so one dictionary can hold delegates of different generic types;
        /// the getter casts them back.
        /// </summary>
        private Dictionary<Type, Delegate> _implReadUpdate;
        /// <summary>
        /// Maps a type T to a Func&lt;ByteReader, T&gt; that builds a new value from the stream. It
        /// is filled by InitRead and read by GetRead.
        /// </summary>
        private Dictionary<Type, Delegate> _implRead;
        /// <summary>
        /// Maps a type T to an Action&lt;ByteWriter, T&gt; that writes a value. It is filled by
        /// InitWrite and read by GetWrite, and it covers more types than the two reader tables.
        /// </summary>
        private Dictionary<Type, Delegate> _implWrite;

        /// <summary>
        /// Runs all reflection lookups at construction. A method name that does not exist makes
        /// GetMethod return null, and Delegate.CreateDelegate then throws, so a misspelled name
        /// fails here rather than on first use. A repeated type throws from Dictionary.Add. The
        /// three Init calls do not depend on one another.
        /// </summary>
        public ConfigIo()
        {
            InitReadUpdate();
            InitRead();
            InitWrite();
        }

        /// <summary>
        /// Reads three ints followed by two strings. The order must match WriteAchievementLevel
        /// exactly, because nothing in the stream marks field boundaries apart from what the reader
        /// consumes.
        /// </summary>
        public static AchievementLevel ReadAchievementLevel(ByteReader data)
        {
            return new AchievementLevel
            {
                Value = data.Read7BitEncodedInt(),
                Gems = data.Read7BitEncodedInt(),
                Exp = data.Read7BitEncodedInt(),
                GoogleId = data.ReadString(),
                GameCenterId = data.ReadString(),
            };
        }

        /// <summary>
        /// Wraps the array read as a one-argument function, so it can serve as the element reader
        /// for the outer array in ReadAchievementConfig.
        /// </summary>
        public static AchievementLevel[] ReadArrayAchievementLevel(ByteReader data)
        {
            return data.ReadArray(ReadAchievementLevel);
        }

        /// <summary>
        /// Achievements is an array of arrays. The outer ReadArray calls ReadArrayAchievementLevel
        /// once per element, and each of those calls reads a whole inner array of levels. This is
        /// the only field this reader sets on result.
        /// </summary>
        public static void ReadAchievementConfig(ByteReader data, AchievementConfig result)
        {
            result.Achievements = data.ReadArray(ReadArrayAchievementLevel);
        }

        /// <summary>
        /// Mirrors ReadAchievementLevel: the three ints go first, then the two strings.
        /// </summary>
        public static void WriteAchievementLevel(ByteWriter data, AchievementLevel value)
        {
            data.Write7BitEncodedInt(value.Value);
            data.Write7BitEncodedInt(value.Gems);
            data.Write7BitEncodedInt(value.Exp);
            data.WriteString(value.GoogleId);
            data.WriteString(value.GameCenterId);
        }

        /// <summary>
        /// Registered in the write table under AchievementLevel[], so
        /// GetWrite&lt;AchievementLevel[]&gt;() returns this method.
        /// </summary>
        public static void WriteArrayAchievementLevel(ByteWriter data, AchievementLevel[] value)
        {
            data.WriteArray(value, WriteAchievementLevel);
        }

        /// <summary>
        /// Writes the jagged array back in the same outer-then-inner shape that
        /// ReadAchievementConfig expects.
        /// </summary>
        public static void WriteAchievementConfig(ByteWriter data, AchievementConfig value)
        {
            data.WriteArray(value.Achievements, WriteArrayAchievementLevel);
        }

        /// <summary>
        /// Forwards to BuildingDescriptionIo. It exists so the reader has a local static method
        /// group with a ByteReader-only signature that can be passed to ReadArray.
        /// </summary>
        public static BuildingDescription ReadBuildingDescription(ByteReader data)
        {
            return BuildingDescriptionIo.ReadBuildingDescription(data);
        }

        /// <summary>
        /// Reads the TimeSpan first and the price second. WriteImmediateCost uses the same order.
        /// </summary>
        public static ImmediateCost ReadImmediateCost(ByteReader data)
        {
            return new ImmediateCost
            {
                Time = data.ReadTimeSpan(),
                Price = data.Read7BitEncodedInt()
            };
        }

        /// <summary>
        /// Reads nine fields in a fixed order that WriteBuildingConfig repeats. ImmediateCosts and
        /// ImmediateCostsSail share one element reader, so if their order were swapped on only one
        /// side, the values would silently trade places instead of causing a read error.
        /// </summary>
        public static void ReadBuildingConfig(ByteReader data, BuildingConfig result)
        {
            result.Descriptions = data.ReadArray(ReadBuildingDescription);
            // CitySize and, later, ClanBunkerPosition go through the geometry Io helpers, so their
            // byte layout is defined there and not in this file.
            result.CitySize = FSizeIo.ReadFSize(data);
            result.InitialResources = ResourcesIo.ReadResources(data);
            result.ImmediateCosts = data.ReadArray(ReadImmediateCost);
            result.ImmediateCostsSail = data.ReadArray(ReadImmediateCost);
            // ImmediateMultipliers and BuilderCosts are int arrays read with ReadInt32SWithLen,
            // not through ReadArray with an element reader; the writer pairs them with
            // WriteInt32SWithLen.
            result.ImmediateMultipliers = data.ReadInt32SWithLen();
            result.BuilderCosts = data.ReadInt32SWithLen();
            result.ClanBunkerPosition = FVectorIo.ReadFVector(data);
            result.Editor = data.ReadBool();
        }

        public static void WriteBuildingDescription(ByteWriter data, BuildingDescription value)
        {
            BuildingDescriptionIo.WriteBuildingDescription(data, value);
        }

        public static void WriteImmediateCost(ByteWriter data, ImmediateCost value)
        {
            data.WriteTimeSpan(value.Time);
            data.Write7BitEncodedInt(value.Price);
        }

        /// <summary>
        /// Writes the nine BuildingConfig fields in the same order ReadBuildingConfig reads them.
        /// </summary>
        public static void WriteBuildingConfig(ByteWriter data, BuildingConfig value)
        {
            data.WriteArray(value.Descriptions, WriteBuildingDescription);
            FSizeIo.WriteFSize(data, value.CitySize);
            ResourcesIo.WriteResources(data, value.InitialResources);
            data.WriteArray(value.ImmediateCosts, WriteImmediateCost);
            data.WriteArray(value.ImmediateCostsSail, WriteImmediateCost);
            data.WriteInt32SWithLen(value.ImmediateMultipliers);
            data.WriteInt32SWithLen(value.BuilderCosts);
            FVectorIo.WriteFVector(data, value.ClanBunkerPosition);
            data.WriteBool(value.Editor);
        }

        /// <summary>
        /// This overload builds and returns a new CampaignLevel. It is used as the element reader
        /// in ReadCampaign and is registered in the read table. Its body repeats the fill overload
        /// below, so the two must be edited together.
        /// </summary>
        public static CampaignLevel ReadCampaignLevel(ByteReader data)
        {
            var result = new CampaignLevel();
            result.Id = data.Read7BitEncodedInt();
            result.Name = data.ReadString();
            result.Defender = DefenderIo.ReadDefender(data);
            result.Resources = ResourcesIo.ReadResources(data);
            result.Parents = data.ReadInt32SWithLen();
            return result;
        }

        /// <summary>
        /// This overload fills an existing CampaignLevel. AddReadUpdate finds it because it asks
        /// GetMethod for the parameter list (ByteReader, CampaignLevel). Only the five listed
        /// fields are overwritten.
        /// </summary>
        public static void ReadCampaignLevel(ByteReader data, CampaignLevel result)
        {
            result.Id = data.Read7BitEncodedInt();
            result.Name = data.ReadString();
            result.Defender = DefenderIo.ReadDefender(data);
            result.Resources = ResourcesIo.ReadResources(data);
            result.Parents = data.ReadInt32SWithLen();
        }

        /// <summary>
        /// Campaign puts its Levels array first and its Id and Name last, which is the reverse of
        /// CampaignLevel, where Id comes first. Each reader and writer pair has to be checked on
        /// its own.
        /// </summary>
        public static Campaign ReadCampaign(ByteReader data)
        {
            var result = new Campaign();
            // The method group ReadCampaignLevel binds to the overload that takes only a
            // ByteReader and returns a value, because that is the shape an array element reader
            // needs.
            result.Levels = data.ReadArray(ReadCampaignLevel);
            result.RequireQuests = data.ReadInt32SWithLen();
            result.HqId = data.Read7BitEncodedInt();
            result.Id = data.Read7BitEncodedInt();
            result.Name = data.ReadString();
            return result;
        }

        /// <summary>
        /// Fill overload for Campaign. It replaces Levels with a newly read array and does not
        /// update the existing CampaignLevel objects in place.
        /// </summary>
        public static void ReadCampaign(ByteReader data, Campaign result)
        {
            result.Levels = data.ReadArray(ReadCampaignLevel);
            result.RequireQuests = data.ReadInt32SWithLen();
            result.HqId = data.Read7BitEncodedInt();
            result.Id = data.Read7BitEncodedInt();
            result.Name = data.ReadString();
        }

        /// <summary>
        /// Descriptions is read as an array of campaigns, each one built by the returning overload
        /// of ReadCampaign.
        /// </summary>
        public static void ReadCampaignConfig(ByteReader data, CampaignConfig result)
        {
            result.Descriptions = data.ReadArray(ReadCampaign);
        }

        /// <summary>
        /// Writes the CampaignLevel fields in the order both ReadCampaignLevel overloads read them:
        /// id, name, defender, resources, parents.
        /// </summary>
        public static void WriteCampaignLevel(ByteWriter data, CampaignLevel value)
        {
            data.Write7BitEncodedInt(value.Id);
            data.WriteString(value.Name);
            DefenderIo.WriteDefender(data, value.Defender);
            ResourcesIo.WriteResources(data, value.Resources);
            data.WriteInt32SWithLen(value.Parents);
        }

        /// <summary>
        /// Writes the Levels array first and the Id and Name last, matching ReadCampaign.
        /// </summary>
        public static void WriteCampaign(ByteWriter data, Campaign value)
        {
            data.WriteArray(value.Levels, WriteCampaignLevel);
            data.WriteInt32SWithLen(value.RequireQuests);
            data.Write7BitEncodedInt(value.HqId);
            data.Write7BitEncodedInt(value.Id);
            data.WriteString(value.Name);
        }

        public static void WriteCampaignConfig(ByteWriter data, CampaignConfig value)
        {
            data.WriteArray(value.Descriptions, WriteCampaign);
        }

        /// <summary>
        /// Turns the ByteReader instance call into a static method with a ByteReader parameter, so
        /// it can be passed as a key or value reader to ReadKeyValuePair and ReadDictionary.
        /// </summary>
        public static string ReadString(ByteReader data)
        {
            return data.ReadString();
        }

        /// <summary>
        /// Reads one string pair, using ReadString for both the key and the value. It is the
        /// element reader for MiscConfig.NameSumAward.
        /// </summary>
        public static KeyValuePair<string, string> ReadKeyValuePairStringString(ByteReader data)
        {
            return data.ReadKeyValuePair(ReadString, ReadString);
        }

        /// <summary>
        /// Reads eight fields: a Cost through CostIo, an array of string pairs, four ints, a bool,
        /// and an int array. WriteMiscConfig must keep the same sequence.
        /// </summary>
        public static void ReadMiscConfig(ByteReader data, MiscConfig result)
        {
            result.ClanCost = CostIo.ReadCost(data);
            result.NameSumAward = data.ReadArray(ReadKeyValuePairStringString);
            result.AdSkipSeconds = data.Read7BitEncodedInt();
            result.AdGems = data.Read7BitEncodedInt();
            result.ClanReserveImmediateCost = data.Read7BitEncodedInt();
            result.ClanGifts = data.Read7BitEncodedInt();
            result.ShowInviteMobile = data.ReadBool();
            result.RichCountries = data.ReadInt32SWithLen();
        }

        /// <summary>
        /// Static counterpart to ReadString. It is registered in the write table under string and
        /// is used as the key writer for string-keyed dictionaries.
        /// </summary>
        public static void WriteString(ByteWriter data, string value)
        {
            data.WriteString(value);
        }

        /// <summary>
        /// Writes a string pair with WriteString for both parts, matching
        /// ReadKeyValuePairStringString.
        /// </summary>
        public static void WriteKeyValuePairStringString(ByteWriter data, KeyValuePair<string, string> value)
        {
            data.WriteKeyValuePair(value, WriteString, WriteString);
        }

        /// <summary>
        /// Mirrors ReadMiscConfig field for field.
        /// </summary>
        public static void WriteMiscConfig(ByteWriter data, MiscConfig value)
        {
            CostIo.WriteCost(data, value.ClanCost);
            data.WriteArray(value.NameSumAward, WriteKeyValuePairStringString);
            data.Write7BitEncodedInt(value.AdSkipSeconds);
            data.Write7BitEncodedInt(value.AdGems);
            data.Write7BitEncodedInt(value.ClanReserveImmediateCost);
            data.Write7BitEncodedInt(value.ClanGifts);
            data.WriteBool(value.ShowInviteMobile);
            data.WriteInt32SWithLen(value.RichCountries);
        }

        /// <summary>
        /// Reads three ints in the order count, probability, hq level.
        /// </summary>
        public static ObstacleReward ReadObstacleReward(ByteReader data)
        {
            return new ObstacleReward
            {
                Count = data.Read7BitEncodedInt(),
                Probability = data.Read7BitEncodedInt(),
                HqLevel = data.Read7BitEncodedInt()
            };
        }

        /// <summary>
        /// RewardResource is sent as an int and cast to ResourceId. A C# enum cast does not check
        /// the value, so numbers with no named member pass through unchanged. Id and Name are read
        /// last, after the reward array.
        /// </summary>
        public static ObstacleDescription ReadObstacleDescription(ByteReader data)
        {
            var result = new ObstacleDescription();
            result.Width = FIntIo.ReadFInt(data);
            result.Height = FIntIo.ReadFInt(data);
            result.CollectCost = CostIo.ReadCost(data);
            result.CollectTime = data.ReadTimeSpan();
            result.RewardResource = (ResourceId)data.Read7BitEncodedInt();
            result.Group = data.Read7BitEncodedInt();
            result.Weight = data.Read7BitEncodedInt();
            result.Rewards = data.ReadArray(ReadObstacleReward);
            result.Id = data.Read7BitEncodedInt();
            result.Name = data.ReadString();
            return result;
        }

        /// <summary>
        /// Fill overload, registered in the read-update table. It overwrites the same ten fields
        /// that the returning overload sets.
        /// </summary>
        public static void ReadObstacleDescription(ByteReader data, ObstacleDescription result)
        {
            result.Width = FIntIo.ReadFInt(data);
            result.Height = FIntIo.ReadFInt(data);
            result.CollectCost = CostIo.ReadCost(data);
            result.CollectTime = data.ReadTimeSpan();
            result.RewardResource = (ResourceId)data.Read7BitEncodedInt();
            result.Group = data.Read7BitEncodedInt();
            result.Weight = data.Read7BitEncodedInt();
            result.Rewards = data.ReadArray(ReadObstacleReward);
            result.Id = data.Read7BitEncodedInt();
            result.Name = data.ReadString();
        }

        /// <summary>
        /// Reads three TimeSpans and then an int. This layout is reused both inside
        /// ObstacleGroupConfig and inside PveMapArea.
        /// </summary>
        public static GenerationConfig ReadGenerationConfig(ByteReader data)
        {
            return new GenerationConfig
            {
                Min = data.ReadTimeSpan(),
                Max = data.ReadTimeSpan(),
                Inc = data.ReadTimeSpan(),
                Total = data.Read7BitEncodedInt()
            };
        }

        /// <summary>
        /// All of the nested GenerationConfig is consumed before Initial is read, because the
        /// object initializer evaluates its members in source order.
        /// </summary>
        public static ObstacleGroupConfig ReadObstacleGroupConfig(ByteReader data)
        {
            return new ObstacleGroupConfig
            {
                Generation = ReadGenerationConfig(data),
                Initial = data.Read7BitEncodedInt()
            };
        }

        /// <summary>
        /// Reads Description as a plain int, then a position through FVectorIo, then Importance as
        /// an int cast to ObstacleImportance.
        /// </summary>
        public static InitialObstacle ReadInitialObstacle(ByteReader data)
        {
            return new InitialObstacle
            {
                Description = data.Read7BitEncodedInt(),
                Position = FVectorIo.ReadFVector(data),
                Importance = (ObstacleImportance)data.Read7BitEncodedInt()
            };
        }

        /// <summary>
        /// InitialObstaclesVersion sits between the Groups array and the InitialObstacles array, so
        /// moving it on one side only would misread both arrays.
        /// </summary>
        public static void ReadObstacleConfig(ByteReader data, ObstacleConfig result)
        {
            result.Descriptions = data.ReadArray(ReadObstacleDescription);
            result.Groups = data.ReadArray(ReadObstacleGroupConfig);
            result.InitialObstaclesVersion = data.Read7BitEncodedInt();
            result.InitialObstacles = data.ReadArray(ReadInitialObstacle);
        }

        /// <summary>
        /// Mirrors ReadObstacleReward: count, probability, hq level.
        /// </summary>
        public static void WriteObstacleReward(ByteWriter data, ObstacleReward value)
        {
            data.Write7BitEncodedInt(value.Count);
            data.Write7BitEncodedInt(value.Probability);
            data.Write7BitEncodedInt(value.HqLevel);
        }

        /// <summary>
        /// Casts RewardResource back to int, which is the inverse of the cast made when reading, so
        /// enum values round-trip unchanged.
        /// </summary>
        public static void WriteObstacleDescription(ByteWriter data, ObstacleDescription value)
        {
            FIntIo.WriteFInt(data, value.Width);
            FIntIo.WriteFInt(data, value.Height);
            CostIo.WriteCost(data, value.CollectCost);
            data.WriteTimeSpan(value.CollectTime);
            data.Write7BitEncodedInt((int)value.RewardResource);
            data.Write7BitEncodedInt(value.Group);
            data.Write7BitEncodedInt(value.Weight);
            data.WriteArray(value.Rewards, WriteObstacleReward);
            data.Write7BitEncodedInt(value.Id);
            data.WriteString(value.Name);
        }

        /// <summary>
        /// Writes the three TimeSpans and then Total, matching ReadGenerationConfig.
        /// </summary>
        public static void WriteGenerationConfig(ByteWriter data, GenerationConfig value)
        {
            data.WriteTimeSpan(value.Min);
            data.WriteTimeSpan(value.Max);
            data.WriteTimeSpan(value.Inc);
            data.Write7BitEncodedInt(value.Total);
        }

        /// <summary>
        /// Writes the nested GenerationConfig in full before Initial, as ReadObstacleGroupConfig
        /// expects.
        /// </summary>
        public static void WriteObstacleGroupConfig(ByteWriter data, ObstacleGroupConfig value)
        {
            WriteGenerationConfig(data, value.Generation);
            data.Write7BitEncodedInt(value.Initial);
        }

        /// <summary>
        /// Writes the description int, the position and the importance cast to int, mirroring
        /// ReadInitialObstacle.
        /// </summary>
        public static void WriteInitialObstacle(ByteWriter data, InitialObstacle value)
        {
            data.Write7BitEncodedInt(value.Description);
            FVectorIo.WriteFVector(data, value.Position);
            data.Write7BitEncodedInt((int)value.Importance);
        }

        /// <summary>
        /// Writes the four ObstacleConfig fields with the version int between the two arrays.
        /// </summary>
        public static void WriteObstacleConfig(ByteWriter data, ObstacleConfig value)
        {
            data.WriteArray(value.Descriptions, WriteObstacleDescription);
            data.WriteArray(value.Groups, WriteObstacleGroupConfig);
            data.Write7BitEncodedInt(value.InitialObstaclesVersion);
            data.WriteArray(value.InitialObstacles, WriteInitialObstacle);
        }

        /// <summary>
        /// Forwards to VectorIo so a local method group can be used as an element reader, as for
        /// quest points and PvE cells.
        /// </summary>
        public static Vector ReadVector(ByteReader data)
        {
            return VectorIo.ReadVector(data);
        }

        /// <summary>
        /// Reads three strings followed by the int Dark. This returning overload is used by
        /// ReadList in ReadDialog.
        /// </summary>
        public static DialogItem ReadDialogItem(ByteReader data)
        {
            var result = new DialogItem();
            result.Npc = data.ReadString();
            result.Text = data.ReadString();
            result.StatId = data.ReadString();
            result.Dark = data.Read7BitEncodedInt();
            return result;
        }

        /// <summary>
        /// Fill overload for DialogItem, registered in the read-update table.
        /// </summary>
        public static void ReadDialogItem(ByteReader data, DialogItem result)
        {
            result.Npc = data.ReadString();
            result.Text = data.ReadString();
            result.StatId = data.ReadString();
            result.Dark = data.Read7BitEncodedInt();
        }

        /// <summary>
        /// Starts from default(Dialog), sets Items, and returns the value. Items is the only member
        /// taken from the stream; any other members keep their default. It uses ReadList rather
        /// than ReadArray, and WriteDialog pairs with it through WriteList.
        /// </summary>
        public static Dialog ReadDialog(ByteReader data)
        {
            Dialog result;
            result = default(Dialog);
            result.Items = data.ReadList(ReadDialogItem);
            return result;
        }

        /// <summary>
        /// Reads fourteen fields. The four condition fields go through QuestConditionIo, and the
        /// Points array sits between StartCondition and StartAction. The three dialogs are read
        /// with ReadDialog at fixed positions, and Id and Name come last.
        /// </summary>
        public static Quest ReadQuest(ByteReader data)
        {
            var result = new Quest();
            result.StartCondition = QuestConditionIo.ReadIQuestCondition(data);
            result.Points = data.ReadArray(ReadVector);
            result.StartAction = QuestConditionIo.ReadIQuestCondition(data);
            result.FinishAction = QuestConditionIo.ReadIQuestCondition(data);
            result.CompleteCondition = QuestConditionIo.ReadIQuestCondition(data);
            result.Icon = data.ReadString();
            result.StartDialogue = ReadDialog(data);
            result.EndDialogue = ReadDialog(data);
            result.Reward = ResourcesIo.ReadResources(data);
            // RewardType travels as an int and is cast without a range check, like the other enum
            // fields in this file.
            result.RewardType = (RewardType)data.Read7BitEncodedInt();
            result.ExtraDialog = ReadDialog(data);
            result.ExtraData = data.ReadString();
            result.Id = data.Read7BitEncodedInt();
            result.Name = data.ReadString();
            return result;
        }

        /// <summary>
        /// Fill overload for Quest. It assigns each field anew, including new dialog values and a
        /// new Points array.
        /// </summary>
        public static void ReadQuest(ByteReader data, Quest result)
        {
            result.StartCondition = QuestConditionIo.ReadIQuestCondition(data);
            result.Points = data.ReadArray(ReadVector);
            result.StartAction = QuestConditionIo.ReadIQuestCondition(data);
            result.FinishAction = QuestConditionIo.ReadIQuestCondition(data);
            result.CompleteCondition = QuestConditionIo.ReadIQuestCondition(data);
            result.Icon = data.ReadString();
            result.StartDialogue = ReadDialog(data);
            result.EndDialogue = ReadDialog(data);
            result.Reward = ResourcesIo.ReadResources(data);
            result.RewardType = (RewardType)data.Read7BitEncodedInt();
            result.ExtraDialog = ReadDialog(data);
            result.ExtraData = data.ReadString();
            result.Id = data.Read7BitEncodedInt();
            result.Name = data.ReadString();
        }

        /// <summary>
        /// Reads the quests array, then TutorialVersion.
        /// </summary>
        public static void ReadQuestConfig(ByteReader data, QuestConfig result)
        {
            result.Quests = data.ReadArray(ReadQuest);
            result.TutorialVersion = data.Read7BitEncodedInt();
        }

        /// <summary>
        /// Static wrapper around VectorIo, registered under Vector in the write table and used as
        /// an array element writer.
        /// </summary>
        public static void WriteVector(ByteWriter data, Vector value)
        {
            VectorIo.WriteVector(data, value);
        }

        /// <summary>
        /// Mirrors ReadDialogItem: three strings, then Dark.
        /// </summary>
        public static void WriteDialogItem(ByteWriter data, DialogItem value)
        {
            data.WriteString(value.Npc);
            data.WriteString(value.Text);
            data.WriteString(value.StatId);
            data.Write7BitEncodedInt(value.Dark);
        }

        /// <summary>
        /// Writes Items with WriteList to match the ReadList call in ReadDialog.
        /// </summary>
        public static void WriteDialog(ByteWriter data, Dialog value)
        {
            data.WriteList(value.Items, WriteDialogItem);
        }

        /// <summary>
        /// Writes the fourteen Quest fields in the order both ReadQuest overloads read them.
        /// Inserting a field in one place means changing the writer and both readers.
        /// </summary>
        public static void WriteQuest(ByteWriter data, Quest value)
        {
            QuestConditionIo.WriteIQuestCondition(data, value.StartCondition);
            data.WriteArray(value.Points, WriteVector);
            QuestConditionIo.WriteIQuestCondition(data, value.StartAction);
            QuestConditionIo.WriteIQuestCondition(data, value.FinishAction);
            QuestConditionIo.WriteIQuestCondition(data, value.CompleteCondition);
            data.WriteString(value.Icon);
            WriteDialog(data, value.StartDialogue);
            WriteDialog(data, value.EndDialogue);
            ResourcesIo.WriteResources(data, value.Reward);
            data.Write7BitEncodedInt((int)value.RewardType);
            WriteDialog(data, value.ExtraDialog);
            data.WriteString(value.ExtraData);
            data.Write7BitEncodedInt(value.Id);
            data.WriteString(value.Name);
        }

        /// <summary>
        /// Writes the quests array, then TutorialVersion.
        /// </summary>
        public static void WriteQuestConfig(ByteWriter data, QuestConfig value)
        {
            data.WriteArray(value.Quests, WriteQuest);
            data.Write7BitEncodedInt(value.TutorialVersion);
        }

        /// <summary>
        /// Reads two TimeSpans, then the Isle bool, then Content. The cell content goes through
        /// CellContentIo, which decides its concrete type and layout.
        /// </summary>
        public static MapCell ReadMapCell(ByteReader data)
        {
            return new MapCell
            {
                SailTime = data.ReadTimeSpan(),
                ExploreTime = data.ReadTimeSpan(),
                Isle = data.ReadBool(),
                Content = CellContentIo.ReadICellContent(data)
            };
        }

        /// <summary>
        /// Reads one row of map cells. It serves as the element reader that makes
        /// PveMapConfig.Cells a jagged MapCell array.
        /// </summary>
        public static MapCell[] ReadArrayMapCell(ByteReader data)
        {
            return data.ReadArray(ReadMapCell);
        }

        /// <summary>
        /// Static wrapper around Read7BitEncodedInt. It is used as the key reader for int-keyed
        /// dictionaries and for both parts of int pairs.
        /// </summary>
        public static int ReadInt32(ByteReader data)
        {
            return data.Read7BitEncodedInt();
        }

        /// <summary>
        /// Reads a GenerationConfig, then an array of cell vectors, then the Monsters int array.
        /// </summary>
        public static PveMapArea ReadPveMapArea(ByteReader data)
        {
            var result = new PveMapArea();
            result.Generation = ReadGenerationConfig(data);
            result.Cells = data.ReadArray(ReadVector);
            result.Monsters = data.ReadInt32SWithLen();
            return result;
        }

        /// <summary>
        /// Fill overload for PveMapArea; it replaces Generation, Cells and Monsters.
        /// </summary>
        public static void ReadPveMapArea(ByteReader data, PveMapArea result)
        {
            result.Generation = ReadGenerationConfig(data);
            result.Cells = data.ReadArray(ReadVector);
            result.Monsters = data.ReadInt32SWithLen();
        }

        /// <summary>
        /// Reads the percent first and the value second.
        /// </summary>
        public static PveSpeedDrop ReadPveSpeedDrop(ByteReader data)
        {
            return new PveSpeedDrop
            {
                Percent = data.Read7BitEncodedInt(),
                Value = data.Read7BitEncodedInt()
            };
        }

        /// <summary>
        /// Wraps the vector array read as a one-argument function, which the Islands dictionary
        /// needs as its value reader.
        /// </summary>
        public static Vector[] ReadArrayVector(ByteReader data)
        {
            return data.ReadArray(ReadVector);
        }

        /// <summary>
        /// Reads six fields: a jagged cell grid, an int-keyed dictionary of areas, the Hq vector, a
        /// TimeSpan, the speed-drop array, and a string-keyed dictionary of vector arrays. Hq is
        /// read directly through VectorIo, which is the same reader that ReadVector forwards to.
        /// </summary>
        public static PveMapConfig ReadPveMapConfig(ByteReader data)
        {
            var result = new PveMapConfig();
            result.Cells = data.ReadArray(ReadArrayMapCell);
            result.Areas = data.ReadDictionary(ReadInt32, ReadPveMapArea);
            result.Hq = VectorIo.ReadVector(data);
            result.CollectInterval = data.ReadTimeSpan();
            result.SpeedDrop = data.ReadArray(ReadPveSpeedDrop);
            result.Islands = data.ReadDictionary(ReadString, ReadArrayVector);
            return result;
        }

        /// <summary>
        /// Fill overload for PveMapConfig. It assigns new collections to every field rather than
        /// merging into the existing ones.
        /// </summary>
        public static void ReadPveMapConfig(ByteReader data, PveMapConfig result)
        {
            result.Cells = data.ReadArray(ReadArrayMapCell);
            result.Areas = data.ReadDictionary(ReadInt32, ReadPveMapArea);
            result.Hq = VectorIo.ReadVector(data);
            result.CollectInterval = data.ReadTimeSpan();
            result.SpeedDrop = data.ReadArray(ReadPveSpeedDrop);
            result.Islands = data.ReadDictionary(ReadString, ReadArrayVector);
        }

        /// <summary>
        /// Reads six fields. Here Id and Name come first, unlike the description types, where they
        /// come last.
        /// </summary>
        public static PveMonster ReadPveMonster(ByteReader data)
        {
            var result = new PveMonster();
            result.Id = data.Read7BitEncodedInt();
            result.Name = data.ReadString();
            result.Power = data.Read7BitEncodedInt();
            result.FightTime = data.ReadTimeSpan();
            result.Vulnerability = data.ReadInt32SWithLen();
            result.Reward = ResourcesIo.ReadResources(data);
            return result;
        }

        /// <summary>
        /// Fill overload for PveMonster, overwriting the same six fields.
        /// </summary>
        public static void ReadPveMonster(ByteReader data, PveMonster result)
        {
            result.Id = data.Read7BitEncodedInt();
            result.Name = data.ReadString();
            result.Power = data.Read7BitEncodedInt();
            result.FightTime = data.ReadTimeSpan();
            result.Vulnerability = data.ReadInt32SWithLen();
            result.Reward = ResourcesIo.ReadResources(data);
        }

        /// <summary>
        /// Reads an int pair with ReadInt32 for both parts. It is the element reader for
        /// RewardCount and both clan-war reward arrays.
        /// </summary>
        public static KeyValuePair<int, int> ReadKeyValuePairInt32Int32(ByteReader data)
        {
            return data.ReadKeyValuePair(ReadInt32, ReadInt32);
        }

        /// <summary>
        /// Reads the monsters array, three multiplier ints and a RewardCount array of int pairs.
        /// </summary>
        public static PveMonsterConfig ReadPveMonsterConfig(ByteReader data)
        {
            var result = new PveMonsterConfig();
            result.Monsters = data.ReadArray(ReadPveMonster);
            result.VulnerabilityMultiplier = data.Read7BitEncodedInt();
            result.LoseMultiplier = data.Read7BitEncodedInt();
            result.VulnerabilityLoseMultiplier = data.Read7BitEncodedInt();
            result.RewardCount = data.ReadArray(ReadKeyValuePairInt32Int32);
            return result;
        }

        /// <summary>
        /// Fill overload for PveMonsterConfig.
        /// </summary>
        public static void ReadPveMonsterConfig(ByteReader data, PveMonsterConfig result)
        {
            result.Monsters = data.ReadArray(ReadPveMonster);
            result.VulnerabilityMultiplier = data.Read7BitEncodedInt();
            result.LoseMultiplier = data.Read7BitEncodedInt();
            result.VulnerabilityLoseMultiplier = data.Read7BitEncodedInt();
            result.RewardCount = data.ReadArray(ReadKeyValuePairInt32Int32);
        }

        /// <summary>
        /// Map1 and Map2 share one layout and are read one after the other, followed by the monster
        /// config. All three use the returning overloads, so even through the read-update path each
        /// nested object is replaced with a new one rather than filled in place.
        /// </summary>
        public static void ReadPveConfig(ByteReader data, PveConfig result)
        {
            result.Map1 = ReadPveMapConfig(data);
            result.Map2 = ReadPveMapConfig(data);
            result.Monsters = ReadPveMonsterConfig(data);
        }

        /// <summary>
        /// Mirrors ReadMapCell, with Content written by CellContentIo.
        /// </summary>
        public static void WriteMapCell(ByteWriter data, MapCell value)
        {
            data.WriteTimeSpan(value.SailTime);
            data.WriteTimeSpan(value.ExploreTime);
            data.WriteBool(value.Isle);
            CellContentIo.WriteICellContent(data, value.Content);
        }

        /// <summary>
        /// Writes one row of cells. It is registered under MapCell[] and used as the outer element
        /// writer for the grid.
        /// </summary>
        public static void WriteArrayMapCell(ByteWriter data, MapCell[] value)
        {
            data.WriteArray(value, WriteMapCell);
        }

        /// <summary>
        /// Static wrapper registered under int in the write table. It writes a single int in the
        /// same encoding ReadInt32 reads.
        /// </summary>
        public static void WriteInt32(ByteWriter data, int value)
        {
            data.Write7BitEncodedInt(value);
        }

        /// <summary>
        /// Writes Generation, Cells and Monsters in the order ReadPveMapArea reads them.
        /// </summary>
        public static void WritePveMapArea(ByteWriter data, PveMapArea value)
        {
            WriteGenerationConfig(data, value.Generation);
            data.WriteArray(value.Cells, WriteVector);
            data.WriteInt32SWithLen(value.Monsters);
        }

        /// <summary>
        /// Mirrors ReadPveSpeedDrop: percent, then value.
        /// </summary>
        public static void WritePveSpeedDrop(ByteWriter data, PveSpeedDrop value)
        {
            data.Write7BitEncodedInt(value.Percent);
            data.Write7BitEncodedInt(value.Value);
        }

        /// <summary>
        /// Registered under Vector[], and used as the value writer for the Islands dictionary.
        /// </summary>
        public static void WriteArrayVector(ByteWriter data, Vector[] value)
        {
            data.WriteArray(value, WriteVector);
        }

        /// <summary>
        /// Writes the six PveMapConfig fields in reader order, with Hq written directly through
        /// VectorIo.
        /// </summary>
        public static void WritePveMapConfig(ByteWriter data, PveMapConfig value)
        {
            data.WriteArray(value.Cells, WriteArrayMapCell);
            data.WriteDictionary(value.Areas, WriteInt32, WritePveMapArea);
            VectorIo.WriteVector(data, value.Hq);
            data.WriteTimeSpan(value.CollectInterval);
            data.WriteArray(value.SpeedDrop, WritePveSpeedDrop);
            data.WriteDictionary(value.Islands, WriteString, WriteArrayVector);
        }

        /// <summary>
        /// Mirrors ReadPveMonster: Id and Name first, Reward last.
        /// </summary>
        public static void WritePveMonster(ByteWriter data, PveMonster value)
        {
            data.Write7BitEncodedInt(value.Id);
            data.WriteString(value.Name);
            data.Write7BitEncodedInt(value.Power);
            data.WriteTimeSpan(value.FightTime);
            data.WriteInt32SWithLen(value.Vulnerability);
            ResourcesIo.WriteResources(data, value.Reward);
        }

        /// <summary>
        /// Writes an int pair with WriteInt32 for both parts.
        /// </summary>
        public static void WriteKeyValuePairInt32Int32(ByteWriter data, KeyValuePair<int, int> value)
        {
            data.WriteKeyValuePair(value, WriteInt32, WriteInt32);
        }

        /// <summary>
        /// Mirrors ReadPveMonsterConfig.
        /// </summary>
        public static void WritePveMonsterConfig(ByteWriter data, PveMonsterConfig value)
        {
            data.WriteArray(value.Monsters, WritePveMonster);
            data.Write7BitEncodedInt(value.VulnerabilityMultiplier);
            data.Write7BitEncodedInt(value.LoseMultiplier);
            data.Write7BitEncodedInt(value.VulnerabilityLoseMultiplier);
            data.WriteArray(value.RewardCount, WriteKeyValuePairInt32Int32);
        }

        /// <summary>
        /// Writes Map1, Map2 and Monsters in the order ReadPveConfig reads them.
        /// </summary>
        public static void WritePveConfig(ByteWriter data, PveConfig value)
        {
            WritePveMapConfig(data, value.Map1);
            WritePveMapConfig(data, value.Map2);
            WritePveMonsterConfig(data, value.Monsters);
        }

        /// <summary>
        /// Reads six ints in a fixed order; WriteLootCap uses the same order.
        /// </summary>
        public static LootCap ReadLootCap(ByteReader data)
        {
            return new LootCap
            {
                StoragePercent = data.Read7BitEncodedInt(),
                Limit = data.Read7BitEncodedInt(),
                RichAttacker = data.Read7BitEncodedInt(),
                RichDefender = data.Read7BitEncodedInt(),
                MaxVictim = data.Read7BitEncodedInt(),
                MulVictim = data.Read7BitEncodedInt()
            };
        }

        /// <summary>
        /// Forwards to CostIo so it can be used as the element reader for RaidConfig.AttackCosts.
        /// </summary>
        public static Cost ReadCost(ByteReader data)
        {
            return CostIo.ReadCost(data);
        }

        /// <summary>
        /// Reads Destroyed as an int, followed by two TimeSpans.
        /// </summary>
        public static ShieldTiming ReadShieldTiming(ByteReader data)
        {
            return new ShieldTiming
            {
                Destroyed = data.Read7BitEncodedInt(),
                Duration = data.ReadTimeSpan(),
                DurationLo = data.ReadTimeSpan()
            };
        }

        /// <summary>
        /// Reads the name string, then min, max and reward ints.
        /// </summary>
        public static LeagueInfo ReadLeagueInfo(ByteReader data)
        {
            return new LeagueInfo
            {
                Name = data.ReadString(),
                Min = data.Read7BitEncodedInt(),
                Max = data.Read7BitEncodedInt(),
                Reward = data.Read7BitEncodedInt()
            };
        }

        /// <summary>
        /// Reads three ints: damage, hq, rating.
        /// </summary>
        public static RatingGain ReadRatingGain(ByteReader data)
        {
            return new RatingGain
            {
                Damage = data.Read7BitEncodedInt(),
                Hq = data.Read7BitEncodedInt(),
                Rating = data.Read7BitEncodedInt()
            };
        }

        /// <summary>
        /// Static wrapper so TimeSpan can serve as the key reader for ShopConfig.Shield and as both
        /// parts of a TimeSpan pair.
        /// </summary>
        public static TimeSpan ReadTimeSpan(ByteReader data)
        {
            return data.ReadTimeSpan();
        }

        /// <summary>
        /// Element reader for RaidConfig.FakeDefenceIntervals; both parts are TimeSpans.
        /// </summary>
        public static KeyValuePair<TimeSpan, TimeSpan> ReadKeyValuePairTimeSpanTimeSpan(ByteReader data)
        {
            return data.ReadKeyValuePair(ReadTimeSpan, ReadTimeSpan);
        }

        /// <summary>
        /// Reads the id, then two int arrays, Units and Counts.
        /// </summary>
        public static BotArmy ReadBotArmy(ByteReader data)
        {
            var result = new BotArmy();
            result.Id = data.Read7BitEncodedInt();
            result.Units = data.ReadInt32SWithLen();
            result.Counts = data.ReadInt32SWithLen();
            return result;
        }

        /// <summary>
        /// Fill overload for BotArmy.
        /// </summary>
        public static void ReadBotArmy(ByteReader data, BotArmy result)
        {
            result.Id = data.Read7BitEncodedInt();
            result.Units = data.ReadInt32SWithLen();
            result.Counts = data.ReadInt32SWithLen();
        }

        /// <summary>
        /// Forwards to WeaponIo so it can be the element reader for RoboWave.Army.
        /// </summary>
        public static Weapon ReadWeapon(ByteReader data)
        {
            return WeaponIo.ReadWeapon(data);
        }

        /// <summary>
        /// Reads the id, the reward, an array of weapons and three dialogs, which come in the order
        /// start, success, fail.
        /// </summary>
        public static RoboWave ReadRoboWave(ByteReader data)
        {
            var result = new RoboWave();
            result.Id = data.Read7BitEncodedInt();
            result.Reward = ResourcesIo.ReadResources(data);
            result.Army = data.ReadArray(ReadWeapon);
            result.StartDialog = ReadDialog(data);
            result.SuccessDialog = ReadDialog(data);
            result.FailDialog = ReadDialog(data);
            return result;
        }

        /// <summary>
        /// Fill overload for RoboWave.
        /// </summary>
        public static void ReadRoboWave(ByteReader data, RoboWave result)
        {
            result.Id = data.Read7BitEncodedInt();
            result.Reward = ResourcesIo.ReadResources(data);
            result.Army = data.ReadArray(ReadWeapon);
            result.StartDialog = ReadDialog(data);
            result.SuccessDialog = ReadDialog(data);
            result.FailDialog = ReadDialog(data);
        }

        /// <summary>
        /// Wraps ReadInt32SWithLen as a one-argument reader. RaidConfig uses it as the element
        /// reader for four jagged int-array fields, and ShopConfig uses it as a dictionary value
        /// reader.
        /// </summary>
        public static int[] ReadArrayInt32(ByteReader data)
        {
            return data.ReadInt32SWithLen();
        }

        /// <summary>
        /// Reads twenty-two fields in a fixed sequence, and WriteRaidConfig must keep the same
        /// order. Several neighbouring fields share a type, so a mismatch can shift values without
        /// any read error.
        /// </summary>
        public static void ReadRaidConfig(ByteReader data, RaidConfig result)
        {
            result.LootCaps = data.ReadArray(ReadLootCap);
            result.MineLootCap = data.Read7BitEncodedInt();
            result.AttackCosts = data.ReadArray(ReadCost);
            result.ShieldTimings = data.ReadArray(ReadShieldTiming);
            result.LootMultiplierBase = data.Read7BitEncodedInt();
            result.LootMultipliers = data.ReadInt32SWithLen();
            result.Leagues = data.ReadArray(ReadLeagueInfo);
            result.RatingGain = ReadRatingGain(data);
            // RevengeMultiplier is the only field in this file read with ReadFloat;
            // WriteRaidConfig writes it with WriteFloat.
            result.RevengeMultiplier = data.ReadFloat();
            result.RichPush = data.Read7BitEncodedInt();
            result.RichSkip = data.Read7BitEncodedInt();
            result.RichAccept = data.Read7BitEncodedInt();
            result.RichUpgrade = data.Read7BitEncodedInt();
            result.FakeDefenceIntervals = data.ReadArray(ReadKeyValuePairTimeSpanTimeSpan);
            result.BotArmies = data.ReadArray(ReadBotArmy);
            result.RoboWaves = data.ReadArray(ReadRoboWave);
            // These four jagged int arrays use the same element reader and are told apart only by
            // position: destroyer weight, destroyer index, stealer weight, stealer index.
            result.DestroyerArmyWeight = data.ReadArray(ReadArrayInt32);
            result.DestroyerArmyIndex = data.ReadArray(ReadArrayInt32);
            result.StealerArmyWeight = data.ReadArray(ReadArrayInt32);
            result.StealerArmyIndex = data.ReadArray(ReadArrayInt32);
            // Two arrays of int pairs read back to back, reward points first and rewards second.
            result.ClanWarRewardPoints = data.ReadArray(ReadKeyValuePairInt32Int32);
            result.ClanWarReward = data.ReadArray(ReadKeyValuePairInt32Int32);
        }

        /// <summary>
        /// Mirrors ReadLootCap's six ints in the same order.
        /// </summary>
        public static void WriteLootCap(ByteWriter data, LootCap value)
        {
            data.Write7BitEncodedInt(value.StoragePercent);
            data.Write7BitEncodedInt(value.Limit);
            data.Write7BitEncodedInt(value.RichAttacker);
            data.Write7BitEncodedInt(value.RichDefender);
            data.Write7BitEncodedInt(value.MaxVictim);
            data.Write7BitEncodedInt(value.MulVictim);
        }

        /// <summary>
        /// Static wrapper around CostIo, registered under Cost in the write table.
        /// </summary>
        public static void WriteCost(ByteWriter data, Cost value)
        {
            CostIo.WriteCost(data, value);
        }

        /// <summary>
        /// Mirrors ReadShieldTiming: the int, then both TimeSpans.
        /// </summary>
        public static void WriteShieldTiming(ByteWriter data, ShieldTiming value)
        {
            data.Write7BitEncodedInt(value.Destroyed);
            data.WriteTimeSpan(value.Duration);
            data.WriteTimeSpan(value.DurationLo);
        }

        /// <summary>
        /// Mirrors ReadLeagueInfo: name, then three ints.
        /// </summary>
        public static void WriteLeagueInfo(ByteWriter data, LeagueInfo value)
        {
            data.WriteString(value.Name);
            data.Write7BitEncodedInt(value.Min);
            data.Write7BitEncodedInt(value.Max);
            data.Write7BitEncodedInt(value.Reward);
        }

        /// <summary>
        /// Mirrors ReadRatingGain.
        /// </summary>
        public static void WriteRatingGain(ByteWriter data, RatingGain value)
        {
            data.Write7BitEncodedInt(value.Damage);
            data.Write7BitEncodedInt(value.Hq);
            data.Write7BitEncodedInt(value.Rating);
        }

        /// <summary>
        /// Static wrapper registered under TimeSpan, used for dictionary keys and pair parts.
        /// </summary>
        public static void WriteTimeSpan(ByteWriter data, TimeSpan value)
        {
            data.WriteTimeSpan(value);
        }

        /// <summary>
        /// Writes a TimeSpan pair with WriteTimeSpan for both parts.
        /// </summary>
        public static void WriteKeyValuePairTimeSpanTimeSpan(ByteWriter data, KeyValuePair<TimeSpan, TimeSpan> value)
        {
            data.WriteKeyValuePair(value, WriteTimeSpan, WriteTimeSpan);
        }

        /// <summary>
        /// Mirrors ReadBotArmy: the id, then Units, then Counts.
        /// </summary>
        public static void WriteBotArmy(ByteWriter data, BotArmy value)
        {
            data.Write7BitEncodedInt(value.Id);
            data.WriteInt32SWithLen(value.Units);
            data.WriteInt32SWithLen(value.Counts);
        }

        /// <summary>
        /// Static wrapper around WeaponIo, registered under Weapon.
        /// </summary>
        public static void WriteWeapon(ByteWriter data, Weapon value)
        {
            WeaponIo.WriteWeapon(data, value);
        }

        /// <summary>
        /// Mirrors ReadRoboWave, including the start, success, fail order of the dialogs.
        /// </summary>
        public static void WriteRoboWave(ByteWriter data, RoboWave value)
        {
            data.Write7BitEncodedInt(value.Id);
            ResourcesIo.WriteResources(data, value.Reward);
            data.WriteArray(value.Army, WriteWeapon);
            WriteDialog(data, value.StartDialog);
            WriteDialog(data, value.SuccessDialog);
            WriteDialog(data, value.FailDialog);
        }

        /// <summary>
        /// Registered under int[]. It writes with WriteInt32SWithLen so that ReadArrayInt32 can
        /// read the result.
        /// </summary>
        public static void WriteArrayInt32(ByteWriter data, int[] value)
        {
            data.WriteInt32SWithLen(value);
        }

        /// <summary>
        /// Writes the twenty-two RaidConfig fields in exactly the order ReadRaidConfig reads them.
        /// </summary>
        public static void WriteRaidConfig(ByteWriter data, RaidConfig value)
        {
            data.WriteArray(value.LootCaps, WriteLootCap);
            data.Write7BitEncodedInt(value.MineLootCap);
            data.WriteArray(value.AttackCosts, WriteCost);
            data.WriteArray(value.ShieldTimings, WriteShieldTiming);
            data.Write7BitEncodedInt(value.LootMultiplierBase);
            data.WriteInt32SWithLen(value.LootMultipliers);
            data.WriteArray(value.Leagues, WriteLeagueInfo);
            WriteRatingGain(data, value.RatingGain);
            data.WriteFloat(value.RevengeMultiplier);
            data.Write7BitEncodedInt(value.RichPush);
            data.Write7BitEncodedInt(value.RichSkip);
            data.Write7BitEncodedInt(value.RichAccept);
            data.Write7BitEncodedInt(value.RichUpgrade);
            data.WriteArray(value.FakeDefenceIntervals, WriteKeyValuePairTimeSpanTimeSpan);
            data.WriteArray(value.BotArmies, WriteBotArmy);
            data.WriteArray(value.RoboWaves, WriteRoboWave);
            data.WriteArray(value.DestroyerArmyWeight, WriteArrayInt32);
            data.WriteArray(value.DestroyerArmyIndex, WriteArrayInt32);
            data.WriteArray(value.StealerArmyWeight, WriteArrayInt32);
            data.WriteArray(value.StealerArmyIndex, WriteArrayInt32);
            data.WriteArray(value.ClanWarRewardPoints, WriteKeyValuePairInt32Int32);
            data.WriteArray(value.ClanWarReward, WriteKeyValuePairInt32Int32);
        }

        /// <summary>
        /// Reads the required laboratory level, then a Cost through CostIo, then the research time.
        /// </summary>
        public static ResearchInfo ReadResearchInfo(ByteReader data)
        {
            return new ResearchInfo
            {
                RequiredLaboratoryLevel = data.Read7BitEncodedInt(),
                ResearchCost = CostIo.ReadCost(data),
                ResearchTime = data.ReadTimeSpan()
            };
        }

        /// <summary>
        /// Reads one array of ResearchInfo; used as the dictionary value reader below.
        /// </summary>
        public static ResearchInfo[] ReadArrayResearchInfo(ByteReader data)
        {
            return data.ReadArray(ReadResearchInfo);
        }

        /// <summary>
        /// Reads one dictionary from int keys to ResearchInfo arrays.
        /// </summary>
        public static IDictionary<int, ResearchInfo[]> ReadDictionaryInt32ArrayResearchInfo(ByteReader data)
        {
            return data.ReadDictionary(ReadInt32, ReadArrayResearchInfo);
        }

        /// <summary>
        /// Data has three levels of nesting: an enumerable whose elements are dictionaries, whose
        /// values are arrays of ResearchInfo. ReadEnumerable drives the outer level and hands each
        /// element to ReadDictionaryInt32ArrayResearchInfo.
        /// </summary>
        public static void ReadResearchConfig(ByteReader data, ResearchConfig result)
        {
            result.Data = data.ReadEnumerable(ReadDictionaryInt32ArrayResearchInfo);
        }

        /// <summary>
        /// Mirrors ReadResearchInfo.
        /// </summary>
        public static void WriteResearchInfo(ByteWriter data, ResearchInfo value)
        {
            data.Write7BitEncodedInt(value.RequiredLaboratoryLevel);
            CostIo.WriteCost(data, value.ResearchCost);
            data.WriteTimeSpan(value.ResearchTime);
        }

        /// <summary>
        /// Registered under ResearchInfo[]; used as the dictionary value writer.
        /// </summary>
        public static void WriteArrayResearchInfo(ByteWriter data, ResearchInfo[] value)
        {
            data.WriteArray(value, WriteResearchInfo);
        }

        /// <summary>
        /// Registered under the interface type IDictionary&lt;int, ResearchInfo[]&gt;. Lookups
        /// match the exact type, so GetWrite&lt;IDictionary&lt;int, ResearchInfo[]&gt;&gt;() finds
        /// this method while GetWrite&lt;Dictionary&lt;int, ResearchInfo[]&gt;&gt;() returns null.
        /// </summary>
        public static void WriteDictionaryInt32ArrayResearchInfo(ByteWriter data, IDictionary<int, ResearchInfo[]> value)
        {
            data.WriteDictionary(value, WriteInt32, WriteArrayResearchInfo);
        }

        /// <summary>
        /// Writes Data with WriteEnumerable, which pairs with the ReadEnumerable call in
        /// ReadResearchConfig.
        /// </summary>
        public static void WriteResearchConfig(ByteWriter data, ResearchConfig value)
        {
            data.WriteEnumerable(value.Data, WriteDictionaryInt32ArrayResearchInfo);
        }

        /// <summary>
        /// Reads a Cost, damage, a TimeSpan duration and the effect int.
        /// </summary>
        public static SpellLevel ReadSpellLevel(ByteReader data)
        {
            var result = new SpellLevel();
            result.Cost = CostIo.ReadCost(data);
            result.Damage = data.Read7BitEncodedInt();
            result.Duration = data.ReadTimeSpan();
            result.Effect = data.Read7BitEncodedInt();
            return result;
        }

        /// <summary>
        /// Fill overload for SpellLevel.
        /// </summary>
        public static void ReadSpellLevel(ByteReader data, SpellLevel result)
        {
            result.Cost = CostIo.ReadCost(data);
            result.Damage = data.Read7BitEncodedInt();
            result.Duration = data.ReadTimeSpan();
            result.Effect = data.Read7BitEncodedInt();
        }

        /// <summary>
        /// Reads nine fields. Levels is read with ReadEnumerable rather than ReadArray, and
        /// DamageBits is an int cast to the enum. Id and Name come last.
        /// </summary>
        public static SpellDescription ReadSpellDescription(ByteReader data)
        {
            var result = new SpellDescription();
            result.Producer = data.Read7BitEncodedInt();
            result.ProducerLevel = data.Read7BitEncodedInt();
            result.ProduceTime = data.ReadTimeSpan();
            result.Levels = data.ReadEnumerable(ReadSpellLevel);
            result.Radius = FIntIo.ReadFInt(data);
            result.DamageBits = (DamageBits)data.Read7BitEncodedInt();
            result.HitTime = data.Read7BitEncodedInt();
            result.Id = data.Read7BitEncodedInt();
            result.Name = data.ReadString();
            return result;
        }

        /// <summary>
        /// Fill overload for SpellDescription; it replaces Levels with a newly read sequence.
        /// </summary>
        public static void ReadSpellDescription(ByteReader data, SpellDescription result)
        {
            result.Producer = data.Read7BitEncodedInt();
            result.ProducerLevel = data.Read7BitEncodedInt();
            result.ProduceTime = data.ReadTimeSpan();
            result.Levels = data.ReadEnumerable(ReadSpellLevel);
            result.Radius = FIntIo.ReadFInt(data);
            result.DamageBits = (DamageBits)data.Read7BitEncodedInt();
            result.HitTime = data.Read7BitEncodedInt();
            result.Id = data.Read7BitEncodedInt();
            result.Name = data.ReadString();
        }

        /// <summary>
        /// Reads the spell descriptions with the returning overload.
        /// </summary>
        public static void ReadSpellConfig(ByteReader data, SpellConfig result)
        {
            result.Descriptions = data.ReadArray(ReadSpellDescription);
        }

        /// <summary>
        /// Mirrors ReadSpellLevel.
        /// </summary>
        public static void WriteSpellLevel(ByteWriter data, SpellLevel value)
        {
            CostIo.WriteCost(data, value.Cost);
            data.Write7BitEncodedInt(value.Damage);
            data.WriteTimeSpan(value.Duration);
            data.Write7BitEncodedInt(value.Effect);
        }

        /// <summary>
        /// Writes Levels with WriteEnumerable and DamageBits as an int, matching
        /// ReadSpellDescription.
        /// </summary>
        public static void WriteSpellDescription(ByteWriter data, SpellDescription value)
        {
            data.Write7BitEncodedInt(value.Producer);
            data.Write7BitEncodedInt(value.ProducerLevel);
            data.WriteTimeSpan(value.ProduceTime);
            data.WriteEnumerable(value.Levels, WriteSpellLevel);
            FIntIo.WriteFInt(data, value.Radius);
            data.Write7BitEncodedInt((int)value.DamageBits);
            data.Write7BitEncodedInt(value.HitTime);
            data.Write7BitEncodedInt(value.Id);
            data.WriteString(value.Name);
        }

        public static void WriteSpellConfig(ByteWriter data, SpellConfig value)
        {
            data.WriteArray(value.Descriptions, WriteSpellDescription);
        }

        /// <summary>
        /// Reads the price int, then the cooldown TimeSpan.
        /// </summary>
        public static ShieldInfo ReadShieldInfo(ByteReader data)
        {
            return new ShieldInfo
            {
                Price = data.Read7BitEncodedInt(),
                Cooldown = data.ReadTimeSpan()
            };
        }

        /// <summary>
        /// Reads the percent first, then the resource as an int cast to ResourceId.
        /// </summary>
        public static TreasureInfo ReadTreasureInfo(ByteReader data)
        {
            return new TreasureInfo
            {
                Percent = data.Read7BitEncodedInt(),
                Resource = (ResourceId)data.Read7BitEncodedInt()
            };
        }

        /// <summary>
        /// Reads the count first and the price second.
        /// </summary>
        public static ResourcePrice ReadResourcePrice(ByteReader data)
        {
            return new ResourcePrice
            {
                Count = data.Read7BitEncodedInt(),
                Price = data.Read7BitEncodedInt()
            };
        }

        /// <summary>
        /// Reads six fields. Id here is a string rather than an int, and Extra is an int cast to
        /// RealGoodExtra.
        /// </summary>
        public static RealGood ReadRealGood(ByteReader data)
        {
            return new RealGood
            {
                Id = data.ReadString(),
                Amount = data.Read7BitEncodedInt(),
                Price = data.Read7BitEncodedInt(),
                Extra = (RealGoodExtra)data.Read7BitEncodedInt(),
                ExtraCount = data.Read7BitEncodedInt(),
                Limit = data.ReadTimeSpan()
            };
        }

        /// <summary>
        /// Categories maps strings to int arrays, and Shield is keyed by TimeSpan. After the three
        /// arrays come three discount ints, read in a fixed order.
        /// </summary>
        public static void ReadShopConfig(ByteReader data, ShopConfig result)
        {
            result.Categories = data.ReadDictionary(ReadString, ReadArrayInt32);
            result.Shield = data.ReadDictionary(ReadTimeSpan, ReadShieldInfo);
            result.Treasure = data.ReadArray(ReadTreasureInfo);
            result.ResourcePrices = data.ReadArray(ReadResourcePrice);
            result.RealGoods = data.ReadArray(ReadRealGood);
            result.Discount = data.Read7BitEncodedInt();
            result.ResourceDiscount = data.Read7BitEncodedInt();
            result.UpgradeDiscount = data.Read7BitEncodedInt();
        }

        /// <summary>
        /// Mirrors ReadShieldInfo.
        /// </summary>
        public static void WriteShieldInfo(ByteWriter data, ShieldInfo value)
        {
            data.Write7BitEncodedInt(value.Price);
            data.WriteTimeSpan(value.Cooldown);
        }

        /// <summary>
        /// Writes the resource as an int, the inverse of the cast in ReadTreasureInfo.
        /// </summary>
        public static void WriteTreasureInfo(ByteWriter data, TreasureInfo value)
        {
            data.Write7BitEncodedInt(value.Percent);
            data.Write7BitEncodedInt((int)value.Resource);
        }

        /// <summary>
        /// Mirrors ReadResourcePrice.
        /// </summary>
        public static void WriteResourcePrice(ByteWriter data, ResourcePrice value)
        {
            data.Write7BitEncodedInt(value.Count);
            data.Write7BitEncodedInt(value.Price);
        }

        /// <summary>
        /// Writes the six RealGood fields, with the string Id first and the TimeSpan Limit last.
        /// </summary>
        public static void WriteRealGood(ByteWriter data, RealGood value)
        {
            data.WriteString(value.Id);
            data.Write7BitEncodedInt(value.Amount);
            data.Write7BitEncodedInt(value.Price);
            data.Write7BitEncodedInt((int)value.Extra);
            data.Write7BitEncodedInt(value.ExtraCount);
            data.WriteTimeSpan(value.Limit);
        }

        /// <summary>
        /// Mirrors ReadShopConfig, using the same key and value writers for both dictionaries.
        /// </summary>
        public static void WriteShopConfig(ByteWriter data, ShopConfig value)
        {
            data.WriteDictionary(value.Categories, WriteString, WriteArrayInt32);
            data.WriteDictionary(value.Shield, WriteTimeSpan, WriteShieldInfo);
            data.WriteArray(value.Treasure, WriteTreasureInfo);
            data.WriteArray(value.ResourcePrices, WriteResourcePrice);
            data.WriteArray(value.RealGoods, WriteRealGood);
            data.Write7BitEncodedInt(value.Discount);
            data.Write7BitEncodedInt(value.ResourceDiscount);
            data.Write7BitEncodedInt(value.UpgradeDiscount);
        }

        /// <summary>
        /// SuperShot is read by ShooterDescriptionUtils before the TimeSpan and the range.
        /// </summary>
        public static HeroLevel ReadHeroLevel(ByteReader data)
        {
            var result = new HeroLevel();
            result.SuperShot = ShooterDescriptionUtils.ReadShooterDescription(data);
            result.RepairTime = data.ReadTimeSpan();
            result.SuperShotRange = FIntIo.ReadFInt(data);
            return result;
        }

        /// <summary>
        /// Fill overload for HeroLevel.
        /// </summary>
        public static void ReadHeroLevel(ByteReader data, HeroLevel result)
        {
            result.SuperShot = ShooterDescriptionUtils.ReadShooterDescription(data);
            result.RepairTime = data.ReadTimeSpan();
            result.SuperShotRange = FIntIo.ReadFInt(data);
        }

        /// <summary>
        /// Reads Levels with ReadEnumerable, then the unit description int, the PreferTarget bool,
        /// and finally Id and Name.
        /// </summary>
        public static HeroDescription ReadHeroDescription(ByteReader data)
        {
            var result = new HeroDescription();
            result.Levels = data.ReadEnumerable(ReadHeroLevel);
            result.UnitDescription = data.Read7BitEncodedInt();
            result.PreferTarget = data.ReadBool();
            result.Id = data.Read7BitEncodedInt();
            result.Name = data.ReadString();
            return result;
        }

        /// <summary>
        /// Fill overload for HeroDescription.
        /// </summary>
        public static void ReadHeroDescription(ByteReader data, HeroDescription result)
        {
            result.Levels = data.ReadEnumerable(ReadHeroLevel);
            result.UnitDescription = data.Read7BitEncodedInt();
            result.PreferTarget = data.ReadBool();
            result.Id = data.Read7BitEncodedInt();
            result.Name = data.ReadString();
        }

        /// <summary>
        /// Reads the hero descriptions with the returning overload.
        /// </summary>
        public static void ReadHeroConfig(ByteReader data, HeroConfig result)
        {
            result.Descriptions = data.ReadArray(ReadHeroDescription);
        }

        /// <summary>
        /// Mirrors ReadHeroLevel, with the shooter description written first.
        /// </summary>
        public static void WriteHeroLevel(ByteWriter data, HeroLevel value)
        {
            ShooterDescriptionUtils.WriteShooterDescription(data, value.SuperShot);
            data.WriteTimeSpan(value.RepairTime);
            FIntIo.WriteFInt(data, value.SuperShotRange);
        }

        /// <summary>
        /// Mirrors ReadHeroDescription, with Levels written by WriteEnumerable.
        /// </summary>
        public static void WriteHeroDescription(ByteWriter data, HeroDescription value)
        {
            data.WriteEnumerable(value.Levels, WriteHeroLevel);
            data.Write7BitEncodedInt(value.UnitDescription);
            data.WriteBool(value.PreferTarget);
            data.Write7BitEncodedInt(value.Id);
            data.WriteString(value.Name);
        }

        public static void WriteHeroConfig(ByteWriter data, HeroConfig value)
        {
            data.WriteArray(value.Descriptions, WriteHeroDescription);
        }

        /// <summary>
        /// Reads a Cost, a shooter description, then the hit points and PvE power ints.
        /// </summary>
        public static UnitLevel ReadUnitLevel(ByteReader data)
        {
            var result = new UnitLevel();
            result.Cost = CostIo.ReadCost(data);
            result.ShooterDesc = ShooterDescriptionUtils.ReadShooterDescription(data);
            result.HitPoints = data.Read7BitEncodedInt();
            result.PvePower = data.Read7BitEncodedInt();
            return result;
        }

        /// <summary>
        /// Fill overload for UnitLevel.
        /// </summary>
        public static void ReadUnitLevel(ByteReader data, UnitLevel result)
        {
            result.Cost = CostIo.ReadCost(data);
            result.ShooterDesc = ShooterDescriptionUtils.ReadShooterDescription(data);
            result.HitPoints = data.Read7BitEncodedInt();
            result.PvePower = data.Read7BitEncodedInt();
        }

        /// <summary>
        /// Reads fourteen fields. Four of them are FInt values through FIntIo, Levels is read with
        /// ReadEnumerable, and ReceiveDamageBits is an int cast to DamageBits. Id and Name come
        /// last.
        /// </summary>
        public static UnitDescription ReadUnitDescription(ByteReader data)
        {
            var result = new UnitDescription();
            result.Weight = data.Read7BitEncodedInt();
            result.ProduceTime = data.ReadTimeSpan();
            result.Producer = data.Read7BitEncodedInt();
            result.ProducerLevel = data.Read7BitEncodedInt();
            result.Levels = data.ReadEnumerable(ReadUnitLevel);
            result.ModelSpeed = FIntIo.ReadFInt(data);
            result.ModelRange = FIntIo.ReadFInt(data);
            result.RealShotRange = FIntIo.ReadFInt(data);
            result.PrimaryTarget = data.Read7BitEncodedInt();
            result.PrimaryTargetDamageMuliplier = FIntIo.ReadFInt(data);
            result.ReceiveDamageBits = (DamageBits)data.Read7BitEncodedInt();
            result.ShootThroughWalls = data.ReadBool();
            result.Id = data.Read7BitEncodedInt();
            result.Name = data.ReadString();
            return result;
        }

        /// <summary>
        /// Fill overload for UnitDescription, overwriting the same fourteen fields.
        /// </summary>
        public static void ReadUnitDescription(ByteReader data, UnitDescription result)
        {
            result.Weight = data.Read7BitEncodedInt();
            result.ProduceTime = data.ReadTimeSpan();
            result.Producer = data.Read7BitEncodedInt();
            result.ProducerLevel = data.Read7BitEncodedInt();
            result.Levels = data.ReadEnumerable(ReadUnitLevel);
            result.ModelSpeed = FIntIo.ReadFInt(data);
            result.ModelRange = FIntIo.ReadFInt(data);
            result.RealShotRange = FIntIo.ReadFInt(data);
            result.PrimaryTarget = data.Read7BitEncodedInt();
            result.PrimaryTargetDamageMuliplier = FIntIo.ReadFInt(data);
            result.ReceiveDamageBits = (DamageBits)data.Read7BitEncodedInt();
            result.ShootThroughWalls = data.ReadBool();
            result.Id = data.Read7BitEncodedInt();
            result.Name = data.ReadString();
        }

        /// <summary>
        /// Reads the unit descriptions with the returning overload.
        /// </summary>
        public static void ReadUnitConfig(ByteReader data, UnitConfig result)
        {
            result.Descriptions = data.ReadArray(ReadUnitDescription);
        }

        /// <summary>
        /// Mirrors ReadUnitLevel.
        /// </summary>
        public static void WriteUnitLevel(ByteWriter data, UnitLevel value)
        {
            CostIo.WriteCost(data, value.Cost);
            ShooterDescriptionUtils.WriteShooterDescription(data, value.ShooterDesc);
            data.Write7BitEncodedInt(value.HitPoints);
            data.Write7BitEncodedInt(value.PvePower);
        }

        /// <summary>
        /// Writes the fourteen UnitDescription fields in reader order.
        /// </summary>
        public static void WriteUnitDescription(ByteWriter data, UnitDescription value)
        {
            data.Write7BitEncodedInt(value.Weight);
            data.WriteTimeSpan(value.ProduceTime);
            data.Write7BitEncodedInt(value.Producer);
            data.Write7BitEncodedInt(value.ProducerLevel);
            data.WriteEnumerable(value.Levels, WriteUnitLevel);
            FIntIo.WriteFInt(data, value.ModelSpeed);
            FIntIo.WriteFInt(data, value.ModelRange);
            FIntIo.WriteFInt(data, value.RealShotRange);
            data.Write7BitEncodedInt(value.PrimaryTarget);
            FIntIo.WriteFInt(data, value.PrimaryTargetDamageMuliplier);
            data.Write7BitEncodedInt((int)value.ReceiveDamageBits);
            data.WriteBool(value.ShootThroughWalls);
            data.Write7BitEncodedInt(value.Id);
            data.WriteString(value.Name);
        }

        public static void WriteUnitConfig(ByteWriter data, UnitConfig value)
        {
            data.WriteArray(value.Descriptions, WriteUnitDescription);
        }

        /// <summary>
        /// Asks GetMethod for the public method with parameters exactly (ByteReader, T), which
        /// selects the filling overload. For T = Quest it finds ReadQuest(ByteReader, Quest) and
        /// skips ReadQuest(ByteReader). A missing name makes CreateDelegate throw, and a second
        /// entry for the same T makes Add throw.
        /// </summary>
        private void AddReadUpdate<T>(string methodName)
        {
            MethodInfo method = typeof(ConfigIo).GetMethod(methodName, new[] { typeof(ByteReader), typeof(T) });
            _implReadUpdate.Add(typeof(T), Delegate.CreateDelegate(typeof(Action<ByteReader, T>), method));
        }

        /// <summary>
        /// Passing only ByteReader as the parameter list selects the overload that returns a value.
        /// The delegate is created as Func&lt;ByteReader, T&gt;, so the method's return type has to
        /// fit T or CreateDelegate throws.
        /// </summary>
        private void AddRead<T>(string methodName)
        {
            MethodInfo method = typeof(ConfigIo).GetMethod(methodName, new[] { typeof(ByteReader) });
            _implRead.Add(typeof(T), Delegate.CreateDelegate(typeof(Func<ByteReader, T>), method));
        }

        /// <summary>
        /// Looks up a method taking (ByteWriter, T) and stores it as Action&lt;ByteWriter, T&gt;
        /// under typeof(T). For example, AddWrite&lt;int[]&gt;("WriteArrayInt32") makes
        /// GetWrite&lt;int[]&gt;() return WriteArrayInt32.
        /// </summary>
        private void AddWrite<T>(string methodName)
        {
            MethodInfo method = typeof(ConfigIo).GetMethod(methodName, new[] { typeof(ByteWriter), typeof(T) });
            _implWrite.Add(typeof(T), Delegate.CreateDelegate(typeof(Action<ByteWriter, T>), method));
        }

        /// <summary>
        /// Registers only types that have a filling overload. The top-level configs appear only
        /// here, because their readers exist only in filling form. A type such as AchievementLevel,
        /// which has only a returning reader, is absent, so GetReadUpdate&lt;AchievementLevel&gt;()
        /// returns null.
        /// </summary>
        private void InitReadUpdate()
        {
            _implReadUpdate = new Dictionary<Type, Delegate>();
            AddReadUpdate<AchievementConfig>("ReadAchievementConfig");
            AddReadUpdate<BuildingConfig>("ReadBuildingConfig");
            AddReadUpdate<CampaignConfig>("ReadCampaignConfig");
            AddReadUpdate<Campaign>("ReadCampaign");
            AddReadUpdate<CampaignLevel>("ReadCampaignLevel");
            AddReadUpdate<MiscConfig>("ReadMiscConfig");
            AddReadUpdate<ObstacleConfig>("ReadObstacleConfig");
            AddReadUpdate<ObstacleDescription>("ReadObstacleDescription");
            AddReadUpdate<QuestConfig>("ReadQuestConfig");
            AddReadUpdate<Quest>("ReadQuest");
            AddReadUpdate<DialogItem>("ReadDialogItem");
            AddReadUpdate<PveConfig>("ReadPveConfig");
            AddReadUpdate<PveMapConfig>("ReadPveMapConfig");
            AddReadUpdate<PveMapArea>("ReadPveMapArea");
            AddReadUpdate<PveMonsterConfig>("ReadPveMonsterConfig");
            AddReadUpdate<PveMonster>("ReadPveMonster");
            AddReadUpdate<RaidConfig>("ReadRaidConfig");
            AddReadUpdate<BotArmy>("ReadBotArmy");
            AddReadUpdate<RoboWave>("ReadRoboWave");
            AddReadUpdate<ResearchConfig>("ReadResearchConfig");
            AddReadUpdate<SpellConfig>("ReadSpellConfig");
            AddReadUpdate<SpellDescription>("ReadSpellDescription");
            AddReadUpdate<SpellLevel>("ReadSpellLevel");
            AddReadUpdate<ShopConfig>("ReadShopConfig");
            AddReadUpdate<HeroConfig>("ReadHeroConfig");
            AddReadUpdate<HeroDescription>("ReadHeroDescription");
            AddReadUpdate<HeroLevel>("ReadHeroLevel");
            AddReadUpdate<UnitConfig>("ReadUnitConfig");
            AddReadUpdate<UnitDescription>("ReadUnitDescription");
            AddReadUpdate<UnitLevel>("ReadUnitLevel");
        }

        /// <summary>
        /// Looks up the exact runtime type of TValue, with no fallback to base types or interfaces.
        /// The cast succeeds because AddReadUpdate stored, under typeof(T), a delegate created as
        /// Action&lt;ByteReader, T&gt;.
        /// </summary>
        public Action<ByteReader, TValue> GetReadUpdate<TValue>()
        {
            Delegate impl;
            if (_implReadUpdate.TryGetValue(typeof(TValue), out impl))
            {
                return (Action<ByteReader, TValue>)impl;
            }
            // Returns null when TValue has no entry, so callers have to check the result before
            // invoking it.
            return null;
        }

        /// <summary>
        /// Registers only readers that return a new value. QuestConfig and the other configs with
        /// only a filling reader are absent, while PveMapConfig and PveMonsterConfig appear because
        /// they have both overloads. Wrappers such as ReadVector, ReadString and ReadInt32 are not
        /// registered here.
        /// </summary>
        private void InitRead()
        {
            _implRead = new Dictionary<Type, Delegate>();
            AddRead<AchievementLevel>("ReadAchievementLevel");
            AddRead<ImmediateCost>("ReadImmediateCost");
            AddRead<Campaign>("ReadCampaign");
            AddRead<CampaignLevel>("ReadCampaignLevel");
            AddRead<ObstacleDescription>("ReadObstacleDescription");
            AddRead<ObstacleReward>("ReadObstacleReward");
            AddRead<ObstacleGroupConfig>("ReadObstacleGroupConfig");
            AddRead<GenerationConfig>("ReadGenerationConfig");
            AddRead<InitialObstacle>("ReadInitialObstacle");
            AddRead<Quest>("ReadQuest");
            AddRead<Dialog>("ReadDialog");
            AddRead<DialogItem>("ReadDialogItem");
            AddRead<PveMapConfig>("ReadPveMapConfig");
            AddRead<MapCell>("ReadMapCell");
            AddRead<PveMapArea>("ReadPveMapArea");
            AddRead<PveSpeedDrop>("ReadPveSpeedDrop");
            AddRead<PveMonsterConfig>("ReadPveMonsterConfig");
            AddRead<PveMonster>("ReadPveMonster");
            AddRead<LootCap>("ReadLootCap");
            AddRead<ShieldTiming>("ReadShieldTiming");
            AddRead<LeagueInfo>("ReadLeagueInfo");
            AddRead<RatingGain>("ReadRatingGain");
            AddRead<BotArmy>("ReadBotArmy");
            AddRead<RoboWave>("ReadRoboWave");
            AddRead<ResearchInfo>("ReadResearchInfo");
            AddRead<SpellDescription>("ReadSpellDescription");
            AddRead<SpellLevel>("ReadSpellLevel");
            AddRead<ShieldInfo>("ReadShieldInfo");
            AddRead<TreasureInfo>("ReadTreasureInfo");
            AddRead<ResourcePrice>("ReadResourcePrice");
            AddRead<RealGood>("ReadRealGood");
            AddRead<HeroDescription>("ReadHeroDescription");
            AddRead<HeroLevel>("ReadHeroLevel");
            AddRead<UnitDescription>("ReadUnitDescription");
            AddRead<UnitLevel>("ReadUnitLevel");
        }

        /// <summary>
        /// Example: GetRead&lt;Quest&gt;() finds the typeof(Quest) entry built from
        /// ReadQuest(ByteReader) and returns it as a Func&lt;ByteReader, Quest&gt;.
        /// GetRead&lt;QuestConfig&gt;() finds no entry and returns null.
        /// </summary>
        public Func<ByteReader, TValue> GetRead<TValue>()
        {
            Delegate impl;
            if (_implRead.TryGetValue(typeof(TValue), out impl))
            {
                return (Func<ByteReader, TValue>)impl;
            }
            return null;
        }

        /// <summary>
        /// The write table is broader than the two reader tables. Besides the model types it
        /// registers int, string, TimeSpan, Cost, Weapon, Vector, and the array, pair and
        /// dictionary wrapper types, each under the exact declared type that the lookup must match.
        /// </summary>
        private void InitWrite()
        {
            _implWrite = new Dictionary<Type, Delegate>();
            AddWrite<AchievementConfig>("WriteAchievementConfig");
            AddWrite<AchievementLevel[]>("WriteArrayAchievementLevel");
            AddWrite<AchievementLevel>("WriteAchievementLevel");
            AddWrite<BuildingConfig>("WriteBuildingConfig");
            AddWrite<BuildingDescription>("WriteBuildingDescription");
            AddWrite<ImmediateCost>("WriteImmediateCost");
            AddWrite<CampaignConfig>("WriteCampaignConfig");
            AddWrite<Campaign>("WriteCampaign");
            AddWrite<CampaignLevel>("WriteCampaignLevel");
            AddWrite<MiscConfig>("WriteMiscConfig");
            AddWrite<KeyValuePair<string, string>>("WriteKeyValuePairStringString");
            AddWrite<string>("WriteString");
            AddWrite<ObstacleConfig>("WriteObstacleConfig");
            AddWrite<ObstacleDescription>("WriteObstacleDescription");
            AddWrite<ObstacleReward>("WriteObstacleReward");
            AddWrite<ObstacleGroupConfig>("WriteObstacleGroupConfig");
            AddWrite<GenerationConfig>("WriteGenerationConfig");
            AddWrite<InitialObstacle>("WriteInitialObstacle");
            AddWrite<QuestConfig>("WriteQuestConfig");
            AddWrite<Quest>("WriteQuest");
            AddWrite<Vector>("WriteVector");
            AddWrite<Dialog>("WriteDialog");
            AddWrite<DialogItem>("WriteDialogItem");
            AddWrite<PveConfig>("WritePveConfig");
            AddWrite<PveMapConfig>("WritePveMapConfig");
            AddWrite<MapCell[]>("WriteArrayMapCell");
            AddWrite<MapCell>("WriteMapCell");
            AddWrite<int>("WriteInt32");
            AddWrite<PveMapArea>("WritePveMapArea");
            AddWrite<PveSpeedDrop>("WritePveSpeedDrop");
            AddWrite<Vector[]>("WriteArrayVector");
            AddWrite<PveMonsterConfig>("WritePveMonsterConfig");
            AddWrite<PveMonster>("WritePveMonster");
            AddWrite<KeyValuePair<int, int>>("WriteKeyValuePairInt32Int32");
            AddWrite<RaidConfig>("WriteRaidConfig");
            AddWrite<LootCap>("WriteLootCap");
            AddWrite<Cost>("WriteCost");
            AddWrite<ShieldTiming>("WriteShieldTiming");
            AddWrite<LeagueInfo>("WriteLeagueInfo");
            AddWrite<RatingGain>("WriteRatingGain");
            AddWrite<KeyValuePair<TimeSpan, TimeSpan>>("WriteKeyValuePairTimeSpanTimeSpan");
            AddWrite<TimeSpan>("WriteTimeSpan");
            AddWrite<BotArmy>("WriteBotArmy");
            AddWrite<RoboWave>("WriteRoboWave");
            AddWrite<Weapon>("WriteWeapon");
            AddWrite<int[]>("WriteArrayInt32");
            AddWrite<ResearchConfig>("WriteResearchConfig");
            AddWrite<IDictionary<int, ResearchInfo[]>>("WriteDictionaryInt32ArrayResearchInfo");
            AddWrite<ResearchInfo[]>("WriteArrayResearchInfo");
            AddWrite<ResearchInfo>("WriteResearchInfo");
            AddWrite<SpellConfig>("WriteSpellConfig");
            AddWrite<SpellDescription>("WriteSpellDescription");
            AddWrite<SpellLevel>("WriteSpellLevel");
            AddWrite<ShopConfig>("WriteShopConfig");
            AddWrite<ShieldInfo>("WriteShieldInfo");
            AddWrite<TreasureInfo>("WriteTreasureInfo");
            AddWrite<ResourcePrice>("WriteResourcePrice");
            AddWrite<RealGood>("WriteRealGood");
            AddWrite<HeroConfig>("WriteHeroConfig");
            AddWrite<HeroDescription>("WriteHeroDescription");
            AddWrite<HeroLevel>("WriteHeroLevel");
            AddWrite<UnitConfig>("WriteUnitConfig");
            AddWrite<UnitDescription>("WriteUnitDescription");
            AddWrite<UnitLevel>("WriteUnitLevel");
        }

        /// <summary>
        /// Same exact-type lookup as GetRead: it returns the stored Action&lt;ByteWriter,
        /// TValue&gt;, or null when TValue was not registered in InitWrite.
        /// </summary>
        public Action<ByteWriter, TValue> GetWrite<TValue>()
        {
            Delegate impl;
            if (_implWrite.TryGetValue(typeof(TValue), out impl))
            {
                return (Action<ByteWriter, TValue>)impl;
            }
            return null;
        }
    }
}
