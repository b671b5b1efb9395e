/*
 * Domain service that adds items to a list option in memory and stores new options, plus an
 * in-memory repository that searches, sorts and pages options. AddItem only changes the option
 * object. The caller must save the option through the repository for the change to last.
 */
using System.Linq.Dynamic.Core;
using Jalrinix.WorkList.ListResult;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Repositories.MemoryDb;
using Volo.Abp.Guids;

namespace Jalrinix.WorkList.ListOptions;

public interface IListOptionManager
{
    ListOptionItem AddItem(ListOption option, string label, string value, Guid? parentId = null, bool isOther = false, ResultDataType dataType = default);
    Task<ListOption> CreateAsync(ListOption option);
}

public class ListOptionManager(IListOptionRepository repository, IGuidGenerator guidGenerator) : IListOptionManager, ITransientDependency
{
    // 同一父项下同名(Label)的项已存在时只更新其值
    public ListOptionItem AddItem(ListOption option, string label, string value, Guid? parentId = null, bool isOther = false, ResultDataType dataType = default)
    {
        // Matching uses both Label and ParentId, so the same label may exist under different
        // parents. For example, adding "Yes" twice at the top level updates the first item's
        // Value. The item's IsOther and DataType stay as they were.
        var item = option.Items.FirstOrDefault(x => x.Label == label && x.ParentId == parentId);
        if (item != null)
        {
            item.Value = value;
            return item;
        }
        // A new item gets a fresh id from the GUID generator and is appended at the end of Items.
        item = new ListOptionItem(guidGenerator.Create(), label, value, parentId, isOther, dataType);
        option.Items.Add(item);
        return item;
    }

    /// <summary>
    /// Inserts without autoSave and returns the task from the repository unchanged.
    /// </summary>
    public Task<ListOption> CreateAsync(ListOption option) => repository.InsertAsync(option);
}

public interface IListOptionRepository : IRepository<ListOption, Guid>
{
    Task<long> GetCountAsync(string filter);
    Task<List<ListOption>> GetListAsync(string filter, string sorting, int maxResultCount, int skipCount, bool includeDetails);
}

public class ListOptionRepository(IServiceProvider serviceProvider)
    : MemoryDbRepository<ListOption, Guid>(serviceProvider), IListOptionRepository
{
    /// <summary>
    /// Counts the same filtered query that GetListAsync pages, so the totals and pages agree.
    /// </summary>
    public async Task<long> GetCountAsync(string filter) => (await FilterAsync(filter)).LongCount();

    // 内存存储, 明细总是在
    public async Task<List<ListOption>> GetListAsync(string filter, string sorting, int maxResultCount, int skipCount, bool includeDetails)
        => (await FilterAsync(filter))
            .OrderBy(sorting.IsNullOrEmpty() ? nameof(ListOption.Name) : sorting)
            .PageBy(skipCount, maxResultCount)
            .ToList();

    private async Task<IQueryable<ListOption>> FilterAsync(string filter)
        => (await GetQueryableAsync())
            .WhereIf(!filter.IsNullOrEmpty(), x => x.Name.Contains(filter) || (x.Description != null && x.Description.Contains(filter)));
}
