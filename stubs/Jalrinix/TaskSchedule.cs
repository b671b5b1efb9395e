// Stand-in for the maker's Jalrinix.TaskSchedule module (not served here): calendar tasks, one per source, in memory.
using Jalrinix.TaskSchedule.TaskInstances.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.TaskSchedule.TaskInstances
{
    public enum TaskInstanceSourceType { CheckData = 1 }

    /// 日历任务
    public class TaskInstance : AggregateRoot<Guid>
    {
        public int SourceType { get; set; }
        public Guid SourceTaskInstanceId { get; set; }
        public string Title { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public string Remarks { get; set; }
        public List<Guid> UserIds { get; set; }
    }

    public interface ITaskInstanceAppService : IApplicationService
    {
        Task<Guid> CreateOrUpdateAsync(CreateTaskInstanceDto input);
    }

    public class TaskInstanceAppService(IRepository<TaskInstance, Guid> repository) : ApplicationService, ITaskInstanceAppService
    {
        /// 同一来源（类型 + 来源 id）只有一个日历任务：存在则更新，否则新建
        public virtual async Task<Guid> CreateOrUpdateAsync(CreateTaskInstanceDto input)
        {
            var task = await repository.FindAsync(x => x.SourceType == input.SourceType && x.SourceTaskInstanceId == input.SourceTaskInstanceId);
            var isNew = task == null;
            task ??= new TaskInstance { SourceType = input.SourceType, SourceTaskInstanceId = input.SourceTaskInstanceId };
            task.Title = input.Title; task.StartTime = input.StartTime; task.EndTime = input.EndTime;
            task.Remarks = input.Remarks; task.UserIds = input.UserIds ?? [];
            return (isNew ? await repository.InsertAsync(task) : await repository.UpdateAsync(task)).Id;
        }
    }
}

namespace Jalrinix.TaskSchedule.TaskInstances.Dtos
{
    public class CreateTaskInstanceDto
    {
        public Guid SourceTaskInstanceId { get; set; }
        public int SourceType { get; set; }
        public string Title { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public string Remarks { get; set; }
        public List<Guid> UserIds { get; set; }
    }
}
