/*
 * The tag aggregate, its distributed event object, its DTOs and its application-service contract.
 * Text is fixed at creation, while UsageCount is a public counter that guards deletion. The event
 * object carries only Id and Text. The output DTO adds UsageCount.
 */
using Jalrinix.WorkList.CrudBase;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Entities.Events.Distributed;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.WorkList.Tags;

/// <summary>
/// 标签
/// </summary>
public class Tag : AggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; private set; }
    public string Text { get; private set; }
    /// <summary>使用次数, 大于 0 时不能删除</summary>
    public int UsageCount { get; set; }

    public Tag(Guid id, string text, Guid? tenantId = null) : base(id)
    {
        Text = text;
        TenantId = tenantId;
    }
}

public class TagEto : EntityEto
{
    /// <summary>
    /// A separate Id property alongside the key information that EntityEto holds.
    /// </summary>
    public Guid Id { get; set; }
    public string Text { get; set; }
}

public class TagDto : EntityDto<Guid>
{
    public string Text { get; set; }
    public int UsageCount { get; set; }
}

public class CreateTagDto
{
    public string Text { get; set; }
}

/// <summary>
/// Paging, sorting and filtering come entirely from the shared request base.
/// </summary>
public class GetTagsInput : PagedAndSortedFilterResultRequestDto;

public interface ITagAppService : IApplicationService
{
    Task<TagDto> CreateAsync(CreateTagDto input);
    Task DeleteAsync(Guid id);
    Task<TagDto> GetAsync(Guid id);
    Task<PagedResultDto<TagDto>> GetListAsync(GetTagsInput input);
}
