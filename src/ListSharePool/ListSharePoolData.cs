/*
 * Entities and in-memory repositories for list sharing. A request records that a list was offered
 * for sharing, and a separate result row is written for every audit. Both kinds link to the list
 * by ListDataId rather than to each other, so one list can collect several requests and several
 * results. The repositories filter by substring, sort newest first by default, and page.
 */
using System.Linq.Dynamic.Core;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Repositories.MemoryDb;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.WorkList.ListSharePool;

/// <summary>
/// Passed and Approved are both handled as acceptance by the share manager. Only Rejected skips
/// publishing.
/// </summary>
public enum AuditListShareResultState
{
    Passed,
    Approved,
    Rejected
}

/// <summary>
/// 共享请求,State 为 null 表示待审核
/// </summary>
public class ListSharePoolData(Guid id, Guid listDataId, string title, string shareRange, Guid? sharerId, Guid? tenantId)
    : CreationAuditedAggregateRoot<Guid>(id), IMultiTenant
{
    /// <summary>
    /// Get-only properties set once from the primary constructor. State is the only mutable field
    /// of a request.
    /// </summary>
    public Guid ListDataId { get; } = listDataId;
    public string Title { get; } = title;
    public string ShareRange { get; } = shareRange;
    public Guid? SharerId { get; } = sharerId;
    /// <summary>
    /// Written by the audit. It stays null until then.
    /// </summary>
    public AuditListShareResultState? State { get; set; }
    public Guid? TenantId { get; } = tenantId;
}

/// <summary>
/// 共享审核记录
/// </summary>
public class ListShareResult(Guid id, Guid listDataId, string reason, AuditListShareResultState state, Guid auditorId, Guid? tenantId)
    : CreationAuditedAggregateRoot<Guid>(id), IMultiTenant
{
    public Guid ListDataId { get; } = listDataId;
    public string Reason { get; } = reason;
    public AuditListShareResultState State { get; } = state;
    public Guid AuditorId { get; } = auditorId;
    public Guid? TenantId { get; } = tenantId;
}

public interface IListSharePoolDataRepository : IRepository<ListSharePoolData, Guid>
{
    /// <summary>
    /// The optional listDataId narrows the requests to a single list.
    /// </summary>
    Task<List<ListSharePoolData>> GetListAsync(string filter, Guid? listDataId = null, string sorting = null,
        int maxResultCount = int.MaxValue, int skipCount = 0);

    Task<long> GetCountAsync(string filter);
}

public interface IListShareResultRepository : IRepository<ListShareResult, Guid>
{
    Task<List<ListShareResult>> GetListAsync(string filter, string sorting = null, int maxResultCount = int.MaxValue,
        int skipCount = 0);

    Task<long> GetCountAsync(string filter);
}

public class ListSharePoolDataRepository(IServiceProvider serviceProvider)
    : MemoryDbRepository<ListSharePoolData, Guid>(serviceProvider), IListSharePoolDataRepository
{
    public async Task<List<ListSharePoolData>> GetListAsync(string filter, Guid? listDataId, string sorting,
        int maxResultCount, int skipCount) =>
        (await GetQueryableAsync())
            .WhereIf(!filter.IsNullOrEmpty(), x => (x.Title ?? "").Contains(filter))
            .WhereIf(listDataId.HasValue, x => x.ListDataId == listDataId)
            .OrderBy(sorting.IsNullOrEmpty() ? "CreationTime desc" : sorting).PageBy(skipCount, maxResultCount).ToList();

    /// <summary>
    /// Counts across all lists, because it has no listDataId parameter. It applies the title filter
    /// only.
    /// </summary>
    public async Task<long> GetCountAsync(string filter) => (await GetListAsync(filter, null, null, int.MaxValue, 0)).Count;
}

public class ListShareResultRepository(IServiceProvider serviceProvider)
    : MemoryDbRepository<ListShareResult, Guid>(serviceProvider), IListShareResultRepository
{
    public async Task<List<ListShareResult>> GetListAsync(string filter, string sorting, int maxResultCount,
        int skipCount) =>
        (await GetQueryableAsync())
            .WhereIf(!filter.IsNullOrEmpty(), x => (x.Reason ?? "").Contains(filter))
            .OrderBy(sorting.IsNullOrEmpty() ? "CreationTime desc" : sorting).PageBy(skipCount, maxResultCount).ToList();

    /// <summary>
    /// Counts by loading the unpaged result of the same reason filter.
    /// </summary>
    public async Task<long> GetCountAsync(string filter) => (await GetListAsync(filter, null, int.MaxValue, 0)).Count;
}
