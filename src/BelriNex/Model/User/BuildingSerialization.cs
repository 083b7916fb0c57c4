/*
 * Writes and reads a building's saved bytes in two parts: a fixed header, then extra data that
 * depends on the building type. The extra part goes through a visitor for each type. Writers
 * always produce the newest layout, while readers take a format version and skip fields older
 * streams lack, leaving those properties unchanged or false. WriteHeader starts with the
 * description id but ReadHeader starts at the level, so the caller must read the id byte before
 * calling ReadHeader. One reader and one writer visitor are kept per thread and rebound on every
 * call.
 */
using System;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using UnityEngine;

namespace BelriNex.Model.User {
    /// <summary>
    /// Field order here is the wire format: the writer and reader for each type must stay in step.
    /// </summary>
    public class BuildingSerialization {
        [ThreadStatic] private static ExtraReader _extraReader;
        [ThreadStatic] private static ExtraWriter _extraWriter;

        /// <summary>
        /// The id, level and rotation each take one byte, with the rotation enum cast to int.
        /// </summary>
        public void WriteHeader(ByteWriter writer, Building building) {
            writer.WriteUInt8(building.Description.Id);
            writer.WriteUInt8(building.Level);
            CoordinateUtils.WritePosition(writer, building.Position);
            writer.WriteUInt8((int) building.Rotation);
        }

        /// <summary>
        /// Expects the stream to be positioned just after the description id, and reads level,
        /// position and rotation in the order WriteHeader wrote them.
        /// </summary>
        public void ReadHeader(int version, ByteReader reader, Building building) {
            building.Level = reader.ReadUInt8();
            building.Position = CoordinateUtils.ReadPosition(reader);
            building.Rotation = (Rotation) reader.ReadUInt8();
        }

        /// <summary>
        /// The per-thread reader is rebound to this version and stream before each use, so an
        /// earlier call's stream is never read.
        /// </summary>
        public void ReadExtra(int version, ByteReader reader, Building building) {
            if (_extraReader == null) _extraReader = new ExtraReader();
            _extraReader.Bind(version, reader);
            building.Accept(_extraReader);
        }

        public void WriteExtra(ByteWriter writer, Building building) {
            if (_extraWriter == null) _extraWriter = new ExtraWriter();
            _extraWriter.Bind(writer);
            building.Accept(_extraWriter);
        }

        private class ExtraReader : IBuildingVisitor {
            private int _version;
            private ByteReader _reader;

            public void Bind(int version, ByteReader reader) {
                _version = version;
                _reader = reader;
            }

            public void Visit(ProducerBuilding building) {
                building.ProductionStart = _reader.ReadDateTime();
                _reader.ReadCollection(building.Queue, QueuedProductionIo.ReadQueuedProduction);
                // Boost fields exist only from version 18; older data leaves BoostStart, BoostStop
                // and BoostLeft unchanged.
                if (_version >= 18) {
                    building.BoostStart = _reader.ReadDateTime();
                    building.BoostStop = _reader.ReadDateTime();
                    building.BoostLeft = _reader.ReadTimeSpan();
                }
                // Streams before version 21 have no pause flag, so Paused becomes false without
                // reading a byte.
                building.Paused = _version >= 21 && _reader.ReadBool();
            }

            public void Visit(MineBuilding building) {
                building.ProductionStart = _reader.ReadDateTime();
                // Mine boost times were added in version 17.
                if (_version >= 17) {
                    building.BoostStart = _reader.ReadDateTime();
                    building.BoostStop = _reader.ReadDateTime();
                }
            }

            public void Visit(TrapBuilding building) {
                // Before version 16 no flag is stored, and Disarmed keeps its current value.
                if (_version >= 16) {
                    building.Disarmed = _reader.ReadBool();
                }
            }

