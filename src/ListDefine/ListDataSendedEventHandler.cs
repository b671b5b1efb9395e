/*
 * Handles the local event raised when a work list is sent by creating or updating a task instance
 * for it with the CheckData source type. The list's id, name, begin and end times and executor are
 * copied into the DTO. The call runs inside a unit of work. A failure is logged as a warning plus
 * the exception and is not rethrown, so the code raising the event does not see it.
 */
using Jalrinix.TaskSchedule.TaskInstances;
using Jalrinix.TaskSchedule.TaskInstances.Dtos;
using Jalrinix.WorkList.Localization;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;
using Volo.Abp.EventBus;
using Volo.Abp.Uow;

namespace Jalrinix.WorkList.ListDefine;

public class ListDataSendedEventHandler : ILocalEventHandler<ListDataSendedEventData>,
   ITransientDependency
{
    public ILogger<ListDataSendedEventHandler> Logger { get; set; }

    private readonly ITaskInstanceAppService _taskInstanceAppService;
    public ListDataSendedEventHandler(ITaskInstanceAppService taskInstanceAppService)
    {
        _taskInstanceAppService = taskInstanceAppService;
    }

    [UnitOfWork]
    public virtual async Task HandleEventAsync(ListDataSendedEventData eventData)
    {
        try
        {
            // The list name fills both Title and Remarks. If Executor is null, the (Guid) cast
            // throws, which ends in the catch below.
            await _taskInstanceAppService.CreateOrUpdateAsync(new CreateTaskInstanceDto()
            {
                SourceTaskInstanceId = eventData.WorkListData.List.Id,
                SourceType = (int)TaskInstanceSourceType.CheckData,
                Title = eventData.WorkListData.List.Name,
                StartTime = eventData.WorkListData.List.BeginTime,
                EndTime = eventData.WorkListData.List.EndTime,
                Remarks = eventData.WorkListData.List.Name,
                UserIds = [(Guid)eventData.WorkListData.List.Executor]
            });

        }
        catch(Exception ex)
        {
            Logger.LogWarning("创建日历数据失败");
            Logger.LogException(ex);
        }
    }
}
