/*
 * Defines the checklist and checklist item entities, a list-with-items pair, and the event data
 * carrying a checklist sent out as a work list. Most fields here have public setters. IsRelease
 * and IsShared change only through methods, and Release can set IsRelease to true but nothing
 * shown sets it back. Items point to their checklist through ListDataId.
 */
using Jalrinix.AttachmentManagement.Attachments;
using Jalrinix.WorkList.ListResult;
using Jalrinix.WorkList.Works;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.WorkList.ListDefine;

/// <summary>
/// 检查清单
/// </summary>
public class ListData : CreationAuditedAggregateRoot<Guid>, IMultiTenant
{
    /// <summary>
    /// A literal string, so it does not follow a rename of the namespace or class, unlike a
    /// typeof(...).FullName value.
    /// </summary>
    public const string ListDataTypeName = "Jalrinix.WorkList.ListDefine.ListData";

    public string Name { get; set; }
    public string Description { get; set; }
    public Guid? CategoryId { get; set; }
    public Guid? ParentId { get; set; }
    public bool IsRelease { get; private set; }
    public bool IsShared { get; private set; }
    public Guid? TenantId { get; set; }

    public void Release() => IsRelease = true;

    public void SetShared(bool isShared) => IsShared = isShared;
}

/// <summary>
/// 检查清单项
/// </summary>
public class ListDataItem : AggregateRoot<Guid>, IMultiTenant
{
    public const string FullTypeName = "Jalrinix.WorkList.ListDefine.ListDataItem";

    public Guid ListDataId { get; set; }
    public string Group { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public int Sort { get; set; }
    public ResultDataType ResultDataType { get; set; }
    public Guid? ListOptionId { get; set; }
    public Guid? TenantId { get; set; }

    /// <summary>
    /// 附件(由服务填充,不存储)
    /// </summary>
    public List<Attachment> Attachments { get; set; } = [];
}

public class ListDataWithDetails
{
    public ListData List { get; set; }
    public List<ListDataItem> Items { get; set; }
}

/// <summary>
/// 清单已下发
/// </summary>
public class ListDataSendedEventData
{
    public WorkListWithDetailsDto WorkListData { get; set; }
}
