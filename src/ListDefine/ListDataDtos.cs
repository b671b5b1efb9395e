/*
 * Declares the checklist service contracts and their transfer shapes. The checklist service covers
 * CRUD, release, sharing, creating a checklist with its items, and updating it with separate
 * create, update and delete item lists. It also sends a checklist out as a work list. The item
 * service pages and edits the items of one checklist, and the lookup service reads one checklist
 * with items or searches them. Item inputs share one base without a list id, which create extends
 * with ListDataId and update extends with Id.
 */
using Jalrinix.AttachmentManagement.Attachments;
using Jalrinix.WorkList.CrudBase;
using Jalrinix.WorkList.ListResult;
using Jalrinix.WorkList.Works;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace Jalrinix.WorkList.ListDefine;

public interface IListDataAppService : IApplicationService
{
    Task<ListDataDto> GetAsync(Guid id);
    Task DeleteAsync(Guid id);
    Task<ListDataDto> CreateAsync(ListDataCreateDto input);
    Task<ListDataDto> UpdateAsync(Guid id, ListDataUpdateDto input);
    Task<PagedResultDto<ListDataDto>> GetListAsync(GetListDatasInput input);
    Task ReleaseAsync(Guid id);
    Task<ListDataDto> CreateWithDetailsAsync(CreateWithDetailsDto input);
    Task<ListDataWithDetailsDto> UpdateWithDetailsAsync(Guid id, ListDataUpdateWithDetailsDto input);
    Task SharedAsync(ListDataShareDto input);
    Task<WorkListWithDetailsDto> SendAsync(SendListDataRequestDto input);
}

public interface IListDataItemAppService : IApplicationService
{
    Task<PagedResultDto<ListDataItemDto>> GetListAsync(GetListDataItemsInput input);
    Task<ListDataItemDto> GetAsync(Guid id);
    Task DeleteAsync(Guid id);
    Task<ListDataItemDto> CreateAsync(ListDataItemCreateDto input);
    Task<ListDataItemDto> UpdateAsync(Guid id, ListDataItemUpdateDto input);
    Task<ListResultDto<ListDataItemDto>> GetListAllAsync(Guid listDataId);
}

public interface IListDataLookupAppService : IApplicationService
{
    Task<ListDataWithDetailsDto?> FindByIdAsync(Guid id);
    Task<PagedResultDto<ListDataWithDetailsDto>> SearchAsync(SearchInput input);
}

public class ListDataDto : EntityDto<Guid>
{
    public string Name { get; set; }
    public string Description { get; set; }
    public Guid? CategoryId { get; set; }
    public Guid? ParentId { get; set; }
    public bool IsRelease { get; set; }
    public bool IsShared { get; set; }
    public DateTime CreationTime { get; set; }
    public Guid? CreatorId { get; set; }
    public List<string> Tags { get; set; }
}

public class ListDataCreateDto
{
    public string Name { get; set; }
    public string Description { get; set; }
    public Guid? CategoryId { get; set; }
    public Guid? ParentId { get; set; }
    public List<string> Tags { get; set; }
}

public class ListDataUpdateDto : ListDataCreateDto;

/// <summary>
/// Each criterion is optional. The text criterion here is FilterText, while SearchInput uses the
/// inherited Filter.
/// </summary>
public class GetListDatasInput : PagedAndSortedResultRequestDto
{
    public string FilterText { get; set; }
    public Guid? ParentId { get; set; }
    public bool? IsRelease { get; set; }
    public bool? IsShared { get; set; }
    public Guid? CategoryId { get; set; }
    public List<string> Tags { get; set; }
}

/// <summary>
/// Unlike GetListDatasInput, it has no release or share flags.
/// </summary>
public class SearchInput : PagedAndSortedFilterResultRequestDto
{
    public Guid? ParentId { get; set; }
    public Guid? CategoryId { get; set; }
    public List<string> Tags { get; set; }
}

/// <summary>
/// Serves as the element type of CreateWithDetailsDto.Items, which carry no list id of their own.
/// </summary>
public class ListDataItemCreateWithoutListIdDto
{
    public string Group { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public int Sort { get; set; }
    public ResultDataType ResultDataType { get; set; }
    public Guid? ListOptionId { get; set; }
    /// <summary>
    /// Has no default, so an omitted value stays null, unlike the company list inputs, which start
    /// with an empty list.
    /// </summary>
    public List<CreateAttachmentDto> Attachments { get; set; }
}

public class ListDataItemCreateDto : ListDataItemCreateWithoutListIdDto
{
    public Guid ListDataId { get; set; }
}

/// <summary>
/// The item id travels in the body, including for each entry of UpdateItems.
/// </summary>
public class ListDataItemUpdateDto : ListDataItemCreateWithoutListIdDto
{
    public Guid Id { get; set; }
}

public class ListDataItemDto : EntityDto<Guid>
{
    public Guid ListDataId { get; set; }
    public string Group { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public int Sort { get; set; }
    public ResultDataType ResultDataType { get; set; }
    public Guid? ListOptionId { get; set; }
    public List<AttachmentDto> Attachments { get; set; }
}

public class GetListDataItemsInput : PagedAndSortedResultRequestDto
{
    public Guid? ListDataId { get; set; }
    public string FilterText { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
}

public class CreateWithDetailsDto
{
    public ListDataCreateDto List { get; set; }
    /// <summary>
    /// Starts empty, so a request without items still yields a list.
    /// </summary>
    public List<ListDataItemCreateWithoutListIdDto> Items { get; set; } = [];
}

/// <summary>
/// None of the three item lists has a default, so an omitted list arrives as null. Each create
/// entry names its own ListDataId.
/// </summary>
public class ListDataUpdateWithDetailsDto
{
    public ListDataUpdateDto ListData { get; set; }
    public List<ListDataItemCreateDto> CreateItems { get; set; }
    public List<ListDataItemUpdateDto> UpdateItems { get; set; }
    public List<Guid> DeletedItems { get; set; }
}

public class ListDataWithDetailsDto
{
    public ListDataDto List { get; set; }
    public List<ListDataItemDto> Items { get; set; }
}

public class ListDataShareDto
{
    public Guid ListDataId { get; set; }
    public string ListDataTitle { get; set; }
    public string ShareRange { get; set; }
}

/// <summary>
/// 下发清单请求,WorkListId 为清单(ListData)的 Id
/// </summary>
public class SendListDataRequestDto
{
    public Guid WorkListId { get; set; }
    public WorkListUserDto ExecUser { get; set; }
    /// <summary>
    /// Starts empty, while ExecUser has no default and stays null if omitted.
    /// </summary>
    public List<WorkListUserDto> Overseer { get; set; } = [];
}
