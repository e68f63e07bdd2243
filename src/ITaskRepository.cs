/*
 * Contract for adding a new task and saving changes to an existing one.
 */
namespace EasyTrackerDomainModel
{
    public interface ITaskRepository
    {
        void Insert(Task task);
        void Update(Task task);
    };
}
