// Stand-in for ABP's domain layer and its in-memory data provider (Volo.Abp.Ddd.Domain, Volo.Abp.MemoryDb, event bus, unit of work),
// which no registry serves here.
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.Domain.Entities.Events;
using Volo.Abp.EventBus;
using Volo.Abp.EventBus.Local;
using Volo.Abp.Guids;
using Volo.Abp.Timing;
using Volo.Abp.Users;

namespace Volo.Abp.Data
{
    public class ExtraPropertyDictionary : Dictionary<string, object>;

    public interface IHasExtraProperties
    {
        ExtraPropertyDictionary ExtraProperties { get; }
    }

    public static class HasExtraPropertiesExtensions
    {
        public static TSource SetProperty<TSource>(this TSource source, string name, object value) where TSource : IHasExtraProperties
        {
            source.ExtraProperties[name] = value;
            return source;
        }
    }
}

namespace Volo.Abp.Domain.Entities
{
    public interface IEntity<TKey>
    {
        TKey Id { get; }
    }

    public abstract class Entity<TKey> : IEntity<TKey>
    {
        public virtual TKey Id { get; protected set; }

        protected Entity()
        {
        }

        protected Entity(TKey id)
        {
            Id = id;
        }

        internal void SetId(TKey id) => Id = id;
    }

    public abstract class AggregateRoot<TKey> : Entity<TKey>, IHasExtraProperties
    {
        /// <summary>
        /// The stub adds only ExtraProperties, whereas ABP's AggregateRoot also carries a
        /// ConcurrencyStamp and lists of local and distributed events.
        /// </summary>
        public virtual ExtraPropertyDictionary ExtraProperties { get; protected set; } = new();

        protected AggregateRoot()
        {
        }

        protected AggregateRoot(TKey id) : base(id)
        {
        }
    }

    public class EntityNotFoundException(Type entityType, object id)
        : Exception($"There is no such an entity. Entity type: {entityType.FullName}, id: {id}");
}

namespace Volo.Abp.Domain.Entities.Auditing
{
    public interface ICreationAuditedObject
    {
        DateTime CreationTime { get; set; }
        Guid? CreatorId { get; set; }
    }

    public abstract class CreationAuditedAggregateRoot<TKey> : AggregateRoot<TKey>, ICreationAuditedObject
    {
        public virtual DateTime CreationTime { get; set; }
        public virtual Guid? CreatorId { get; set; }

        protected CreationAuditedAggregateRoot()
        {
        }

        protected CreationAuditedAggregateRoot(TKey id) : base(id)
        {
        }
    }
}

namespace Volo.Abp.Domain.Entities.Events
{
    public class EntityChangedEventData<TEntity>(TEntity entity)
    {
        public TEntity Entity { get; } = entity;
    }

    public class EntityCreatedEventData<TEntity>(TEntity entity) : EntityChangedEventData<TEntity>(entity);

    public class EntityUpdatedEventData<TEntity>(TEntity entity) : EntityChangedEventData<TEntity>(entity);

    public class EntityDeletedEventData<TEntity>(TEntity entity) : EntityChangedEventData<TEntity>(entity);
}

namespace Volo.Abp.EventBus
{
    public interface ILocalEventHandler<in TEvent>
    {
        Task HandleEventAsync(TEvent eventData);
    }

    public abstract class EtoBase
    {
        public Dictionary<string, object> Properties { get; set; } = new();
    }
}

namespace Volo.Abp.Domain.Entities.Events.Distributed
{
    public class EntityEto : EtoBase
    {
        public string EntityType { get; set; }
        public string KeysAsString { get; set; }
    }
}

namespace Volo.Abp.EventBus.Local
{
    public interface ILocalEventBus
    {
        Task PublishAsync<TEvent>(TEvent eventData) where TEvent : class;
    }

    /// <summary>Hands an event to every handler of its type or of one of its base types.</summary>
    public class LocalEventBus(IServiceProvider serviceProvider) : ILocalEventBus, ISingletonDependency
    {
        public async Task PublishAsync<TEvent>(TEvent eventData) where TEvent : class
        {
            // Only the base chain of the event class itself is walked, for example
            // EntityCreatedEventData<T>, then EntityChangedEventData<T>, then object. ABP also
            // reaches handlers of entity events declared for the entity's base types.
            for (var type = eventData.GetType(); type != null; type = type.BaseType)
            {
                var handlerType = typeof(ILocalEventHandler<>).MakeGenericType(type);
                foreach (var handler in serviceProvider.GetServices(handlerType))
                {
                    // The first handler that throws stops the rest, and its own exception is
                    // rethrown with its stack. ABP runs all handlers first and then rethrows the
                    // exceptions it collected.
                    try
                    {
                        await (Task)handlerType.GetMethod("HandleEventAsync")!.Invoke(handler, [eventData])!;
                    }
                    catch (TargetInvocationException e)
                    {
                        System.Runtime.ExceptionServices.ExceptionDispatchInfo.Throw(e.InnerException!);
                    }
                }
            }
        }
    }
}