            public void Visit(LaboratoryBuilding building) {
                building.ResearchStart = _reader.ReadDateTime();
                // A default DateTime means no research, and in that case the type, id and level
                // are not in the stream.
                if (building.ResearchStart != new DateTime()) {
                    building.ResearchType = (WeaponType) _reader.Read7BitEncodedInt();
                    building.ResearchId = _reader.Read7BitEncodedInt();
                    building.ResearchLevel = _reader.Read7BitEncodedInt();
                }
            }

            public void Visit(ClanBunkerBuilding building) {
                building.Resources = _reader.ReadResources();
            }

            public void Visit(TowerBuilding building) {
                // Mode is stored only from version 0x2b, and only for the air sweeper and XBow
                // turrets.
                if (_version >= 0x2b) {
                    if (building.Description.SpecialType == SpecialBuilding.TurretAirSweeper || building.Description.SpecialType == SpecialBuilding.TurretXBow) {
                        building.Mode = _reader.Read7BitEncodedInt();
                    }
                }
            }

            /// <summary>
            /// Storage, builder, camp, ship and wall buildings have no extra bytes; adding fields
            /// here needs matching writes and a version gate.
            /// </summary>
            public void Visit(StorageBuilding building) {
            }

            public void Visit(BuilderBuilding building) {
            }

            public void Visit(CampBuilding building) {
            }

            public void Visit(ShipBuilding building) {
            }

            public void Visit(WallBuilding building) {
            }

            public void Visit(HeroPlaceBuilding building) {
                // HeroId is present only from version 0x34.
                if (_version >= 0x34) {
                    building.HeroId = _reader.Read7BitEncodedInt();
                }
            }
        }

        /// <summary>
        /// Writes every field with no version checks, so data it produces must be read with a
        /// version at least as new as the newest gate in ExtraReader.
        /// </summary>
        private class ExtraWriter : IBuildingVisitor {
            private ByteWriter _writer;

            public void Bind(ByteWriter writer) {
                _writer = writer;
            }

            public void Visit(TrapBuilding building) {
                _writer.WriteBool(building.Disarmed);
            }

            public void Visit(ProducerBuilding building) {
                _writer.WriteDateTime(building.ProductionStart);
                _writer.WriteCollection(building.Queue, QueuedProductionIo.WriteQueuedProduction);
                _writer.WriteDateTime(building.BoostStart);
                _writer.WriteDateTime(building.BoostStop);
                _writer.WriteTimeSpan(building.BoostLeft);
                // Paused is written last, matching its position in ExtraReader.
                _writer.WriteBool(building.Paused);
            }

            public void Visit(MineBuilding building) {
                _writer.WriteDateTime(building.ProductionStart);
                _writer.WriteDateTime(building.BoostStart);
                _writer.WriteDateTime(building.BoostStop);
            }

            public void Visit(LaboratoryBuilding building) {
                _writer.WriteDateTime(building.ResearchStart);
                // The same condition as the reader decides whether the research details follow.
                if (building.ResearchStart != new DateTime()) {
                    _writer.Write7BitEncodedInt((int) building.ResearchType);
                    _writer.Write7BitEncodedInt(building.ResearchId);
                    _writer.Write7BitEncodedInt(building.ResearchLevel);
                }
            }

            public void Visit(ClanBunkerBuilding building) {
                _writer.WriteResources(building.Resources);
            }

            public void Visit(TowerBuilding building) {
                if (building.Description.SpecialType == SpecialBuilding.TurretAirSweeper || building.Description.SpecialType == SpecialBuilding.TurretXBow) {
                    _writer.Write7BitEncodedInt(building.Mode);
                }
            }

            public void Visit(StorageBuilding building) {
            }

            public void Visit(BuilderBuilding building) {
            }

            public void Visit(CampBuilding building) {
            }

            public void Visit(ShipBuilding building) {
            }

            public void Visit(WallBuilding building) {
            }

            public void Visit(HeroPlaceBuilding building) {
                _writer.Write7BitEncodedInt(building.HeroId);
            }
        }
    }
}
