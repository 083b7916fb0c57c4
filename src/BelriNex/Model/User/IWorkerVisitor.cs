/*
 * Two-case visitor that tells building workers from obstacle workers.
 */
namespace BelriNex.Model.User {
    public interface IWorkerVisitor {
        void Visit(WorkerBuilding worker);
        void Visit(WorkerObstacle worker);
    }
}
