/*
 * Repository contracts for work lists, items and item results. Each is backed by an ABP in-memory
 * repository and adds no custom queries. Callers filter through predicate overloads such as
 * GetListAsync with a lambda.
 */
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Repositories.MemoryDb;

namespace Jalrinix.WorkList.Works;

public interface IWorkListRepository : IRepository<WorkList, Guid>;

public interface IWorkListItemRepository : IRepository<WorkListItem, Guid>;

public interface IWorkListItemResultRepository : IRepository<WorkListItemResult, Guid>;

public class WorkListRepository(IServiceProvider serviceProvider)
    : MemoryDbRepository<WorkList, Guid>(serviceProvider), IWorkListRepository;

public class WorkListItemRepository(IServiceProvider serviceProvider)
    : MemoryDbRepository<WorkListItem, Guid>(serviceProvider), IWorkListItemRepository;

public class WorkListItemResultRepository(IServiceProvider serviceProvider)
    : MemoryDbRepository<WorkListItemResult, Guid>(serviceProvider), IWorkListItemResultRepository;
