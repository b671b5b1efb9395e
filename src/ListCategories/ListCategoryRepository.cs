/*
 * Provides the in-memory category repository and the generator that derives a tenant's next
 * category code from every code that tenant already has.
 */
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Repositories.MemoryDb;

namespace Jalrinix.WorkList.ListCategories;

public interface IListCategoryRepository : IRepository<ListCategory, Guid>;

public class ListCategoryRepository(IServiceProvider serviceProvider)
    : MemoryDbRepository<ListCategory, Guid>(serviceProvider), IListCategoryRepository;

/// <summary>
/// 分类编码生成
/// </summary>
public interface IListCategoryCodeProvider
{
    Task<string> GetNextAsync(Guid? tenantId);
}

// 该租户现有最大数字编码 + 1, 补零到 4 位
public class ListCategoryCodeProvider(IListCategoryRepository repository) : IListCategoryCodeProvider, ITransientDependency
{
    public async Task<string> GetNextAsync(Guid? tenantId)
    {
        var codes = (await repository.GetQueryableAsync()).Where(x => x.TenantId == tenantId).Select(x => x.Code).ToList();
        // Non-numeric codes count as 0, and no codes at all gives 0. For example, codes "0003",
        // "0012" and "X1" give a max of 12, so the result is "0013". A null tenantId compares only
        // against categories whose TenantId is null. D4 sets a minimum width, so 10000 prints as
        // is.
        var max = codes.Select(c => int.TryParse(c, out var n) ? n : 0).DefaultIfEmpty(0).Max();
        return (max + 1).ToString("D4");
    }
}
