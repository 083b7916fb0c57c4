/*
 * Turns each ICity call into an encoded message and hands it to an IVoidInvoker, so callers drive
 * a city object through the interface without touching the wire format. Every method takes a
 * ByteWriter from ThisThread.Writer() and writes a method ordinal and a fixed 32-bit constant. It
 * then writes the call's arguments in parameter order and passes the writer to Invoke, together
 * with the proxy's ObjectId and the value 16. No method returns data or reads a reply, and the
 * proxy holds only the invoker and target id it was built with. All methods except ServerCity and
 * ChangeHero write a CommandHeader through CityIo before their arguments.
 */
namespace BelriNex.Common.Net.RPC {
    public sealed class CityProxy : ICity {
        /// <summary>
        /// Receives every encoded call. It is stored as given with no null check, so a null invoker
        /// is noticed only when the first method call throws NullReferenceException at Invoke,
        /// after the message has already been written.
        /// </summary>
        private readonly global::Common.Net.IVoidInvoker _invoker;
        /// <summary>
        /// Target of every call: each method passes this same id to Invoke, so all traffic through
        /// one proxy addresses one object; reaching a different object needs a new proxy.
        /// </summary>
        readonly global::Common.Nexus.ObjectId _id;
        public CityProxy(
            global::Common.Net.IVoidInvoker invoker,
            global::Common.Nexus.ObjectId id)
        {
            _invoker = invoker;
            _id = id;
        }
        /// <summary>
        /// Static factory that does exactly what the constructor does. Unlike a constructor, it can
        /// be passed around as a method group.
        /// </summary>
        public static CityProxy Instantiate(
            global::Common.Net.IVoidInvoker invoker,
            global::Common.Nexus.ObjectId id) {
            return new CityProxy(invoker, id);
        }
        /// <summary>
        /// Payload after the header: the building type as a 7-bit int, the FVector position written
        /// by FVectorIo, then the Rotation enum cast to int. Because the enum's numeric value is
        /// what gets sent, renumbering Rotation members changes the bytes produced.
        /// </summary>
        public void Build(
            BelriNex.Common.Net.CommandHeader header,
            int type,
            global::Common.Geometry.FVector position,
            global::Common.Geometry.Rotation rotation)
        {
            // The writes from here down to Invoke, in this exact order, are the message body this
            // method produces. The fields carry no tags, so their sequence and types are the whole
            // format.
            global::Common.Nexus.ByteWriter w = global::Common.Nexus.ThisThread.Writer();
            // Ordinal 1. Across this class the ordinals run 1 to 40 in declaration order, one per
            // method, and no two methods write the same ordinal or the same constant.
            w.Write7BitEncodedInt(1);
            // Written with WriteUInt32 rather than the variable-length encoding used for the
            // ordinal. Each method has its own value here, and changing it changes the bytes that
            // every call of this method sends.
            w.WriteUInt32(3057021738);
            // The header always comes directly after the constant and before any argument;
            // CityIo.WriteCommandHeader decides how it is laid out.
            BelriNex.Common.Net.RPC.CityIo.WriteCommandHeader(w, header);
            w.Write7BitEncodedInt(type);
            global::Common.Geometry.FVectorIo.WriteFVector(w, position);
            w.Write7BitEncodedInt((int)rotation);
            // Hands the filled writer to the invoker, addressed to _id. Nothing comes back to the
            // caller, so success or failure of the remote action is not visible from this method.
            _invoker.Invoke(16, _id, w);
        }
        /// <summary>
        /// Same body shape as Build, but the first int is an index rather than a type; the position
        /// and rotation are encoded identically.
        /// </summary>
        public void Move(
            BelriNex.Common.Net.CommandHeader header,
            int index,
            global::Common.Geometry.FVector p,
            global::Common.Geometry.Rotation rotation)
        {
            global::Common.Nexus.ByteWriter w = global::Common.Nexus.ThisThread.Writer();
            w.Write7BitEncodedInt(2);
            w.WriteUInt32(2366338959);
            BelriNex.Common.Net.RPC.CityIo.WriteCommandHeader(w, header);
            w.Write7BitEncodedInt(index);
            global::Common.Geometry.FVectorIo.WriteFVector(w, p);
            w.Write7BitEncodedInt((int)rotation);
            _invoker.Invoke(16, _id, w);
        }
        /// <summary>
        /// Header plus one 7-bit index. Several later methods, for example Upgrade, ImmediateBuild,
        /// ReloadTrap and ApplyLayout, send this same shape and differ only in ordinal and
        /// constant.
        /// </summary>
        public void Collect(
            BelriNex.Common.Net.CommandHeader header,
            int index)
        {
            global::Common.Nexus.ByteWriter w = global::Common.Nexus.ThisThread.Writer();
            w.Write7BitEncodedInt(3);
            w.WriteUInt32(235946785);
            BelriNex.Common.Net.RPC.CityIo.WriteCommandHeader(w, header);
            w.Write7BitEncodedInt(index);
            _invoker.Invoke(16, _id, w);
        }
        /// <summary>
        /// Index only; the layout matches Collect under ordinal 4.
        /// </summary>
        public void Upgrade(
            BelriNex.Common.Net.CommandHeader header,
            int index)
        {
            global::Common.Nexus.ByteWriter w = global::Common.Nexus.ThisThread.Writer();
            w.Write7BitEncodedInt(4);
            w.WriteUInt32(1976592663);
            BelriNex.Common.Net.RPC.CityIo.WriteCommandHeader(w, header);
            w.Write7BitEncodedInt(index);
            _invoker.Invoke(16, _id, w);
        }
        /// <summary>
        /// Writes index, id and count as three separate 7-bit ints in that order, then the
        /// ProducerState through CityIo. All three are plain ints, so swapping id and count at a
        /// call site still encodes without any error.
        /// </summary>
        public void Produce(
            BelriNex.Common.Net.CommandHeader header,
            int index,
            int id,
            int count,
            BelriNex.Model.User.ProducerState state)
        {
            global::Common.Nexus.ByteWriter w = global::Common.Nexus.ThisThread.Writer();
            w.Write7BitEncodedInt(5);
            w.WriteUInt32(1573511064);
            BelriNex.Common.Net.RPC.CityIo.WriteCommandHeader(w, header);
            w.Write7BitEncodedInt(index);
            w.Write7BitEncodedInt(id);
            w.Write7BitEncodedInt(count);
            BelriNex.Common.Net.RPC.CityIo.WriteProducerState(w, state);
            _invoker.Invoke(16, _id, w);
        }
        /// <summary>
        /// The WeaponType goes out as its int value, between the index and the id.
        /// </summary>
        public void Research(
            BelriNex.Common.Net.CommandHeader header,
            int index,
            BelriNex.Model.Types.WeaponType type,
            int id)
        {
            global::Common.Nexus.ByteWriter w = global::Common.Nexus.ThisThread.Writer();
            w.Write7BitEncodedInt(6);
            w.WriteUInt32(1793917426);
            BelriNex.Common.Net.RPC.CityIo.WriteCommandHeader(w, header);
            w.Write7BitEncodedInt(index);
            w.Write7BitEncodedInt((int)type);
            w.Write7BitEncodedInt(id);
            _invoker.Invoke(16, _id, w);
        }
        /// <summary>
        /// Sends the index together with the caller's ProducerState, encoded by the same CityIo
        /// helper that Produce and Dequeue use.
        /// </summary>
        public void ImmediateComplete(
            BelriNex.Common.Net.CommandHeader header,
            int index,
            BelriNex.Model.User.ProducerState state)
        {
            global::Common.Nexus.ByteWriter w = global::Common.Nexus.ThisThread.Writer();
            w.Write7BitEncodedInt(7);
            w.WriteUInt32(3535534954);
            BelriNex.Common.Net.RPC.CityIo.WriteCommandHeader(w, header);
            w.Write7BitEncodedInt(index);
            BelriNex.Common.Net.RPC.CityIo.WriteProducerState(w, state);
            _invoker.Invoke(16, _id, w);
        }
        /// <summary>
        /// Index only, under ordinal 8.
        /// </summary>
        public void ImmediateBuild(
            BelriNex.Common.Net.CommandHeader header,
            int index)
        {
            global::Common.Nexus.ByteWriter w = global::Common.Nexus.ThisThread.Writer();
            w.Write7BitEncodedInt(8);
            w.WriteUInt32(3250984124);
            BelriNex.Common.Net.RPC.CityIo.WriteCommandHeader(w, header);
            w.Write7BitEncodedInt(index);
            _invoker.Invoke(16, _id, w);
        }
        /// <summary>
        /// The only payload is a worker index, not a building index, although both are encoded the
        /// same way.
        /// </summary>
        public void Cancel(
            BelriNex.Common.Net.CommandHeader header,
            int workerIndex)
        {
            global::Common.Nexus.ByteWriter w = global::Common.Nexus.ThisThread.Writer();
            w.Write7BitEncodedInt(9);
            w.WriteUInt32(144123693);
            BelriNex.Common.Net.RPC.CityIo.WriteCommandHeader(w, header);
            w.Write7BitEncodedInt(workerIndex);
            _invoker.Invoke(16, _id, w);
        }
        /// <summary>
        /// Same layout as Produce with unitIndex in place of id: index, unitIndex, count, then the
        /// ProducerState.
        /// </summary>
        public void Dequeue(
            BelriNex.Common.Net.CommandHeader header,
            int index,
            int unitIndex,
            int count,
            BelriNex.Model.User.ProducerState state)
        {
            global::Common.Nexus.ByteWriter w = global::Common.Nexus.ThisThread.Writer();
            w.Write7BitEncodedInt(10);
            w.WriteUInt32(2360667992);
            BelriNex.Common.Net.RPC.CityIo.WriteCommandHeader(w, header);
            w.Write7BitEncodedInt(index);
            w.Write7BitEncodedInt(unitIndex);
            w.Write7BitEncodedInt(count);
            BelriNex.Common.Net.RPC.CityIo.WriteProducerState(w, state);
            _invoker.Invoke(16, _id, w);
        }
        /// <summary>
        /// The name is written by ByteWriter.WriteString, and this method adds no length or content
        /// check of its own.
        /// </summary>
        public void Rename(
            BelriNex.Common.Net.CommandHeader header,
            string name)
        {
            global::Common.Nexus.ByteWriter w = global::Common.Nexus.ThisThread.Writer();
            w.Write7BitEncodedInt(11);
            w.WriteUInt32(2270467434);
            BelriNex.Common.Net.RPC.CityIo.WriteCommandHeader(w, header);
            w.WriteString(name);
            _invoker.Invoke(16, _id, w);
        }
        /// <summary>
        /// Country is a plain int here, not an enum, so the proxy places no limit on its range.
        /// </summary>
        public void ChangeCountry(
            BelriNex.Common.Net.CommandHeader header,
            int country)
        {
            global::Common.Nexus.ByteWriter w = global::Common.Nexus.ThisThread.Writer();
            w.Write7BitEncodedInt(12);
            w.WriteUInt32(3374869445);
            BelriNex.Common.Net.RPC.CityIo.WriteCommandHeader(w, header);
            w.Write7BitEncodedInt(country);
            _invoker.Invoke(16, _id, w);
        }
        /// <summary>
        /// The ResourceId travels as its int value, followed by the count and then the featured
        /// flag written as a bool.
        /// </summary>
        public void BuyResource(
            BelriNex.Common.Net.CommandHeader header,
            BelriNex.Model.Types.ResourceId resource,
            int count,
            bool featured)
        {
            global::Common.Nexus.ByteWriter w = global::Common.Nexus.ThisThread.Writer();
            w.Write7BitEncodedInt(13);
            w.WriteUInt32(563599666);
            BelriNex.Common.Net.RPC.CityIo.WriteCommandHeader(w, header);
            w.Write7BitEncodedInt((int)resource);
            w.Write7BitEncodedInt(count);
            w.WriteBool(featured);
            _invoker.Invoke(16, _id, w);
        }
        /// <summary>
        /// The shield length is encoded by ByteWriterUtils.WriteTimeSpan. The proxy does not check
        /// for a zero or negative span.
        /// </summary>
        public void BuyShield(
            BelriNex.Common.Net.CommandHeader header,
            System.TimeSpan length)
        {
            global::Common.Nexus.ByteWriter w = global::Common.Nexus.ThisThread.Writer();
            w.Write7BitEncodedInt(14);
            w.WriteUInt32(2852943893);
            BelriNex.Common.Net.RPC.CityIo.WriteCommandHeader(w, header);
            global::Common.Nexus.ByteWriterUtils.WriteTimeSpan(w, length);
            _invoker.Invoke(16, _id, w);
        }
        /// <summary>
        /// Count only. No sign check is made, so a negative count is encoded exactly as given.
        /// </summary>
        public void BuyGems(
            BelriNex.Common.Net.CommandHeader header,
            int count)
        {
            global::Common.Nexus.ByteWriter w = global::Common.Nexus.ThisThread.Writer();
            w.Write7BitEncodedInt(15);
            w.WriteUInt32(4128154868);
            BelriNex.Common.Net.RPC.CityIo.WriteCommandHeader(w, header);
            w.Write7BitEncodedInt(count);
            _invoker.Invoke(16, _id, w);
        }
        /// <summary>
        /// Nothing follows the header. ResetShield, ResetSendToReserve and CollectClanWarReward
        /// likewise send just ordinal, constant and header.
        /// </summary>
        public void ClearRecentDefences(
            BelriNex.Common.Net.CommandHeader header)
        {
            global::Common.Nexus.ByteWriter w = global::Common.Nexus.ThisThread.Writer();
            w.Write7BitEncodedInt(16);
            w.WriteUInt32(509396068);
            BelriNex.Common.Net.RPC.CityIo.WriteCommandHeader(w, header);
            _invoker.Invoke(16, _id, w);
        }
        /// <summary>
        /// The Weapon value is encoded by WeaponIo, and the clan flag comes after it.
        /// </summary>
        public void DestroyWeapon(
            BelriNex.Common.Net.CommandHeader header,
            BelriNex.Model.Types.Weapon weapon,
            bool clan)
        {
            global::Common.Nexus.ByteWriter w = global::Common.Nexus.ThisThread.Writer();
            w.Write7BitEncodedInt(17);
            w.WriteUInt32(398576338);
            BelriNex.Common.Net.RPC.CityIo.WriteCommandHeader(w, header);
            BelriNex.Model.Types.WeaponIo.WriteWeapon(w, weapon);
            w.WriteBool(clan);
            _invoker.Invoke(16, _id, w);
        }
        /// <summary>
        /// Count only, under ordinal 18.
        /// </summary>
        public void CollectGraves(
            BelriNex.Common.Net.CommandHeader header,
            int count)
        {
            global::Common.Nexus.ByteWriter w = global::Common.Nexus.ThisThread.Writer();
            w.Write7BitEncodedInt(18);
            w.WriteUInt32(4151090394);
            BelriNex.Common.Net.RPC.CityIo.WriteCommandHeader(w, header);
            w.Write7BitEncodedInt(count);
            _invoker.Invoke(16, _id, w);
        }
        /// <summary>
        /// Sends the index first and then the caller's ObstaclesInfo, written by
        /// CityIo.WriteObstaclesInfo.
        /// </summary>
        public void RemoveObstacle(
            BelriNex.Common.Net.CommandHeader header,
            int index,
            BelriNex.Model.User.ObstaclesInfo info)
        {
            global::Common.Nexus.ByteWriter w = global::Common.Nexus.ThisThread.Writer();
            w.Write7BitEncodedInt(19);
            w.WriteUInt32(82804019);
            BelriNex.Common.Net.RPC.CityIo.WriteCommandHeader(w, header);
            w.Write7BitEncodedInt(index);
            BelriNex.Common.Net.RPC.CityIo.WriteObstaclesInfo(w, info);
            _invoker.Invoke(16, _id, w);
        }
        /// <summary>
        /// Index only, under ordinal 20.
        /// </summary>
        public void ReloadTrap(
            BelriNex.Common.Net.CommandHeader header,
            int index)
        {
            global::Common.Nexus.ByteWriter w = global::Common.Nexus.ThisThread.Writer();
            w.Write7BitEncodedInt(20);
            w.WriteUInt32(3584475758);
            BelriNex.Common.Net.RPC.CityIo.WriteCommandHeader(w, header);
            w.Write7BitEncodedInt(index);
            _invoker.Invoke(16, _id, w);
        }
        /// <summary>
        /// The AchievementId is cast to int. Achieved below writes the same kind of id followed by
        /// a level.
        /// </summary>
        public void CollectAchievement(
            BelriNex.Common.Net.CommandHeader header,
            BelriNex.Model.Config.AchievementId achievement)
        {
            global::Common.Nexus.ByteWriter w = global::Common.Nexus.ThisThread.Writer();
            w.Write7BitEncodedInt(21);
            w.WriteUInt32(4143912617);
            BelriNex.Common.Net.RPC.CityIo.WriteCommandHeader(w, header);
            w.Write7BitEncodedInt((int)achievement);
            _invoker.Invoke(16, _id, w);
        }
        /// <summary>
        /// Index, then the reuse flag as a bool.
        /// </summary>
        public void Boost(
            BelriNex.Common.Net.CommandHeader header,
            int index,
            bool reuse)
        {
            global::Common.Nexus.ByteWriter w = global::Common.Nexus.ThisThread.Writer();
            w.Write7BitEncodedInt(22);
            w.WriteUInt32(2277312928);
            BelriNex.Common.Net.RPC.CityIo.WriteCommandHeader(w, header);
            w.Write7BitEncodedInt(index);
            w.WriteBool(reuse);
            _invoker.Invoke(16, _id, w);
        }
        /// <summary>
        /// Takes a description id rather than a building index; it is encoded as a single 7-bit
        /// int.
        /// </summary>
        public void BoostAll(
            BelriNex.Common.Net.CommandHeader header,
            int descriptionId)
        {
            global::Common.Nexus.ByteWriter w = global::Common.Nexus.ThisThread.Writer();
            w.Write7BitEncodedInt(23);
            w.WriteUInt32(259900212);
            BelriNex.Common.Net.RPC.CityIo.WriteCommandHeader(w, header);
            w.Write7BitEncodedInt(descriptionId);
            _invoker.Invoke(16, _id, w);
        }
        /// <summary>
        /// The index comes before the Layout body written by CityIo.WriteLayout, whereas
        /// ApplyLayout sends the index alone.
        /// </summary>
        public void UpdateLayout(
            BelriNex.Common.Net.CommandHeader header,
            int index,
            BelriNex.Model.User.Layout layout)
        {
            global::Common.Nexus.ByteWriter w = global::Common.Nexus.ThisThread.Writer();
            w.Write7BitEncodedInt(24);
            w.WriteUInt32(3911567129);
            BelriNex.Common.Net.RPC.CityIo.WriteCommandHeader(w, header);
            w.Write7BitEncodedInt(index);
            BelriNex.Common.Net.RPC.CityIo.WriteLayout(w, layout);
            _invoker.Invoke(16, _id, w);
        }
        /// <summary>
        /// Index only, under ordinal 25.
        /// </summary>
        public void ApplyLayout(
            BelriNex.Common.Net.CommandHeader header,
            int index)
        {
            global::Common.Nexus.ByteWriter w = global::Common.Nexus.ThisThread.Writer();
            w.Write7BitEncodedInt(25);
            w.WriteUInt32(1336875032);
            BelriNex.Common.Net.RPC.CityIo.WriteCommandHeader(w, header);
            w.Write7BitEncodedInt(index);
            _invoker.Invoke(16, _id, w);
        }
        /// <summary>
        /// One of the two methods with no CommandHeader. After the constant, the message goes
        /// straight to the DateTime from ByteWriterUtils.WriteDateTime, then the full flag and then
        /// the obstacles flag.
        /// </summary>
        public void ServerCity(
            System.DateTime when,
            bool full,
            bool obstacles)
        {
            global::Common.Nexus.ByteWriter w = global::Common.Nexus.ThisThread.Writer();
            w.Write7BitEncodedInt(26);
            w.WriteUInt32(2627995198);
            global::Common.Nexus.ByteWriterUtils.WriteDateTime(w, when);
            w.WriteBool(full);
            w.WriteBool(obstacles);
            _invoker.Invoke(16, _id, w);
        }
        /// <summary>
        /// The achievement id as an int, followed by its level, both 7-bit encoded.
        /// </summary>
        public void Achieved(
            BelriNex.Common.Net.CommandHeader header,
            BelriNex.Model.Config.AchievementId achievement,
            int level)
        {
            global::Common.Nexus.ByteWriter w = global::Common.Nexus.ThisThread.Writer();
            w.Write7BitEncodedInt(27);
            w.WriteUInt32(3130082858);
            BelriNex.Common.Net.RPC.CityIo.WriteCommandHeader(w, header);
            w.Write7BitEncodedInt((int)achievement);
            w.Write7BitEncodedInt(level);
            _invoker.Invoke(16, _id, w);
        }
        /// <summary>
        /// Writes the DateTime, then the key through WriteBytesWithLen, which carries its length
        /// with the bytes. RemoveSpells uses the identical layout under its own ordinal and
        /// constant.
        /// </summary>
        public void RemoveTroops(
            BelriNex.Common.Net.CommandHeader header,
            System.DateTime now,
            byte[] key)
        {
            global::Common.Nexus.ByteWriter w = global::Common.Nexus.ThisThread.Writer();
            w.Write7BitEncodedInt(28);
            w.WriteUInt32(3148524145);
            BelriNex.Common.Net.RPC.CityIo.WriteCommandHeader(w, header);
            global::Common.Nexus.ByteWriterUtils.WriteDateTime(w, now);
            w.WriteBytesWithLen(key);
            _invoker.Invoke(16, _id, w);
        }
        public void RemoveSpells(
            BelriNex.Common.Net.CommandHeader header,
            System.DateTime now,
            byte[] key)
        {
            global::Common.Nexus.ByteWriter w = global::Common.Nexus.ThisThread.Writer();
            w.Write7BitEncodedInt(29);
            w.WriteUInt32(523512233);
            BelriNex.Common.Net.RPC.CityIo.WriteCommandHeader(w, header);
            global::Common.Nexus.ByteWriterUtils.WriteDateTime(w, now);
            w.WriteBytesWithLen(key);
            _invoker.Invoke(16, _id, w);
        }
        /// <summary>
        /// Nothing follows the header, under ordinal 30.
        /// </summary>
        public void CollectClanWarReward(
            BelriNex.Common.Net.CommandHeader header)
        {
            global::Common.Nexus.ByteWriter w = global::Common.Nexus.ThisThread.Writer();
            w.Write7BitEncodedInt(30);
            w.WriteUInt32(1066230244);
            BelriNex.Common.Net.RPC.CityIo.WriteCommandHeader(w, header);
            _invoker.Invoke(16, _id, w);
        }
        /// <summary>
        /// Index then mode, both plain 7-bit ints with no range check.
        /// </summary>
        public void ChangeTowerMode(
            BelriNex.Common.Net.CommandHeader header,
            int index,
            int mode)
        {
            global::Common.Nexus.ByteWriter w = global::Common.Nexus.ThisThread.Writer();
            w.Write7BitEncodedInt(31);
            w.WriteUInt32(654205075);
            BelriNex.Common.Net.RPC.CityIo.WriteCommandHeader(w, header);
            w.Write7BitEncodedInt(index);
            w.Write7BitEncodedInt(mode);
            _invoker.Invoke(16, _id, w);
        }
        /// <summary>
        /// Level only, under ordinal 32.
        /// </summary>
        public void GiveRobotsReward(
            BelriNex.Common.Net.CommandHeader header,
            int level)
        {
            global::Common.Nexus.ByteWriter w = global::Common.Nexus.ThisThread.Writer();
            w.Write7BitEncodedInt(32);
            w.WriteUInt32(439953586);
            BelriNex.Common.Net.RPC.CityIo.WriteCommandHeader(w, header);
            w.Write7BitEncodedInt(level);
            _invoker.Invoke(16, _id, w);
        }
        /// <summary>
        /// The WeaponType as an int, then the weapon id; unlike Research, no building index is
        /// sent.
        /// </summary>
        public void UpgradeWeaponOffer(
            BelriNex.Common.Net.CommandHeader header,
            BelriNex.Model.Types.WeaponType type,
            int weaponId)
        {
            global::Common.Nexus.ByteWriter w = global::Common.Nexus.ThisThread.Writer();
            w.Write7BitEncodedInt(33);
            w.WriteUInt32(2142205933);
            BelriNex.Common.Net.RPC.CityIo.WriteCommandHeader(w, header);
            w.Write7BitEncodedInt((int)type);
            w.Write7BitEncodedInt(weaponId);
            _invoker.Invoke(16, _id, w);
        }
        public void ResetShield(
            BelriNex.Common.Net.CommandHeader header)
        {
            global::Common.Nexus.ByteWriter w = global::Common.Nexus.ThisThread.Writer();
            w.Write7BitEncodedInt(34);
            w.WriteUInt32(476369057);
            BelriNex.Common.Net.RPC.CityIo.WriteCommandHeader(w, header);
            _invoker.Invoke(16, _id, w);
        }
        /// <summary>
        /// Unit id only, under ordinal 35.
        /// </summary>
        public void SendToReserve(
            BelriNex.Common.Net.CommandHeader header,
            int unitId)
        {
            global::Common.Nexus.ByteWriter w = global::Common.Nexus.ThisThread.Writer();
            w.Write7BitEncodedInt(35);
            w.WriteUInt32(1098223845);
            BelriNex.Common.Net.RPC.CityIo.WriteCommandHeader(w, header);
            w.Write7BitEncodedInt(unitId);
            _invoker.Invoke(16, _id, w);
        }
        public void ResetSendToReserve(
            BelriNex.Common.Net.CommandHeader header)
        {
            global::Common.Nexus.ByteWriter w = global::Common.Nexus.ThisThread.Writer();
            w.Write7BitEncodedInt(36);
            w.WriteUInt32(594258049);
            BelriNex.Common.Net.RPC.CityIo.WriteCommandHeader(w, header);
            _invoker.Invoke(16, _id, w);
        }
        /// <summary>
        /// The other method without a CommandHeader: index, hero and level follow the constant
        /// directly, so this call carries no header at all.
        /// </summary>
        public void ChangeHero(
            int index,
            int hero,
            int level)
        {
            global::Common.Nexus.ByteWriter w = global::Common.Nexus.ThisThread.Writer();
            w.Write7BitEncodedInt(37);
            w.WriteUInt32(2360305012);
            w.Write7BitEncodedInt(index);
            w.Write7BitEncodedInt(hero);
            w.Write7BitEncodedInt(level);
            _invoker.Invoke(16, _id, w);
        }
        /// <summary>
        /// The offer id string goes first and the DateTime second; swapping the order of these
        /// writes changes the message format.
        /// </summary>
        public void OfferTransfer(
            BelriNex.Common.Net.CommandHeader header,
            string lastOfferId,
            System.DateTime offerLastStart)
        {
            global::Common.Nexus.ByteWriter w = global::Common.Nexus.ThisThread.Writer();
            w.Write7BitEncodedInt(38);
            w.WriteUInt32(1663463437);
            BelriNex.Common.Net.RPC.CityIo.WriteCommandHeader(w, header);
            w.WriteString(lastOfferId);
            global::Common.Nexus.ByteWriterUtils.WriteDateTime(w, offerLastStart);
            _invoker.Invoke(16, _id, w);
        }
        /// <summary>
        /// The whole SpecialOffer is encoded by SpecialOfferIo, directly after the header.
        /// </summary>
        public void OfferStart(
            BelriNex.Common.Net.CommandHeader header,
            BelriNex.Model.Config.SpecialOffer offer)
        {
            global::Common.Nexus.ByteWriter w = global::Common.Nexus.ThisThread.Writer();
            w.Write7BitEncodedInt(39);
            w.WriteUInt32(2517804265);
            BelriNex.Common.Net.RPC.CityIo.WriteCommandHeader(w, header);
            BelriNex.Model.Config.SpecialOfferIo.WriteSpecialOffer(w, offer);
            _invoker.Invoke(16, _id, w);
        }
        /// <summary>
        /// Although the header parameter is named pushCommand, it is written exactly like every
        /// other header, and the bought flag follows it.
        /// </summary>
        public void ResetOffer(
            BelriNex.Common.Net.CommandHeader pushCommand,
            bool bought)
        {
            global::Common.Nexus.ByteWriter w = global::Common.Nexus.ThisThread.Writer();
            w.Write7BitEncodedInt(40);
            w.WriteUInt32(2137913154);
            BelriNex.Common.Net.RPC.CityIo.WriteCommandHeader(w, pushCommand);
            w.WriteBool(bought);
            _invoker.Invoke(16, _id, w);
        }
    }
}
