/*
 * In-memory repositories for lists and list items that filter, sort and page their rows with
 * dynamic LINQ. Each optional filter applies only when its argument has a value. The sorting
 * string is parsed by System.Linq.Dynamic.Core and defaults to "CreationTime desc" for lists and
 * "Sort" for items. The count methods rerun the same filters with no paging and count the rows
 * returned. The sent-state filter for lists reads work lists through the service provider.
 */
using System.Linq.Dynamic.Core;
using Jalrinix.AbpExtensions.Core.EntityExtensions;
using Jalrinix.WorkList.Works;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Repositories.MemoryDb;

namespace Jalrinix.WorkList.ListDefine;

public interface IListDataRepository : IRepository<ListData, Guid>
{
    /// <summary>
    /// With the defaults maxResultCount = int.MaxValue and skipCount = 0, the whole filtered set is
    /// returned. A null argument leaves its filter off.
    /// </summary>
    Task<List<ListData>> GetListAsync(string filterText, Guid? parentId = null, bool? isRelease = null,
        bool? isShared = null, Guid? categoryId = null, List<Guid> listDataIds = null, bool? isSended = null,
        string sorting = null, int maxResultCount = int.MaxValue, int skipCount = 0);

    Task<long> GetCountAsync(string filterText, Guid? parentId = null, bool? isRelease = null,
        bool? isShared = null, Guid? categoryId = null, List<Guid> listDataIds = null, bool? isSended = null);
}

public interface IListDataItemRepository : IRepository<ListDataItem, Guid>
{
    Task<List<ListDataItem>> GetListAsync(Guid? listDataId, string filterText = null, string name = null,
        string description = null, string sorting = null, int maxResultCount = int.MaxValue, int skipCount = 0);

    Task<long> GetCountAsync(Guid? listDataId, string filterText = null, string name = null, string description = null);
}

public class ListDataRepository(IServiceProvider serviceProvider)
    : MemoryDbRepository<ListData, Guid>(serviceProvider), IListDataRepository
{
    /// <summary>
    /// The sent filter treats a list as sent when a work list names it as its source. It does so by
    /// matching the work list's EntityId string against a key built from the list's Id.
    /// </summary>
    public async Task<List<ListData>> GetListAsync(string filterText, Guid? parentId, bool? isRelease, bool? isShared,
        Guid? categoryId, List<Guid> listDataIds, bool? isSended, string sorting, int maxResultCount, int skipCount)
    {
        //已下发:存在来源于该清单的工作清单
        var sendedIds = !isSended.HasValue ? [] : (await ServiceProvider.GetRequiredService<IWorkListRepository>()
            .GetListAsync(x => x.EntityTypeName == ListData.ListDataTypeName)).Select(x => x.EntityId).ToHashSet();
        return (await GetQueryableAsync())
            .WhereIf(!filterText.IsNullOrEmpty(), x => $"{x.Name} {x.Description}".Contains(filterText))
            .WhereIf(parentId.HasValue, x => x.ParentId == parentId)
            .WhereIf(isRelease.HasValue, x => x.IsRelease == isRelease)
            .WhereIf(isShared.HasValue, x => x.IsShared == isShared)
            .WhereIf(categoryId.HasValue, x => x.CategoryId == categoryId)
            .WhereIf(!listDataIds.IsNullOrEmpty(), x => listDataIds.Contains(x.Id))
            .WhereIf(isSended.HasValue, x =>
                sendedIds.Contains(new Dictionary<string, object> { { "ListDataId", x.Id } }.GetString()) == isSended)
            .OrderBy(sorting.IsNullOrEmpty() ? "CreationTime desc" : sorting).PageBy(skipCount, maxResultCount).ToList();
    }

    /// <summary>
    /// Counts by loading the full filtered list with no paging. Sorting is passed as null, so the
    /// default order is parsed even though only the count is used.
    /// </summary>
    public async Task<long> GetCountAsync(string filterText, Guid? parentId, bool? isRelease, bool? isShared,
        Guid? categoryId, List<Guid> listDataIds, bool? isSended) =>
        (await GetListAsync(filterText, parentId, isRelease, isShared, categoryId, listDataIds, isSended, null,
            int.MaxValue, 0)).Count;
}

public class ListDataItemRepository(IServiceProvider serviceProvider)
    : MemoryDbRepository<ListDataItem, Guid>(serviceProvider), IListDataItemRepository
{
    /// <summary>
    /// The item filters combine with AND. A null listDataId searches items from all lists.
    /// </summary>
    public async Task<List<ListDataItem>> GetListAsync(Guid? listDataId, string filterText, string name,
        string description, string sorting, int maxResultCount, int skipCount) =>
        (await GetQueryableAsync())
            .WhereIf(listDataId.HasValue, x => x.ListDataId == listDataId)
            .WhereIf(!filterText.IsNullOrEmpty(), x => $"{x.Name} {x.Description}".Contains(filterText))
            .WhereIf(!name.IsNullOrEmpty(), x => (x.Name ?? "").Contains(name))
            .WhereIf(!description.IsNullOrEmpty(), x => (x.Description ?? "").Contains(description))
            .OrderBy(sorting.IsNullOrEmpty() ? "Sort" : sorting).PageBy(skipCount, maxResultCount).ToList();

    /// <summary>
    /// Counts the unpaged result of the same query, so the count always agrees with the filters
    /// GetListAsync applies.
    /// </summary>
    public async Task<long> GetCountAsync(Guid? listDataId, string filterText, string name, string description) =>
        (await GetListAsync(listDataId, filterText, name, description, null, int.MaxValue, 0)).Count;
}
