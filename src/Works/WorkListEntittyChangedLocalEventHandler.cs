/*
 * Mirrors WorkList entity changes into a distributed cache: a change stores the entity under its
 * Id string and a deletion removes that key.
 */
using System.Threading.Tasks;
using Volo.Abp.Caching;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities.Events;
using Volo.Abp.EventBus;
using Volo.Abp.Uow;

namespace Jalrinix.WorkList.Works
{
    public class WorkListEntittyChangedLocalEventHandler : ILocalEventHandler<EntityChangedEventData<WorkList>>, ITransientDependency
    {
        protected IDistributedCache<WorkList> DistributedCache { get; }

        public WorkListEntittyChangedLocalEventHandler(IDistributedCache<WorkList> distributedCache)
        {
            DistributedCache = distributedCache;
        }

        [UnitOfWork]
        public async Task HandleEventAsync(EntityChangedEventData<WorkList> eventData)
        {
            // Deleted events are also change events, so this test must come first; otherwise a
            // deleted entity would be written back into the cache.
            if (eventData is EntityDeletedEventData<WorkList>)
            {
                await DistributedCache.RemoveAsync(eventData.Entity.Id.ToString());
                return;
            }

            await DistributedCache.SetAsync(eventData.Entity.Id.ToString(), eventData.Entity);
        }
    }
}
