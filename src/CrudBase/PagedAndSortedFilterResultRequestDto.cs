/*
 * Adds an optional free-text Filter to ABP's paged and sorted request.
 */
using Volo.Abp.Application.Dtos;

namespace Jalrinix.WorkList.CrudBase;

/// <summary>
/// 带过滤条件的分页排序查询
/// </summary>
public class PagedAndSortedFilterResultRequestDto : PagedAndSortedResultRequestDto
{
    public string? Filter { get; set; }
}
