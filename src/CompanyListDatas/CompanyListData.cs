/*
 * Defines the company list aggregate and its item aggregate, both tenant-scoped and changed mostly
 * through their own methods, plus a list-with-items pair and two event transfer shapes. A
 * CompanyListData is built by setting Id, IsEnabled and TenantId, then running Update for the
 * editable fields and SetEntity for the owner reference. An item is built the same way through its
 * own Update, but it gets its owner reference and Level only from later SetEntity and SetLevel
 * calls. Items point to their list through CompanyListDataId.
 */
using Jalrinix.WorkList.ListResult;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Entities.Events.Distributed;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.WorkList.CompanyListDatas;

/// <summary>
/// 公司清单
/// </summary>
public class CompanyListData : AggregateRoot<Guid>, IMultiTenant
{
    public string Name { get; private set; }
    public string BusinessName { get; private set; }
    public bool IsEnabled { get; private set; }
    public string Description { get; private set; }
    public Guid? SourceListDataId { get; private set; }
    public Guid? ParentId { get; private set; }
    public Guid? CategoryId { get; private set; }
    public Guid? TenantId { get; private set; }
    public int Level { get; set; }
    public string EntityTypeName { get; private set; }
    public string EntityId { get; private set; }

    /// <summary>
    /// IsEnabled and TenantId are set only here, because neither Update nor SetEntity touches them.
    /// </summary>
    public CompanyListData(Guid id, string name, string businessName, bool isEnabled, string description,
        Guid? sourceListDataId, Guid? parentId, Guid? categoryId, Guid? tenantId, string entityTypeName, string entityId)
    {
        Id = id;
        IsEnabled = isEnabled;
        TenantId = tenantId;
        Update(id, name, businessName, description, sourceListDataId, parentId, categoryId);
        SetEntity(entityTypeName, entityId);
    }

    /// <summary>
    /// Every field is overwritten on each call, so a null argument clears the stored value.
    /// IsEnabled, TenantId, Level and the owner reference are left unchanged.
    /// </summary>
    public void Update(Guid id, string name, string businessName, string description, Guid? sourceListDataId, Guid? parentId, Guid? categoryId)
    {
        Name = name;
        BusinessName = businessName;
        Description = description;
        SourceListDataId = sourceListDataId;
        ParentId = parentId;
        CategoryId = categoryId;
    }

    /// <summary>
    /// The owner is kept as two strings. The repository filters and FindByNameAsync compare them by
    /// exact equality.
    /// </summary>
    public void SetEntity(string entityTypeName, string entityId)
    {
        EntityTypeName = entityTypeName;
        EntityId = entityId;
    }
}

/// <summary>
/// 公司清单项
/// </summary>
public class CompanyListDataItem : AggregateRoot<Guid>, IMultiTenant
{
    /// <summary>
    /// Computed once from the type, so it tracks renames of the namespace or class.
    /// </summary>
    public static string FullName { get; } = typeof(CompanyListDataItem).FullName;

    public Guid CompanyListDataId { get; private set; }
    public string Group { get; private set; }
    public string Name { get; private set; }
    public string Description { get; private set; }
    public int Sort { get; set; }
    public int Level { get; private set; }
    public ResultDataType ResultDataType { get; set; }
    public Guid? ListOptionId { get; set; }
    public Guid? TenantId { get; private set; }
    public string EntityTypeName { get; private set; }
    public string EntityId { get; private set; }

    /// <summary>
    /// Level stays 0 and the owner reference stays null until SetLevel and SetEntity are called.
    /// </summary>
    public CompanyListDataItem(Guid id, Guid companyListDataId, string group, string name, string description, int sort, Guid? tenantId)
    {
        Id = id;
        TenantId = tenantId;
        Update(companyListDataId, group, name, description, sort);
    }

    public void Update(Guid companyListDataId, string group, string name, string description, int sort)
    {
        CompanyListDataId = companyListDataId;
        Group = group;
        Name = name;
        Description = description;
        Sort = sort;
    }

    /// <summary>
    /// The id comes first and the type name second, the reverse of CompanyListData.SetEntity. Both
    /// parameters are strings, so swapped arguments still compile and store the wrong values.
    /// </summary>
    public void SetEntity(string entityId, string entityTypeName)
    {
        EntityId = entityId;
        EntityTypeName = entityTypeName;
    }

    public void SetLevel(int level) => Level = level;
}

/// <summary>
/// Filled by the repository's WithItemsAsync, one instance per list.
/// </summary>
public class CompanyListDataWithDetails
{
    public CompanyListData List { get; set; }
    public List<CompanyListDataItem> Items { get; set; }
}

public class CompanyListDataEto : EntityEto
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public string EntityTypeName { get; set; }
    public string EntityId { get; set; }
}

public class CompanyListDataItemEto : EntityEto
{
    public Guid Id { get; set; }
    public Guid CompanyListDataId { get; set; }
    public string Name { get; set; }
    public string EntityTypeName { get; set; }
    public string EntityId { get; set; }
}
