/*
 * Implements the company list and item repositories on ABP's in-memory store. List queries all
 * start from FilterAsync, which applies each criterion only when it is given. GetListAsync then
 * sorts and pages the result, and GetCountAsync counts the same unpaged set. The detail variants
 * attach items through WithItemsAsync, which queries the item repository once per list. Items
 * always come back ordered by Sort.
 */
using System.Linq.Dynamic.Core;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Repositories.MemoryDb;

namespace Jalrinix.WorkList.CompanyListDatas;

public interface ICompanyListDataRepository : IRepository<CompanyListData, Guid>
{
    Task<CompanyListData> FindByNameAsync(string name);
    Task<List<CompanyListData>> GetListAsync(string entityTypeName, string entityId, string filter, string businessName, string sorting, int maxResultCount, int skipCount);
    Task<long> GetCountAsync(string entityTypeName, string entityId, string filter, string businessName);
    Task<List<CompanyListDataWithDetails>> GetListWithDetailsAsync(string entityTypeName, string entityId, string filter, string businessName, string sorting, int maxResultCount, int skipCount);
    Task<List<CompanyListDataWithDetails>> GetListAllAsync(string entityTypeName, string entityId, string businessName, List<Guid> sourceCompanyListItemIds);
}

public interface ICompanyListDataItemRepository : IRepository<CompanyListDataItem, Guid>
{
    Task<List<CompanyListDataItem>> GetListAllAsync(Guid companyListDataId);
}

public class CompanyListDataRepository(IServiceProvider serviceProvider)
    : MemoryDbRepository<CompanyListData, Guid>(serviceProvider), ICompanyListDataRepository
{
    /// <summary>
    /// Matches the name exactly and returns the first hit or null.
    /// </summary>
    public async Task<CompanyListData> FindByNameAsync(string name)
        => (await GetQueryableAsync()).FirstOrDefault(x => x.Name == name);

    /// <summary>
    /// The sorting string is parsed by System.Linq.Dynamic.Core, for example "Name desc", and a
    /// null or empty value falls back to Name ascending. PageBy skips first and then takes, so skip
    /// 20 with max 10 yields rows 21 to 30.
    /// </summary>
    public async Task<List<CompanyListData>> GetListAsync(string entityTypeName, string entityId, string filter, string businessName, string sorting, int maxResultCount, int skipCount)
        => (await FilterAsync(entityTypeName, entityId, filter, businessName))
            .OrderBy(sorting.IsNullOrEmpty() ? nameof(CompanyListData.Name) : sorting)
            .PageBy(skipCount, maxResultCount)
            .ToList();

    /// <summary>
    /// Uses the same filters without sorting or paging, so it gives the total to pair with a page.
    /// </summary>
    public async Task<long> GetCountAsync(string entityTypeName, string entityId, string filter, string businessName)
        => (await FilterAsync(entityTypeName, entityId, filter, businessName)).LongCount();

    /// <summary>
    /// Items are loaded only for the lists on the requested page, and every item is kept because
    /// itemIds is null.
    /// </summary>
    public async Task<List<CompanyListDataWithDetails>> GetListWithDetailsAsync(string entityTypeName, string entityId, string filter, string businessName, string sorting, int maxResultCount, int skipCount)
        => await WithItemsAsync(await GetListAsync(entityTypeName, entityId, filter, businessName, sorting, maxResultCount, skipCount), null);

    /// <summary>
    /// There is no name filter and no paging, so every list matching the owner and business name is
    /// returned.
    /// </summary>
    public async Task<List<CompanyListDataWithDetails>> GetListAllAsync(string entityTypeName, string entityId, string businessName, List<Guid> sourceCompanyListItemIds)
        => await WithItemsAsync((await FilterAsync(entityTypeName, entityId, null, businessName)).ToList(), sourceCompanyListItemIds);

    /// <summary>
    /// Only null skips the owner and business-name filters, so an empty string filters for an empty
    /// stored value. The name filter is skipped for both null and empty.
    /// </summary>
    private async Task<IQueryable<CompanyListData>> FilterAsync(string entityTypeName, string entityId, string filter, string businessName)
        => (await GetQueryableAsync())
            .WhereIf(entityTypeName != null, x => x.EntityTypeName == entityTypeName)
            .WhereIf(entityId != null, x => x.EntityId == entityId)
            .WhereIf(businessName != null, x => x.BusinessName == businessName)
            .WhereIf(!filter.IsNullOrEmpty(), x => x.Name.Contains(filter));

    // 附带清单项; itemIds 为空时保留全部
    private async Task<List<CompanyListDataWithDetails>> WithItemsAsync(List<CompanyListData> lists, List<Guid> itemIds)
    {
        // Resolved from the service provider at call time, then used for one query per list.
        var itemRepository = ServiceProvider.GetRequiredService<ICompanyListDataItemRepository>();
        var result = new List<CompanyListDataWithDetails>();
        foreach (var list in lists)
        {
            var items = await itemRepository.GetListAllAsync(list.Id);
            // A null or empty itemIds keeps all items. Otherwise only the listed ids survive, yet
            // the list itself stays in the result. For example, itemIds [a] against items a and b
            // gives Items [a], and a list holding neither gives Items [].
            if (!itemIds.IsNullOrEmpty())
                items = items.Where(x => itemIds.Contains(x.Id)).ToList();
            result.Add(new CompanyListDataWithDetails { List = list, Items = items });
        }
        return result;
    }
}

public class CompanyListDataItemRepository(IServiceProvider serviceProvider)
    : MemoryDbRepository<CompanyListDataItem, Guid>(serviceProvider), ICompanyListDataItemRepository
{
    /// <summary>
    /// OrderBy is stable, so items with equal Sort keep the order the repository returned them in.
    /// </summary>
    public async Task<List<CompanyListDataItem>> GetListAllAsync(Guid companyListDataId)
        => (await GetListAsync(x => x.CompanyListDataId == companyListDataId)).OrderBy(x => x.Sort).ToList();
}
