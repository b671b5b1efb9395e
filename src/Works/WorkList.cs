/*
 * Domain model for work lists. A list owns its tags and overseers as child objects. Items are
 * separate aggregates linked to the list by WorkListId, and results are linked by both WorkListId
 * and WorkListItemId. A list records its source as an EntityTypeName and EntityId string pair,
 * which the list-data repository reads to decide whether a list was sent. The event object
 * flattens tags into plain strings.
 */
using Jalrinix.WorkList.ListResult;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.Domain.Entities.Events.Distributed;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.WorkList.Works;

public enum WorkListType
{
    HG,
    Monitor
}

/// <summary>
/// 工作清单(缓存以 JSON 序列化,子对象不引用所有者)
/// </summary>
public class WorkList : CreationAuditedAggregateRoot<Guid>, IMultiTenant
{
    public string Name { get; set; }
    public string Description { get; set; }
    public DateTime BeginTime { get; set; }
    public DateTime EndTime { get; set; }
    public Guid? Executor { get; set; }
    public string ExecutorName { get; set; }
    public WorkListType WorkListType { get; set; }
    /// <summary>
    /// Together with EntityId, this names the source entity. The list-data repository looks for
    /// ListData.ListDataTypeName here.
    /// </summary>
    public string EntityTypeName { get; set; }
    /// <summary>
    /// A string, not a Guid, so it holds whatever key format the source uses. For list data, this
    /// is the GetString form of a dictionary holding "ListDataId".
    /// </summary>
    public string EntityId { get; set; }
    public Guid? TenantId { get; set; }
    /// <summary>
    /// Tags are wrapper objects holding a single string each, and they carry no reference back to
    /// the list.
    /// </summary>
    public List<WorkListTag> Tags { get; set; } = [];
    public List<WorkListUser> Overseers { get; set; } = [];
}

public class WorkListTag
{
    public string Tag { get; set; }
}

/// <summary>
/// 监督人/协同执行人
/// </summary>
public class WorkListUser
{
    public Guid UserId { get; set; }
    public string UserName { get; set; }
}

public class WorkListItem : AggregateRoot<Guid>, IMultiTenant
{
    /// <summary>
    /// Items are their own aggregates and point to the list only by id. Loading a list does not
    /// load its items.
    /// </summary>
    public Guid WorkListId { get; set; }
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
    /// <summary>
    /// Used to order items when a list is read back with its details.
    /// </summary>
    public int Sort { get; set; }
    public string EntityTypeName { get; set; }
    /// <summary>
    /// The item's own source pair, separate from the attachment key built from the item.
    /// </summary>
    public string EntityId { get; set; }
    public Guid? TenantId { get; set; }
}

/// <summary>
/// 清单项执行结果
/// </summary>
public class WorkListItemResult : CreationAuditedAggregateRoot<Guid>
{
    public Guid WorkListId { get; set; }
    public Guid WorkListItemId { get; set; }
    /// <summary>
    /// Attachments are referenced only by FileId.
    /// </summary>
    public List<WorkListItemResultAttachment> Attachments { get; set; } = [];
    public List<WorkListUser> CoExecutors { get; set; } = [];
}

public class WorkListItemResultAttachment
{
    public Guid FileId { get; set; }
}

public class WorkListEto : EntityEto
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public WorkListType WorkListType { get; set; }
    public string EntityTypeName { get; set; }
    public string EntityId { get; set; }
    /// <summary>
    /// Tags as plain strings rather than WorkListTag objects.
    /// </summary>
    public List<string> Tags { get; set; }
}
