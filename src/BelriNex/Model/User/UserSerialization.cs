/*
 * Reads and writes a player's saved state as a series of numbered blocks. The constructor pairs
 * each block with a writer, which always emits the newest layout, and a reader, which branches on
 * the block's stored version so older layouts still load. Some reads depend on others: ReadHeader
 * keeps worker records in a per-thread list, and CompleteRead later resolves them against the
 * loaded buildings and obstacles. ReadCommon fills extra data into the buildings that ReadHeader
 * created. The mangled flag makes several writers drop or blank data. FixOverlap lets a caller
 * switch on the overlap argument per user during reads.
 */
using System;
using System.Collections.Generic;
using Common.Geometry;
using Common.Nexus;
using Common.Objects;
using BelriNex.Model.Clan;
using BelriNex.Model.Config;
using BelriNex.Model.Pve;
using BelriNex.Model.Types;

namespace BelriNex.Model.User
{
	public partial class UserSerialization : BlockSerialization<BelriNex.Model.User.User,UserBlock>
	{
		/// <summary>
		/// One list per thread, null until that thread's first ReadHeader. It carries worker
		/// records from ReadHeader to CompleteRead, so both must run on the same thread for a given
		/// user; each ReadHeader clears whatever the previous read left.
		/// </summary>
		[ThreadStatic]
		private static List<WorkerData> _workers;
		private const int Signature = 1172953722;
		/// <summary>
		/// Passed to the base as the current format version. Readers compare the stored version
		/// against gates up to 57, and every writer emits the fields of the newest format.
		/// </summary>
		private const int Version = 57;
		private readonly BuildingSerialization _buildingSerialization = new BuildingSerialization();
		private readonly ILogger _log;
		/// <summary>
		/// When set, WriteResources zeroes gems and drops the clan war reward, WriteOfflineEvents
		/// writes null in place of its three lists, WriteLayouts writes nothing, and the Payments
		/// block handler also receives it.
		/// </summary>
		private readonly bool _mangled;
		private readonly Func<ByteReader,CampaignStatus> _readCampaignStatus;
		private readonly Action<ByteWriter,CampaignStatus> _writeCampaignStatus;
		private readonly Func<ByteReader,RecentDefence> _readRecentDefence;
		private readonly Action<ByteWriter,RecentDefence> _writeRecentDefence;
		private readonly Func<ByteReader,Payment> _readPayment;
		private readonly Action<ByteWriter,Payment> _writePayment;
		private readonly Func<ByteReader,ReceivedDonation> _readReceivedDonation;
		private readonly Action<ByteWriter,ReceivedDonation> _writeReceivedDonation;
		/// <summary>
		/// Optional per-user check. When it returns true, ReadHeader and ReadObstacles pass true as
		/// the overlap argument when adding buildings and obstacles.
		/// </summary>
		public Func<ObjectId,bool> FixOverlap;
		/// <summary>
		/// Shared by the PveMap block's writer and by ReadMap, which wraps the plain read to apply
		/// a migration.
		/// </summary>
		private readonly VersionedIo<BelriNex.Model.User.User,PveMap> _mapIo;
		private readonly VersionedIo<BelriNex.Model.User.User,Quests> _questsIo;
		public UserSerialization (LogMaker.Factory logFactory, IVersionedIoProvider ioProvider, bool onlyLatest, bool mangled) :
				base(logFactory, Signature, Version, onlyLatest)
		{
			this._log = LogMaker.GetClassLogger(logFactory, typeof(UserSerialization));
			this._mangled = mangled;
			this._readCampaignStatus = ioProvider.GetReadVersioned<CampaignStatus>();
			this._writeCampaignStatus = ioProvider.GetWriteVersioned<CampaignStatus>();
			this._readRecentDefence = ioProvider.GetReadVersioned<RecentDefence>();
			this._writeRecentDefence = ioProvider.GetWriteVersioned<RecentDefence>();
			this._readPayment = ioProvider.GetReadVersioned<Payment>();
			this._writePayment = ioProvider.GetWriteVersioned<Payment>();
			this._readReceivedDonation = ioProvider.GetReadVersioned<ReceivedDonation>();
			this._writeReceivedDonation = ioProvider.GetWriteVersioned<ReceivedDonation>();
			// The writer in each pair always produces the newest layout, while the reader receives
			// the version stored with the block.
			this.BlockHandler(UserBlock.Header, this.WriteHeader, this.ReadHeader);
			this.BlockHandler(UserBlock.Info, WriteInfo, this.ReadInfo);
			this.BlockHandler(UserBlock.Resources, this.WriteResources, this.ReadResources);
			this.BlockHandler(UserBlock.Weapons, this.WriteWeapons, this.ReadWeapons);
			this.BlockHandler(UserBlock.Research, this.WriteResearch, this.ReadResearch);
			this.BlockHandler(UserBlock.OfflineEvents, this.WriteOfflineEvents, this.ReadOfflineEvents);
			this.BlockHandler(UserBlock.Obstacles, WriteObstacles, this.ReadObstacles);
			this.BlockHandler(UserBlock.PveCampaigns, this.WritePveCampaigns, this.ReadPveCampaigns);
			this.BlockHandler(UserBlock.Achievement, this.WriteAchievements, this.ReadAchievements);
			this._mapIo = new VersionedIo<BelriNex.Model.User.User,PveMap>(ioProvider, user => user.Pve.Map, false);
			this.BlockHandler(UserBlock.PveMap, this._mapIo.Write, this.ReadMap);
			this.BlockHandler(UserBlock.Statistics, WriteStatistics, this.ReadStatistics);
			// Payments and Notifications are handled entirely by versioned IO from the provider;
			// only Payments receives the mangled flag.
			this.VersionedHandler(UserBlock.Payments, ioProvider, user => user.Payments, _mangled);
			this.BlockHandler(UserBlock.Chat, WriteChat, ReadChat);
			this._questsIo = new VersionedIo<BelriNex.Model.User.User,Quests>(ioProvider, user => user.Pve.Quests, false);
			this.BlockHandler(UserBlock.Quests, this._questsIo.Write, this.ReadQuests);
			this.VersionedHandler(UserBlock.Notifications, ioProvider, user => user.Notifications, false);
			this.BlockHandler(UserBlock.Layouts, this.WriteLayouts, this.ReadLayouts);
			// Handles the extra blocks that constructed buildings claim through their ExtraBlock
			// number; see WriteCommon and ReadCommon.
			this.CommonHandler(this.WriteCommon, this.ReadCommon);
		}
		/// <summary>
		/// Turns the worker records saved by ReadHeader into live workers once both the building
		/// and obstacle lists are filled, then finishes city and map setup.
		/// </summary>
		public override void CompleteRead (BelriNex.Model.User.User value)
		{
			base.CompleteRead(value);
			for (int i = 0; i != _workers.Count; i++) {
				WorkerData w = _workers[i];
				switch (w.Type) {
				// Type 1 is a building worker and type 2 an obstacle worker. Records of any other
				// type were read without an index and are dropped here.
				case 1:
					value.City.Workers.Add(WorkerBuilding.Create(value.City.Buildings[w.Index], w.StartTime, false, -1));
					break;
				case 2:
					// The obstacle index is checked against the loaded obstacles. For example,
					// index 5 with only 3 obstacles is logged with the user id and no worker is
					// created.
					if (w.Index < value.City.Obstacles.Count) {
						value.City.Workers.Add(new WorkerObstacle(value.City.Obstacles[w.Index], w.StartTime));
					} else {
						this._log.Error("Obstacle worker out of index[{0}]: {1} of {2}", value.Id, w.Index, value.City.Obstacles.Count);
					}
					break;
				}
			}
			// A missing next-obstacle schedule is reset through SetNextObstacle(null), the same
			// call ReadObstacles ends up making for versions before 39.
			if (value.City.Obstacles.NextObstacle == null) {
				value.City.Obstacles.SetNextObstacle(null);
			}
			value.City.CompleteRead();
			value.Pve.Map.CompleteInit(this._log);
		}
		/// <summary>
		/// Recreates each building from its one-byte type code and header data. Worker records are
		/// stored for CompleteRead because obstacles come from a separate block.
		/// </summary>
		private void ReadHeader (BelriNex.Model.User.User user, int block, int version, ByteReader reader)
		{
			Buildings buildings = user.City.Buildings;
			int n = reader.Read7BitEncodedInt();
			// hasOverlap is true for every version before 19, and otherwise only when FixOverlap
			// returns true for this user; it is passed to Buildings.Add.
			bool hasOverlap = version < 19 || (this.FixOverlap != null && this.FixOverlap(user.Id));
			for (int i = 0; i != n; i++) {
				byte c = reader.ReadUInt8();
				BelriNex.Model.Config.Config config = buildings.Config;
				Building b = BuildingFactoryUtils.CreateBuilding(config.Building, c);
				this._buildingSerialization.ReadHeader(version, reader, b);
				FRect rect = b.Rect();
				FVector p = rect.LeftBottomCorner;
				// A building whose lower-left corner is not on integer coordinates is still added,
				// with nomap true. From version 28 on it is also logged as an error.
				bool nomap = !p.X.IsInt || !p.Y.IsInt;
				buildings.Add(b, hasOverlap, nomap);
				if (nomap && version >= 28) {
					this._log.Error("Bad building position [{3}]: {0}, {1}, {2}", b, b.Position, b.Size, user.Id);
				}
			}
			// Versions before 5 hold one extra integer here, which is read and discarded to keep
			// the reader aligned.
			if (version < 5) {
				reader.Read7BitEncodedInt();
			}
			int count = reader.Read7BitEncodedInt();
			List<WorkerData> workers;
			// The list is created once per thread and reused, and it is cleared before each user's
			// records are added.
			if (_workers == null) {
				workers = (BelriNex.Model.User.UserSerialization._workers = new List<WorkerData>());
			}
			else
			{
				workers = _workers;
				workers.Clear();
			}
			for (int j = 0; j != count; j++) {
				var w = new WorkerData();
				w.Type = reader.ReadUInt8();
				w.StartTime = reader.ReadDateTime();
				// An index follows the start time only for types 1 and 2, matching what
				// WriteHeader emits for building and obstacle workers.
				if (w.Type == 1) {
					w.Index = reader.Read7BitEncodedInt();
				} else if (w.Type == 2) {
					w.Index = reader.Read7BitEncodedInt();
				}
				workers.Add(w);
			}
		}
		/// <summary>
		/// Writes the building count and headers, then each worker's type, start time and, for
		/// building or obstacle workers, the target's Index. A worker's Type must agree with its
		/// class, because the reader decides from the type byte alone whether an index follows.
		/// </summary>
		private bool WriteHeader (BelriNex.Model.User.User user, int block, ByteWriter writer)
		{
			writer.Write7BitEncodedInt(user.City.Buildings.Count);
			foreach (Building b in user.City.Buildings) {
				this._buildingSerialization.WriteHeader(writer, b);
			}
			writer.Write7BitEncodedInt(user.City.Workers.Count);
			foreach (IWorker w in user.City.Workers) {
				writer.WriteUInt8(w.Type);
				writer.WriteDateTime(w.StartTime);
				WorkerBuilding building = w as WorkerBuilding;
				if (building != null) {
					writer.Write7BitEncodedInt(building.Building.Index);
					continue;
				}
				WorkerObstacle obstacle = w as WorkerObstacle;
				if (obstacle != null) {
					writer.Write7BitEncodedInt(obstacle.Obstacle.Index);
				}
			}
			return true;
		}
		/// <summary>
		/// From version 46 a ClanWarReward is stored. Versions 41 to 45 stored a second Resources
		/// value instead, which becomes a reward with WarPlace -1 only when its Total is above
		/// zero. Older versions have no reward.
		/// </summary>
		private void ReadResources (BelriNex.Model.User.User user, int block, int version, ByteReader reader)
		{
			City city = user.City;
			Resources res = reader.ReadResources();
			ClanWarReward cwr = null;
			if (version >= 46) {
				cwr = reader.ReadClanWarReward();
			} else if (version >= 41) {
				Resources extraRes = reader.ReadResources();
				if (extraRes.Total > 0) {
					cwr = new ClanWarReward {
						Reward = extraRes,
						WarPlace = -1
					};
				}
			}
			city.Resources.Set(res, cwr);
		}
		private bool WriteResources (BelriNex.Model.User.User user, int block, ByteWriter writer)
		{
			Resources res = user.City.Resources.Value;
			ClanWarReward cwr = user.City.Resources.ClanWarReward;
			// Mangled output writes zero gems and a null clan war reward.
			if (this._mangled) {
				res.Gems = 0;
				cwr = null;
			}
			writer.WriteResources(res);
			writer.WriteClanWarReward(cwr);
			return true;
		}
		/// <summary>
		/// The weapon count is one byte. From version 7 the type byte is stored as is; in version 6
		/// it was one lower, so 1 is added (a stored 0 becomes 1). Before 6, every entry is a Unit.
		/// </summary>
		private void ReadWeapons (BelriNex.Model.User.User user, int block, int version, ByteReader reader)
		{
			City city = user.City;
			byte count = reader.ReadUInt8();
			for (int i = 0; i != count; i++) {
				WeaponType type;
				if (version >= 7) {
					type = (WeaponType)reader.ReadUInt8();
				} else if (version >= 6) {
					type = (WeaponType)(reader.ReadUInt8() + 1);
				} else {
					type = WeaponType.Unit;
				}
				ProducedWeapon weapon = new ProducedWeapon {
					DescriptionId = reader.ReadUInt8(),
					Count = reader.Read7BitEncodedInt()
				};
				city.Weapons.Add(type, weapon);
			}
			// From version 14 the clan units follow, and entries with Count 0 are skipped. From 48
			// the reserve counter and its reset time follow.
			if (version >= 14) {
				city.Weapons.LastHelpRequest = reader.ReadDateTime();
				foreach (Weapon weapon in reader.ReadEnumerable<Weapon>(WeaponIo.ReadWeapon)) {
					if (weapon.Count > 0) {
						city.Weapons.AddClanUnit(weapon);
					}
				}
			}
			if (version >= 48) {
				city.Weapons.SentToReserve = reader.Read7BitEncodedInt();
				city.Weapons.SendToReserveResetTime = reader.ReadDateTime();
			}
		}
		/// <summary>
		/// Writes produced weapons of every type. When weapons is non-null it replaces the city's
		/// list for the Unit type only; the clan units and reserve fields always come from the
		/// city.
		/// </summary>
		public bool WriteWeapons(BelriNex.Model.User.User user, int block, ByteWriter writer, IEnumerable<ProducedWeapon> weapons)
		{
			City city = user.City;
			// A zero byte reserves the count slot, which is overwritten after the loop once the
			// number of entries is known, so the count occupies a single byte.
			int nPos = writer.Position;
			writer.WriteUInt8(0);
			int cnt = 0;
			foreach (WeaponType type in EnumUtils.Values<WeaponType>()) {
				IEnumerable<ProducedWeapon> weaponIterator = ((type != WeaponType.Unit || weapons == null) ? city.Weapons[type] : weapons);
				foreach (ProducedWeapon unit in weaponIterator) {
					writer.WriteUInt8((int)type);
					writer.WriteUInt8(unit.DescriptionId);
					writer.Write7BitEncodedInt(unit.Count);
					cnt++;
				}
			}
			writer.Data[nPos] = (byte)cnt;
			writer.WriteDateTime(city.Weapons.ClanUnits.LastRequest);
			writer.WriteEnumerable<Weapon>(city.Weapons.ClanUnits, WeaponIo.WriteWeapon);
			writer.Write7BitEncodedInt(city.Weapons.SentToReserve);
			writer.WriteDateTime(city.Weapons.SendToReserveResetTime);
			return true;
		}
		private bool WriteWeapons(BelriNex.Model.User.User user, int block, ByteWriter writer)
		{
			return this.WriteWeapons(user, block, writer, null);
		}
		/// <summary>
		/// The block is a run of groups, ended by type -1. Each group is a signed type byte
		/// followed by id and level pairs ended by id 0, and it replaces that type's learned
		/// levels.
		/// </summary>
		private void ReadResearch (BelriNex.Model.User.User user, int block, int version, ByteReader reader)
		{
			City city = user.City;
			List<KeyValuePair<int,int>> learned = new List<KeyValuePair<int,int>>();
			for (;;) {
				sbyte n = reader.ReadInt8();
				if (n == -1) {
					break;
				}
				learned.Clear();
				for (;;) {
					int id = reader.Read7BitEncodedInt();
					if (id == 0) {
						break;
					}
					int level = reader.Read7BitEncodedInt();
					learned.Add(new KeyValuePair<int,int>(id, level));
				}
				city.Research.SetLearnedLevel((WeaponType)n, learned);
			}
		}
		/// <summary>
		/// Writes one group per WeaponType even when nothing is learned; such a group is just the
		/// type byte and the 0 terminator. Research ids must be nonzero, since 0 ends a group.
		/// </summary>
		private bool WriteResearch (BelriNex.Model.User.User user, int block, ByteWriter writer)
		{
			City city = user.City;
			foreach (WeaponType type in EnumUtils.Values<WeaponType>()) {
				writer.WriteInt8((sbyte)(int)type);
				IEnumerable<KeyValuePair<int,int>> learned = city.Research.LearnedLevel(type);
				if (learned != null) {
					foreach (KeyValuePair<int,int> kv in learned) {
						writer.Write7BitEncodedInt(kv.Key);
						writer.Write7BitEncodedInt(kv.Value);
					}
				}
				writer.Write7BitEncodedInt(0);
			}
			writer.WriteInt8(-1);
			return true;
		}
		/// <summary>
		/// Reads the info fields in stored order, each gated by the version that added it, with
		/// defaults for older data. For example, version 40 data has a rename counter (from 22),
		/// four retired integers (34 to 49) and a league-change bool (20 to 54), but no bot rating
		/// change (from 50).
		/// </summary>
		private void ReadInfo (BelriNex.Model.User.User user, int block, int version, ByteReader reader)
		{
			user.Country = ((version >= 8) ? reader.Read7BitEncodedInt() : 643);
			user.Name = reader.ReadString();
			user.RenameCounter = ((version >= 22) ? reader.Read7BitEncodedInt() : 0);
			// If cleaning the name changes it, the cleaned text is used, padded with 'a' to at
			// least three characters; a cleaned "ab" becomes "aba". Unchanged names are kept as
			// read.
			if (!String.IsNullOrEmpty(user.Name)) {
				string s = StringUtils.RemoveTextMeshProTags(user.Name, false).Trim();
				if (!s.Equals(user.Name)) {
					while (s.Length < 3) {
						s += 'a';
					}
					user.Name = s;
				}
			}
			user.Experience = ((version >= 10) ? reader.Read7BitEncodedLong() : 0L);
			user.Rating = reader.Read7BitEncodedInt();
			if (version >= 34 && version < 50) {
				reader.Read7BitEncodedInt();
				reader.Read7BitEncodedInt();
				reader.Read7BitEncodedInt();
				reader.Read7BitEncodedInt();
			}
			if (version >= 50) {
				user.BotRatingChange = reader.Read7BitEncodedInt();
			}
			if (version >= 57) {
				user.AntiBotDefenceRating = reader.Read7BitEncodedInt();
			}
			user.League = ((version >= 11) ? reader.Read7BitEncodedInt() : 0);
			// Before version 12 no league index was stored, so one is drawn with
			// Random.Next(0x10000).
			user.LeagueIndex = ((version >= 12) ? reader.Read7BitEncodedInt() : global::Common.Nexus.Random.Next(0x10000));
			// Before version 55 a single bool is stored here, and only from version 20 on. From 55
			// that field is gone and a 32-bit flags word is read instead.
			if (version < 55) {
				user.UnseenLeagueChange = (version >= 20 && reader.ReadBool());
			}
			if (version >= 55) {
				user.Flags = new Bits32(reader.Read7BitEncodedInt());
			}
			// Before version 4 the clan id was stored as a 7-bit-encoded long and is converted to
			// an ObjectId.
			user.Clan = ((version >= 4) ? reader.ReadObjectId() : new ObjectId(reader.Read7BitEncodedLong()));
			user.ClanRank = ((version >= 9) ? ((ClanRank)reader.ReadUInt8()) : ClanRank.Newbie);
			user.ClanWarAttacks = ((version >= 37) ? reader.Read7BitEncodedInt() : 0);
			user.ClanWarEnd = ((version >= 37) ? reader.ReadDateTime() : DateTime.MinValue);
			if (version >= 2) {
				user.Shield = reader.ReadDateTime();
			}
			// A missing or MinValue registration date becomes the current UTC time. Before version
			// 31 the last enter time is set thirty days back.
			user.Registered = ((version >= 20) ? reader.ReadDateTime() : DateTime.UtcNow);
			if (user.Registered == DateTime.MinValue) {
				user.Registered = DateTime.UtcNow;
			}
			user.EnterTimeInfo = new UserEnterTimeInfo();
			user.EnterTimeInfo.LastEnter = ((version >= 31) ? reader.ReadDateTime() : (DateTime.UtcNow - TimeSpan.FromDays(30.0)));
			if (version >= 32 && version < 47) {
				reader.ReadDateTime();
			}
			user.LastAdWatch = ((version >= 40) ? reader.ReadDateTime() : DateTime.MinValue);
			user.PassedRoboWave = ((version >= 44) ? reader.Read7BitEncodedInt() : -1);
			user.ClanJoinTime = ((version >= 45) ? reader.ReadDateTime() : DateTime.MinValue);
			user.LastPvpBattle = ((version >= 49) ? reader.ReadDateTime() : DateTime.UtcNow);
			user.LastLanguage = ((version >= 33) ? reader.Read7BitEncodedInt() : 0);
			if (version >= 47) {
				user.EnterTimeInfo.EnterTimes = reader.Read7BitEncodedLong();
				user.EnterTimeInfo.LastUpdate = reader.ReadDateTime();
			}
			if (version >= 51) {
				user.ClanReservePriorities = reader.Read7BitEncodedLong();
			}
			// Before version 54 no offers were stored, so the current offer is marked Uninited.
			// Setup runs in both cases with the user's Modified value.
			if (version >= 54) {
				reader.ReadOffers(user.Offers);
			} else {
				user.Offers.CurrentOffer.Type = OfferType.Uninited;
			}
			user.Offers.Setup(user.Modified);
			if (version >= 56) {
				user.AdsWatchCounter = reader.ReadRestoringValue();
			}
			// Up to 255 shield purchases are stored as duration and time pairs. LastShieldPurchase
			// is left unassigned when the count is zero.
			if (version >= 3) {
				int n = reader.ReadUInt8();
				if (n > 0) {
					user.LastShieldPurchase = new List<KeyValuePair<TimeSpan,DateTime>>(n);
					for (int i = 0; i != n; i++) {
						TimeSpan shield = reader.ReadTimeSpan();
						DateTime time = reader.ReadDateTime();
						user.LastShieldPurchase.Add(new KeyValuePair<TimeSpan,DateTime>(shield, time));
					}
				}
			}
		}
		/// <summary>
		/// The block-handler form, which writes the user's own name and clan.
		/// </summary>
		private static bool WriteInfo (BelriNex.Model.User.User user, int block, ByteWriter writer)
		{
			return WriteInfo(user, block, writer, null);
		}
		/// <summary>
		/// Writes every info field in the order the newest ReadInfo reads them. A non-null name is
		/// written instead of the user's name, and the clan is then written as ObjectId.None.
		/// </summary>
		public static bool WriteInfo (BelriNex.Model.User.User user, int block, ByteWriter writer, string name)
		{
			writer.Write7BitEncodedInt(user.Country);
			writer.WriteString(name != null ? name : user.Name);
			writer.Write7BitEncodedInt(user.RenameCounter);
			writer.Write7BitEncodedLong(user.Experience);
			writer.Write7BitEncodedInt(user.Rating);
			writer.Write7BitEncodedInt(user.BotRatingChange);
			writer.Write7BitEncodedInt(user.AntiBotDefenceRating);
			writer.Write7BitEncodedInt(user.League);
			writer.Write7BitEncodedInt(user.LeagueIndex);
			writer.Write7BitEncodedInt(user.Flags.Data);
			writer.WriteObjectId(name != null ? ObjectId.None : user.Clan);
			writer.WriteUInt8((int)user.ClanRank);
			writer.Write7BitEncodedInt(user.ClanWarAttacks);
			writer.WriteDateTime(user.ClanWarEnd);
			writer.WriteDateTime(user.Shield);
			writer.WriteDateTime(user.Registered);
			writer.WriteDateTime(user.EnterTimeInfo.LastEnter);
			writer.WriteDateTime(user.LastAdWatch);
			writer.Write7BitEncodedInt(user.PassedRoboWave);
			writer.WriteDateTime(user.ClanJoinTime);
			writer.WriteDateTime(user.LastPvpBattle);
			writer.Write7BitEncodedInt(user.LastLanguage);
			writer.Write7BitEncodedLong(user.EnterTimeInfo.EnterTimes);
			writer.WriteDateTime(user.EnterTimeInfo.LastUpdate);
			writer.Write7BitEncodedLong(user.ClanReservePriorities);
			writer.WriteOffers(user.Offers);
			writer.WriteRestoringValue(user.AdsWatchCounter);
			// The count slot is reserved and patched after the loop, because purchases are
			// filtered while being written.
			int countPos = writer.Position;
			writer.WriteUInt8(0);
			int cnt = 0;
			if (user.LastShieldPurchase != null) {
				City city = user.City;
				for (int i = 0; i != user.LastShieldPurchase.Count; i++) {
					KeyValuePair<TimeSpan,DateTime> purchase = user.LastShieldPurchase[i];
					ShieldInfo shieldInfo;
					// Only purchases whose duration still exists in the shop config and whose
					// cooldown has not ended by City.Now are kept. For example, a shield bought at
					// 10:00 with a 6 hour cooldown is written at 15:00 but dropped at 16:00 or
					// later.
					if (!city.Config.Shop.Shield.TryGetValue(purchase.Key, out shieldInfo)) {
						continue;
					}
					if (purchase.Value + shieldInfo.Cooldown <= user.City.Now) {
						continue;
					}
					writer.WriteTimeSpan(purchase.Key);
					writer.WriteDateTime(purchase.Value);
					cnt++;
				}
			}
			writer.Data[countPos] = (byte)cnt;
			return true;
		}
		/// <summary>
		/// Defences and damages exist in every version; payments were added at version 26 and
		/// received donations at 35.
		/// </summary>
		private void ReadOfflineEvents (BelriNex.Model.User.User user, int block, int version, ByteReader reader)
		{
			reader.ReadList<RecentDefence>(user.OfflineEvents.Defences, this._readRecentDefence);
			user.OfflineEvents.Damages = reader.ReadInt32SWithLen();
			if (version >= 26) {
				reader.ReadList<Payment>(user.OfflineEvents.Payments, this._readPayment);
			}
			if (version >= 35) {
				reader.ReadList<ReceivedDonation>(user.OfflineEvents.ReceivedDonations, this._readReceivedDonation);
			}
		}
		/// <summary>
		/// With fake set, an empty damage array is written in place of the user's damages.
		/// </summary>
		public bool WriteOfflineEvents(BelriNex.Model.User.User user, int block, ByteWriter writer, bool fake)
		{
			writer.WriteList(this._mangled ? null : user.OfflineEvents.Defences, this._writeRecentDefence);
			writer.WriteInt32SWithLen(fake ? new int[] {
			}
			: user.OfflineEvents.Damages);
			writer.WriteList(this._mangled ? null : user.OfflineEvents.Payments, this._writePayment);
			writer.WriteList(this._mangled ? null : user.OfflineEvents.ReceivedDonations, this._writeReceivedDonation);
			return true;
		}
		private bool WriteOfflineEvents(BelriNex.Model.User.User user, int block, ByteWriter writer)
		{
			return this.WriteOfflineEvents(user, block, writer, false);
		}
		/// <summary>
		/// From version 25 obstacles are read from the block. Older data gets the default set
		/// through CreateDefault1, and the block is marked modified.
		/// </summary>
		private void ReadObstacles (BelriNex.Model.User.User user, int block, int version, ByteReader reader)
		{
			Obstacles obs = user.City.Obstacles;
			if (version >= 25) {
				obs.InitialVersion = ((version >= 36) ? reader.Read7BitEncodedInt() : 0);
				bool canRepairOverlap = this.FixOverlap != null && this.FixOverlap(user.Id);
				ObstacleConfig obstacleConfig = obs.Config.Obstacle;
				int n = reader.Read7BitEncodedInt();
				for (int i = 0; i < n; i++) {
					Obstacle obstacle = reader.ReadObstacle(obstacleConfig);
					FRect rect = obstacle.Rect;
					// Obstacles whose X1 or Y1 is not an integer are logged and not added.
					if (rect.X1.IsInt && rect.Y1.IsInt) {
						obs.DoAdd(obstacle, canRepairOverlap, true);
					} else {
						this._log.Error("Invalid obstacle position: {0}", obstacle);
					}
				}
				// The next-obstacle times are always read to keep the stream aligned, but before
				// version 39 they are ignored and SetNextObstacle receives null.
				DateTime[] nexts = reader.ReadArray(ByteReaderUtils.ReadDateTime);
				if (version < 39) {
					nexts = null;
				}
				obs.SetNextObstacle(nexts);
				// TutorialGravesAdded is optional and is read only when bytes remain in the block.
				if (reader.Left > 0) {
					obs.TutorialGravesAdded = reader.ReadBool();
				}
			} else {
				obs.CreateDefault1();
				user.SetModified(UserBlock.Obstacles);
			}
		}
		/// <summary>
		/// Campaign statuses keyed by 7-bit int ids, each value read by the provider's versioned
		/// reader; WritePveCampaigns is the mirror.
		/// </summary>
		private void ReadPveCampaigns (BelriNex.Model.User.User user, int block, int version, ByteReader reader)
		{
			reader.ReadDictionary<int,CampaignStatus>(user.Pve.Campaigns, ByteReaderUtils.Read7BitEncodedInt, this._readCampaignStatus);
		}
		private bool WritePveCampaigns (BelriNex.Model.User.User user, int block, ByteWriter writer)
		{
			writer.WriteDictionary(user.Pve.Campaigns, ByteWriterUtils.Write7BitEncodedInt, this._writeCampaignStatus);
			return true;
		}
		/// <summary>
		/// Reads id, level, value and collected entries until id -1. Ids beyond the States array
		/// are read and ignored, and before version 15 Collected is taken as the level.
		/// </summary>
		private void ReadAchievements (BelriNex.Model.User.User user, int block, int version, ByteReader reader)
		{
			AchievementState[] states = user.Achievements.States;
			for (;;) {
				int id = reader.Read7BitEncodedInt();
				if (id == -1) {
					break;
				}
				int lvl = reader.Read7BitEncodedInt();
				AchievementState st = new AchievementState {
					Level = lvl,
					Value = reader.Read7BitEncodedLong(),
					Collected = ((version >= 15) ? reader.Read7BitEncodedInt() : lvl)
				};
				if (id < states.Length) {
					states[id] = st;
				}
			}
		}
		/// <summary>
		/// Writes one entry for each AchievementId code, indexing States by the code, then the -1
		/// terminator.
		/// </summary>
		private bool WriteAchievements (BelriNex.Model.User.User user, int block, ByteWriter writer)
		{
			AchievementState[] states = user.Achievements.States;
			foreach (int id in EnumUtils.Codes<AchievementId>()) {
				writer.Write7BitEncodedInt(id);
				writer.Write7BitEncodedInt(states[id].Level);
				writer.Write7BitEncodedLong(states[id].Value);
				writer.Write7BitEncodedInt(states[id].Collected);
			}
			writer.Write7BitEncodedInt(-1);
			return true;
		}
		/// <summary>
		/// Ids are stored one higher so that 0 can end the list; a stored 3 fills slot 2. Ids past
		/// the array are skipped.
		/// </summary>
		private void ReadStatistics (BelriNex.Model.User.User user, int block, int version, ByteReader reader)
		{
			long[] values = user.Statistics.Value;
			for (;;) {
				int id = reader.Read7BitEncodedInt();
				if (id == 0) {
					break;
				}
				id--;
				long val = reader.Read7BitEncodedLong();
				if (id < values.Length) {
					values[id] = val;
				}
			}
			if (version >= 27) {
				user.Statistics.LeagueSeason = reader.Read7BitEncodedInt();
			}
			if (version >= 54) {
				user.Statistics.LastHqUpgrade = reader.ReadDateTime();
			}
		}
		/// <summary>
		/// Writes each StatisticId as id + 1 with its value, then 0, the league season and
		/// LastHqUpgrade. With cheat set, ids 2 and 3 are written one higher than stored.
		/// </summary>
		public static bool WriteStatistics(BelriNex.Model.User.User user, int block, ByteWriter writer, bool cheat)
		{
			long[] values = user.Statistics.Value;
			foreach (int id in EnumUtils.Codes<StatisticId>()) {
				writer.Write7BitEncodedInt(id + 1);
				long val = values[id];
				if (cheat) {
					switch (id) {
					case 2:
					case 3:
						val++;
						break;
					}
				}
				writer.Write7BitEncodedLong(val);
			}
			writer.Write7BitEncodedInt(0);
			writer.Write7BitEncodedInt(user.Statistics.LeagueSeason);
			writer.WriteDateTime(user.Statistics.LastHqUpgrade);
			return true;
		}
		public static bool WriteStatistics (BelriNex.Model.User.User user, int block, ByteWriter writer)
		{
			return WriteStatistics(user, block, writer, false);
		}
		/// <summary>
		/// Chat content is loaded and saved by the user's Chat object itself, with false passed to
		/// Load.
		/// </summary>
		private static void ReadChat (BelriNex.Model.User.User user, int block, int version, ByteReader reader)
		{
			user.Chat.Load(false, reader);
		}
		private static bool WriteChat (BelriNex.Model.User.User user, int block, ByteWriter writer)
		{
			user.Chat.Save(writer);
			return true;
		}
		/// <summary>
		/// For data older than version 30, path events are cleared after the normal map read.
		/// </summary>
		private void ReadMap (BelriNex.Model.User.User user, int block, int version, ByteReader reader)
		{
			this._mapIo.Read(user, block, version, reader);
			if (version < 30) {
				user.Pve.Map.Path.Events.Clear();
			}
		}
		/// <summary>
		/// Before version 30, taken and completed quests that are neither tutorial nor base-helper
		/// quests are removed. Before 38, a completed quest 350 or 460 sets Artifact bit 0x02 or
		/// 0x04.
		/// </summary>
		private void ReadQuests (BelriNex.Model.User.User user, int block, int version, ByteReader reader)
		{
			this._questsIo.Read(user, block, version, reader);
			if (version < 30) {
				// Ids are gathered first so that Taken and Completed are not changed while being
				// enumerated; removeList stays null when nothing matches.
				List<int> removeList = null;
				foreach (int q in user.Pve.Quests.Taken) {
					if (!Quest.IsTutorial(q) && !Quest.IsBaseHelper(q)) {
						Utils.CreateAndAdd<List<int>,int>(ref removeList, q);
					}
				}
				foreach (int q in user.Pve.Quests.Completed) {
					if (!Quest.IsTutorial(q) && !Quest.IsBaseHelper(q)) {
						Utils.CreateAndAdd<List<int>,int>(ref removeList, q);
					}
				}
				if (removeList != null) {
					foreach (int q in removeList) {
						user.Pve.Quests.Taken.Remove(q);
						user.Pve.Quests.Completed.Remove(q);
					}
				}
			}
			if (version < 38) {
				if (user.Pve.Quests.Completed.Contains(350)) {
					user.Pve.Quests.Artifact |= 0x02;
				}
				if (user.Pve.Quests.Completed.Contains(460)) {
					user.Pve.Quests.Artifact |= 0x04;
				}
			}
		}
		/// <summary>
		/// Reads the active layout number, then layouts until a count of -1; each layout is a
		/// position count followed by that many positions, and is appended to the city's layouts.
		/// </summary>
		private void ReadLayouts (BelriNex.Model.User.User user, int block, int version, ByteReader reader)
		{
			user.City.ActiveLayout = reader.Read7BitEncodedInt();
			for (;;) {
				int n = reader.Read7BitEncodedInt();
				if (n == -1) {
					break;
				}
				Layout layout = new Layout();
				for (int i = 0; i != n; i++) {
					layout.Position.Add(CoordinateUtils.ReadPosition(reader));
				}
				user.City.Layouts.Add(layout);
			}
		}
		private bool WriteLayouts (BelriNex.Model.User.User user, int block, ByteWriter writer)
		{
			// Mangled output writes nothing and returns false for this block.
			if (!this._mangled) {
				writer.Write7BitEncodedInt(user.City.ActiveLayout);
				foreach (Layout layout in user.City.Layouts) {
					writer.Write7BitEncodedInt(layout.Position.Count);
					foreach (FVector pos in layout.Position) {
						CoordinateUtils.WritePosition(writer, pos);
					}
				}
				writer.Write7BitEncodedInt(-1);
				return true;
			} else {
				return false;
			}
		}
		/// <summary>
		/// Reads extra data into constructed buildings whose ExtraBlock equals this block, in
		/// building order, which must match the order WriteCommon used.
		/// </summary>
		private void ReadCommon (BelriNex.Model.User.User user, int block, int version, ByteReader reader)
		{
			// For data older than version 53, finding a HeroPlaceBuilding through
			// ConstructedBuilding skips the whole block.
			if (version < 53) {
				HeroPlaceBuilding heroPlaceBuilding = BuildingsUtils.ConstructedBuilding<HeroPlaceBuilding>(user.City.Buildings, 0);
				if (heroPlaceBuilding != null) {
					return;
				}
			}
			foreach (Building b in user.City.Buildings) {
				if (b.Constructed && b.ExtraBlock == block) {
					// An empty remainder is logged as missing data, except for towers and hero
					// place buildings.
					if (reader.Left > 0) {
						this._buildingSerialization.ReadExtra(version, reader, b);
					} else if (!(b is TowerBuilding) && !(b is HeroPlaceBuilding)) {
						this._log.Error("Extra data missing for {0} of {1}", b, user.Id);
					}
				}
			}
		}
		/// <summary>
		/// Returns true only when at least one constructed building wrote extra data for this
		/// block.
		/// </summary>
		private bool WriteCommon (BelriNex.Model.User.User user, int block, ByteWriter writer)
		{
			bool hasExtraData = false;
			foreach (Building b in user.City.Buildings) {
				if (b.Constructed && b.ExtraBlock == block) {
					this._buildingSerialization.WriteExtra(writer, b);
					hasExtraData = true;
				}
			}
			return hasExtraData;
		}
	}
}
