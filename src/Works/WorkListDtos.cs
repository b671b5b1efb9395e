/*
 * Service contract and DTOs for work-list management. Shared field base classes give create and
 * output DTOs the same fields. Create variants add child items or attachments to insert, and
 * output variants add ids and loaded attachments. The event payload bundles a list, one of its
 * items and a result.
 */
using Jalrinix.AttachmentManagement.Attachments;
using Jalrinix.WorkList.ListResult;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace Jalrinix.WorkList.Works;

public interface IWorkListManagementAppService : IApplicationService
{
    Task<WorkListDto> CreateAsync(CreateWorkListDto input);
    /// <summary>
    /// Returns the list with its items ordered by Sort, each carrying its attachments.
    /// </summary>
    Task<WorkListWithDetailsDto> GetWorkListWithDetailsAsync(Guid id);
}

/// <summary>
/// 执行人/监督人
/// </summary>
public class WorkListUserDto
{
    public Guid UserId { get; set; }
    public string UserName { get; set; }
}

/// <summary>
/// 工作清单的字段(创建与输出共用)
/// </summary>
public class WorkListFieldsDto
{
    public string Name { get; set; }
    public string Description { get; set; }
    public DateTime BeginTime { get; set; }
    public DateTime EndTime { get; set; }
    public Guid? Executor { get; set; }
    public string ExecutorName { get; set; }
    /// <summary>
    /// Starts empty, so mapping and serialization see an empty list rather than null.
    /// </summary>
    public List<WorkListUserDto> Overseers { get; set; } = [];
    public WorkListType WorkListType { get; set; }
    public string EntityTypeName { get; set; }
    public string EntityId { get; set; }
}

public class CreateWorkListDto : WorkListFieldsDto
{
    /// <summary>
    /// Items are inserted after the list, each tied to the new list's id.
    /// </summary>
    public List<CreateWorkListItemDto> Items { get; set; } = [];
}

public class WorkListDto : WorkListFieldsDto
{
    public Guid Id { get; set; }
}

/// <summary>
/// 工作清单项的字段(创建与输出共用)
/// </summary>
public class WorkListItemFieldsDto
{
    public string Name { get; set; }
    public string Content { get; set; }
    public string Description { get; set; }
    public string Group { get; set; }
    public bool RequirePicture { get; set; }
    public bool RequireRemark { get; set; }
    public string DataType { get; set; }
    public Guid? DataId { get; set; }
    public ResultDataType ResultDataType { get; set; }
    public Guid? ListOptionId { get; set; }
    public int Sort { get; set; }
    public string EntityTypeName { get; set; }
    public string EntityId { get; set; }
}

public class CreateWorkListItemDto : WorkListItemFieldsDto
{
    /// <summary>
    /// CreateAsync reads FileToken, FileName, FileType, FileSize and SortNum from each entry to
    /// build an attachment owned by the new item.
    /// </summary>
    public List<CreateAttachmentDto> Attachments { get; set; } = [];
}

public class WorkListItemDto : WorkListItemFieldsDto
{
    public Guid Id { get; set; }
    public Guid WorkListId { get; set; }
    /// <summary>
    /// Filled from attachments stored under the item's type name and entity id, in SortNum order.
    /// </summary>
    public List<AttachmentDto> Attachments { get; set; } = [];
}

public class WorkListWithDetailsDto
{
    public WorkListDto List { get; set; }
    /// <summary>
    /// Items in Sort order.
    /// </summary>
    public List<WorkListItemDto> Items { get; set; }
}

public class WorkListItemResultDto : EntityDto<Guid>
{
    public Guid WorkListId { get; set; }
    public Guid WorkListItemId { get; set; }
    public List<AttachmentDto> Attachments { get; set; } = [];
    public List<WorkListItemResultCoExecutorDto> CoExecutors { get; set; } = [];
}

public class WorkListItemResultCoExecutorDto
{
    public Guid UserId { get; set; }
    public string UserName { get; set; }
}

/// <summary>
/// 清单项结果提交(分布式事件)
/// </summary>
public class SubmitWorkListItemResultEventData
{
    /// <summary>
    /// A full DTO of the list, sent along with the item and the result.
    /// </summary>
    public WorkListDto WorkList { get; set; }
    public WorkListItemDto WorkListItem { get; set; }
    public WorkListItemResultDto Result { get; set; }
}
