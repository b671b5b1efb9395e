/*
 * Defines a tenant-scoped list category with creation auditing. Code and TenantId are set only in
 * the constructor, while name, description and parent each have a setter method. Categories nest
 * through ParentId.
 */
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.WorkList.ListCategories;

/// <summary>
/// 清单分类
/// </summary>
public class ListCategory : CreationAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; private set; }
    public string Code { get; private set; }
    public string Name { get; private set; }
    public string Description { get; private set; }
    public Guid? ParentId { get; private set; }

    public ListCategory(Guid id, string code, string name, string description, Guid? parentId, Guid? tenantId) : base(id)
    {
        Code = code;
        Name = name;
        Description = description;
        ParentId = parentId;
        TenantId = tenantId;
    }

    public void SetName(string name) => Name = name;
    public void SetDescription(string description) => Description = description;
    public void SetParentId(Guid? parentId) => ParentId = parentId;
}
