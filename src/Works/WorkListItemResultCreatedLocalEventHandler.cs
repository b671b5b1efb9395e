/*
 * Turns local create and update events for a WorkListItemResult into a distributed
 * SubmitWorkListItemResultEventData. Both handlers follow the same path: look up the parent
 * WorkList and WorkListItem by the result's ids, load the result's Attachments and CoExecutors
 * collections, map everything to DTOs, log the event as JSON and publish it on the distributed
 * bus. A failure anywhere on that path is logged and swallowed, so no event goes out for that
 * change.
 */
using System.Linq;
using System.Threading.Tasks;
using Jalrinix.AttachmentManagement.Attachments;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;
using Volo.Abp.AutoMapper;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities.Events;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EventBus;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.ObjectMapping;
using Volo.Abp.Uow;

namespace Jalrinix.WorkList.Works
{
    public class WorkListItemResultCreatedLocalEventHandler:
        ILocalEventHandler<EntityCreatedEventData<WorkListItemResult>>,
        ILocalEventHandler<EntityUpdatedEventData<WorkListItemResult>>,
        ITransientDependency
    {
        private readonly IWorkListRepository _workListRepository;
        private readonly IWorkListItemRepository _workListItemRepository;
        private readonly IWorkListItemResultRepository _workListItemResultRepository;
        private readonly IAttachmentManager _attachmentManager;

        /// <summary>
        /// Starts as a null logger, so logging does nothing until a real logger is assigned through
        /// the public setter.
        /// </summary>
        public ILogger<WorkListItemResultCreatedLocalEventHandler> Logger { get; set; }
        /// <summary>
        /// Not set in the constructor; every mapping call relies on it being assigned before an
        /// event arrives.
        /// </summary>
        public IObjectMapper ObjectMapper { get; set; }
        
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="workLists"></param>
        /// <param name="workListItems"></param>
        /// <param name="distributedEventBus"></param>
        public WorkListItemResultCreatedLocalEventHandler(
            IWorkListRepository workLists,
            IWorkListItemRepository workListItems,
            IDistributedEventBus distributedEventBus,
            IAttachmentManager attachmentManager,
            IWorkListItemResultRepository workListItemResultRepository)
        {
            Logger = NullLogger<WorkListItemResultCreatedLocalEventHandler>.Instance;
            _workListRepository = workLists;
            _workListItemRepository = workListItems;
            DistributedEventBus = distributedEventBus;
            _attachmentManager = attachmentManager;
            _workListItemResultRepository = workListItemResultRepository;
        }

        
        /// <summary>
        /// Set only in the constructor; used as the last step of each handler to publish the
        /// assembled event.
        /// </summary>
        protected IDistributedEventBus DistributedEventBus { get; }

        [UnitOfWork]
        public virtual async Task HandleEventAsync(EntityCreatedEventData<WorkListItemResult> eventData)
        {
            
            Logger.LogWarning($"清单执行结果提交并发起分布式事件");

            try
            {
                // FindAsync returns null when no row matches; that null is then passed into the
                // DTO mapping below.
                var workList = await _workListRepository.FindAsync(eventData.Entity.WorkListId);
                var workListItem = await _workListItemRepository.FindAsync(eventData.Entity.WorkListItemId);

                // The navigation collections may not be loaded on the entity carried by the event;
                // loading them here lets the loop below and the co-executor copy see the stored
                // rows.
                await _workListItemResultRepository.EnsureCollectionLoadedAsync(eventData.Entity, x => x.Attachments);
                await _workListItemResultRepository.EnsureCollectionLoadedAsync(eventData.Entity, x => x.CoExecutors);

                var resultDto = ObjectMapper.Map<WorkListItemResult, WorkListItemResultDto>(eventData.Entity);
                // Each attachment row holds only a FileId, so the full attachment record is
                // fetched one at a time and appended to the DTO list; three files mean three
                // lookups.
                foreach (var file in eventData.Entity.Attachments)
                {
                    var attachment = await _attachmentManager.FindAsync(file.FileId);
                    resultDto.Attachments.Add(ObjectMapper.Map<Attachment, AttachmentDto>(attachment));
                }

                // Without this check Select would throw on a null collection; when null,
                // CoExecutors keeps whatever the mapping above produced.
                if (eventData.Entity.CoExecutors != null)
                {
                    resultDto.CoExecutors = eventData.Entity.CoExecutors.Select(x =>
                    {
                        return new WorkListItemResultCoExecutorDto
                        {
                            UserId = x.UserId,
                            UserName = x.UserName
                        };
                    }).ToList();
                }

                var evt = new SubmitWorkListItemResultEventData
                {
                    WorkList = ObjectMapper.Map<WorkList, WorkListDto>(workList),
                    WorkListItem = ObjectMapper.Map<WorkListItem, WorkListItemDto>(workListItem),
                    Result = resultDto
                };

                // Serializes the whole event, including every attachment DTO, to JSON and writes
                // it at warning level.
                Logger.LogWarning(JsonConvert.SerializeObject(evt));

                await DistributedEventBus.PublishAsync(evt);
            }
            catch (System.Exception ex)
            {
                // The exception is not rethrown, so a failed lookup, mapping or publish leaves the
                // caller unaware and the event is simply not sent.
                Logger.LogException(ex);
            }
        }

        [UnitOfWork]
        public virtual async Task HandleEventAsync(EntityUpdatedEventData<WorkListItemResult> eventData)
        {
            // Repeats the creation handler step for step and publishes the same event type, so
            // subscribers cannot tell a creation from an update by the event alone.
            Logger.LogWarning($"清单执行结果更新并发起分布式事件");

            try
            {
                var workList = await _workListRepository.FindAsync(eventData.Entity.WorkListId);
                var workListItem = await _workListItemRepository.FindAsync(eventData.Entity.WorkListItemId);

                await _workListItemResultRepository.EnsureCollectionLoadedAsync(eventData.Entity, x => x.Attachments);
                await _workListItemResultRepository.EnsureCollectionLoadedAsync(eventData.Entity, x => x.CoExecutors);

                var resultDto = ObjectMapper.Map<WorkListItemResult, WorkListItemResultDto>(eventData.Entity);
                foreach (var file in eventData.Entity.Attachments)
                {
                    var attachment = await _attachmentManager.FindAsync(file.FileId);
                    resultDto.Attachments.Add(ObjectMapper.Map<Attachment, AttachmentDto>(attachment));
                }

                if (eventData.Entity.CoExecutors != null)
                {
                    resultDto.CoExecutors = eventData.Entity.CoExecutors.Select(x =>
                    {
                        return new WorkListItemResultCoExecutorDto
                        {
                            UserId = x.UserId,
                            UserName = x.UserName
                        };
                    }).ToList();
                }

                var evt = new SubmitWorkListItemResultEventData
                {
                    WorkList = ObjectMapper.Map<WorkList, WorkListDto>(workList),
                    WorkListItem = ObjectMapper.Map<WorkListItem, WorkListItemDto>(workListItem),
                    Result = resultDto
                };

                Logger.LogWarning(JsonConvert.SerializeObject(evt));

                // Publishing is the last step, so an exception anywhere earlier means no event is
                // sent for this update.
                await DistributedEventBus.PublishAsync(evt);
            }
            catch (System.Exception ex)
            {
                Logger.LogException(ex);
            }
        }
    }
}
