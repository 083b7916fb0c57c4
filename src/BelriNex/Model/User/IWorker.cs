/*
 * A worker is a comparable, completable job with a type and an owning Workers, and can be visited
 * or cancelled.
 */
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using System;

namespace BelriNex.Model.User {
    public interface IWorker: IComparable<IWorker>, ICompletable {
        int Type { get; }
        Workers Owner { get; }

        void Accept(IWorkerVisitor visitor);
        void Cancel();
    }
}