namespace Volo.Abp.EventBus.Distributed
{
    public interface IDistributedEventBus
    {
        Task PublishAsync<TEvent>(TEvent eventData) where TEvent : class;
    }

    /// <summary>No broker here: distributed events are handed to the local bus.</summary>
    public class DistributedEventBus(ILocalEventBus localEventBus) : IDistributedEventBus, ISingletonDependency
    {
        /// <summary>
        /// Here, only ILocalEventHandler implementations receive distributed events, whereas ABP
        /// hands them to IDistributedEventHandler implementations.
        /// </summary>
        public Task PublishAsync<TEvent>(TEvent eventData) where TEvent : class => localEventBus.PublishAsync(eventData);
    }
}

namespace Volo.Abp.Uow
{
    /// <summary>
    /// This attribute has no options in the stub, while ABP's has IsTransactional, Timeout,
    /// IsolationLevel and IsDisabled.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Interface)]
    public class UnitOfWorkAttribute : Attribute;

    public interface IUnitOfWork
    {
        Task SaveChangesAsync(CancellationToken cancellationToken = default);
    }

    /// <summary>The in-memory store is written at once, so there is nothing left to flush.</summary>
    public class UnitOfWork : IUnitOfWork, ITransientDependency
    {
        public Task SaveChangesAsync(CancellationToken cancellationToken = default) => Task.CompletedTask;
    }
}

namespace Volo.Abp.Linq
{
    public interface IAsyncQueryableExecuter
    {
        Task<int> CountAsync<T>(IQueryable<T> queryable);
        Task<List<T>> ToListAsync<T>(IQueryable<T> queryable);
        Task<T> FirstOrDefaultAsync<T>(IQueryable<T> queryable);
    }

    public class AsyncQueryableExecuter : IAsyncQueryableExecuter, ISingletonDependency
    {
        public Task<int> CountAsync<T>(IQueryable<T> queryable) => Task.FromResult(queryable.Count());
        public Task<List<T>> ToListAsync<T>(IQueryable<T> queryable) => Task.FromResult(queryable.ToList());
        public Task<T> FirstOrDefaultAsync<T>(IQueryable<T> queryable) => Task.FromResult(queryable.FirstOrDefault());
    }
}

namespace Volo.Abp.Domain.Repositories
{
    public interface IRepository<TEntity, TKey> where TEntity : class, IEntity<TKey>
    {
        Task<IQueryable<TEntity>> GetQueryableAsync();
        Task<TEntity> GetAsync(TKey id, bool includeDetails = true);
        Task<TEntity> FindAsync(TKey id, bool includeDetails = true);
        Task<TEntity> FindAsync(Expression<Func<TEntity, bool>> predicate);
        Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate);
        Task<TEntity> InsertAsync(TEntity entity, bool autoSave = false);
        Task<TEntity> UpdateAsync(TEntity entity, bool autoSave = false);
        Task UpdateManyAsync(IEnumerable<TEntity> entities, bool autoSave = false);
        Task DeleteAsync(TKey id, bool autoSave = false);
        Task DeleteAsync(TEntity entity, bool autoSave = false);
        Task DeleteAsync(Expression<Func<TEntity, bool>> predicate, bool autoSave = false);
    }

    public static class RepositoryAsyncExtensions
    {
        public static async Task<int> CountAsync<TEntity, TKey>(this IRepository<TEntity, TKey> repository,
            Expression<Func<TEntity, bool>> predicate) where TEntity : class, IEntity<TKey> =>
            (await repository.GetQueryableAsync()).Count(predicate);

        public static async Task<TEntity> FirstOrDefaultAsync<TEntity, TKey>(this IRepository<TEntity, TKey> repository,
            Expression<Func<TEntity, bool>> predicate) where TEntity : class, IEntity<TKey> =>
            (await repository.GetQueryableAsync()).FirstOrDefault(predicate);

        /// <summary>Entities in memory hold their collections already: nothing to load.</summary>
        public static Task EnsureCollectionLoadedAsync<TEntity, TKey, TProperty>(this IRepository<TEntity, TKey> repository,
            TEntity entity, Expression<Func<TEntity, IEnumerable<TProperty>>> propertyExpression) where TEntity : class, IEntity<TKey> =>
            Task.CompletedTask;
    }
}

