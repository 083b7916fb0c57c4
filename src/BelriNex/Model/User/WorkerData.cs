/*
 * Records a worker's type, start time and an index.
 */
using System;

namespace BelriNex.Model.User {
    internal struct WorkerData {
        public int Type;
        public DateTime StartTime;
        public int Index;
    }
}
