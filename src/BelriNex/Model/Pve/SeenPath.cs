/*
 * Packs two indices into Point: the low 16 bits hold a point index and bits 16–23 hold an event
 * index. Each setter keeps the other index, stores 0 for zero or negative input and truncates
 * larger values to the field width.
 */
using System;
using Common.Nexus;

namespace BelriNex.Model.Pve {
	public struct SeenPath {
		[Version(1)] public int Point;
		public bool Return;

		public int GetPointIndex() {
			return Point & 0xffff;
		}

		public void SetPointIndex(int value) {
			Point = (value <= 0 ? 0 : value & 0xffff) | Point & ~0xffff;
		}

		public int GetEventIndex() {
			return (Point >> 16) & 0xff;
		}

		public void SetEventIndex(int value) {
			Point = (value <= 0 ? 0 : ((value&0xff) << 16)) | Point & 0xffff;
		}

		public override string ToString() {
			return string.Format("{{Point: {0}, Return: {1}}}", Point, Return);
		}

        public override int GetHashCode() {
            return Point + (Return? 1<<27 : 0);
        }
	}
}