namespace Volo.Abp.Domain.Repositories.MemoryDb
{
    /// <summary>One store per application: a list of entities per entity type.</summary>
    public class MemoryDatabase : ISingletonDependency
    {
        private readonly Dictionary<Type, object> _collections = new();

        public List<TEntity> Collection<TEntity>()
        {
            lock (_collections)
            {
                if (!_collections.TryGetValue(typeof(TEntity), out var collection))
                {
                    _collections[typeof(TEntity)] = collection = new List<TEntity>();
                }

                return (List<TEntity>)collection;
            }
        }
    }

    public class MemoryDbRepository<TEntity, TKey>(IServiceProvider serviceProvider) : IRepository<TEntity, TKey>, ITransientDependency
        where TEntity : class, IEntity<TKey>
    {
        protected IServiceProvider ServiceProvider { get; } = serviceProvider;

        protected List<TEntity> Collection => ServiceProvider.GetRequiredService<MemoryDatabase>().Collection<TEntity>();

        protected ILocalEventBus EventBus => ServiceProvider.GetRequiredService<ILocalEventBus>();

        public virtual Task<IQueryable<TEntity>> GetQueryableAsync() => Task.FromResult(Collection.ToList().AsQueryable());

        public virtual async Task<TEntity> GetAsync(TKey id, bool includeDetails = true) =>
            await FindAsync(id, includeDetails) ?? throw new EntityNotFoundException(typeof(TEntity), id);

        public virtual Task<TEntity> FindAsync(TKey id, bool includeDetails = true) =>
            Task.FromResult(Collection.FirstOrDefault(x => x.Id.Equals(id)));

        public virtual Task<TEntity> FindAsync(Expression<Func<TEntity, bool>> predicate) =>
            Task.FromResult(Collection.AsQueryable().FirstOrDefault(predicate));

        public virtual Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate) =>
            Task.FromResult(Collection.AsQueryable().Where(predicate).ToList());

        public virtual async Task<TEntity> InsertAsync(TEntity entity, bool autoSave = false)
        {
            if (entity is Entity<Guid> guidEntity && guidEntity.Id == Guid.Empty)
            {
                guidEntity.SetId(ServiceProvider.GetRequiredService<IGuidGenerator>().Create());
            }

            if (entity is ICreationAuditedObject audited)
            {
                if (audited.CreationTime == default)
                {
                    audited.CreationTime = ServiceProvider.GetRequiredService<IClock>().Now;
                }

                audited.CreatorId ??= ServiceProvider.GetRequiredService<ICurrentUser>().Id;
            }

            Collection.Add(entity);
            // The event is published at once inside the call, so a handler that throws fails the
            // insert after the entity is already in the collection. ABP queues entity events on
            // the unit of work instead.
            await EventBus.PublishAsync(new EntityCreatedEventData<TEntity>(entity));
            return entity;
        }

        public virtual async Task<TEntity> UpdateAsync(TEntity entity, bool autoSave = false)
        {
            var index = Collection.FindIndex(x => x.Id.Equals(entity.Id));
            if (index < 0)
            {
                throw new EntityNotFoundException(typeof(TEntity), entity.Id);
            }

            Collection[index] = entity;
            await EventBus.PublishAsync(new EntityUpdatedEventData<TEntity>(entity));
            return entity;
        }

        public virtual async Task UpdateManyAsync(IEnumerable<TEntity> entities, bool autoSave = false)
        {
            foreach (var entity in entities)
            {
                await UpdateAsync(entity, autoSave);
            }
        }

        public virtual Task DeleteAsync(TKey id, bool autoSave = false) => DeleteAsync(x => x.Id.Equals(id), autoSave);

        public virtual Task DeleteAsync(TEntity entity, bool autoSave = false) => DeleteAsync(entity.Id, autoSave);

        public virtual async Task DeleteAsync(Expression<Func<TEntity, bool>> predicate, bool autoSave = false)
        {
            foreach (var entity in await GetListAsync(predicate))
            {
                Collection.Remove(entity);
                await EventBus.PublishAsync(new EntityDeletedEventData<TEntity>(entity));
            }
        }
    }
}
