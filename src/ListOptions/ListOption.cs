/*
 * Domain model of a list option as an aggregate root that owns its items. Items form a tree stored
 * flat: each item points to its parent item by ParentId. The name changes only through the
 * constructor or SetName, while Description and IsUsed are freely settable.
 */
using Jalrinix.WorkList.ListResult;
using Volo.Abp.Domain.Entities;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.WorkList.ListOptions;

/// <summary>
/// 列表选项 (下拉数据源)
/// </summary>
public class ListOption : AggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; private set; }
    public string Name { get; private set; }
    public string Description { get; set; }
    /// <summary>已被清单项引用, 不能删除</summary>
    public bool IsUsed { get; set; }
    /// <summary>
    /// Starts as an empty list, so items can be added right after construction without a null
    /// check.
    /// </summary>
    public List<ListOptionItem> Items { get; private set; } = [];

    public ListOption(Guid id, string name, string description, Guid? tenantId) : base(id)
    {
        Name = name;
        Description = description;
        TenantId = tenantId;
    }

    public void SetName(string name) => Name = name;
}

public class ListOptionItem : Entity<Guid>
{
    public string Label { get; private set; }
    public string Value { get; set; }
    /// <summary>
    /// Null for a top-level item. Otherwise it holds the Id of another item in the same option.
    /// </summary>
    public Guid? ParentId { get; private set; }
    public bool IsOther { get; private set; }
    public ResultDataType DataType { get; private set; }

    public ListOptionItem(Guid id, string label, string value, Guid? parentId, bool isOther, ResultDataType dataType) : base(id)
    {
        Label = label;
        Value = value;
        ParentId = parentId;
        IsOther = isOther;
        DataType = dataType;
    }
}
