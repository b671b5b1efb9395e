/*
 * Defines the shapes company lists and items take at the application-service boundary. Unlike the
 * entities, which store the owner as two strings, these carry it as a nullable EntityType plus a
 * Guid EntityId, with EntityName added on input. They also add attachment lists and an
 * ExtraProperties dictionary. A list update has the same shape as a list create. An item create
 * extends the item update with the list id, result data type and option id, which the update input
 * does not carry.
 */
using Jalrinix.AbpExtensions.Core.EntityExtensions;
using Jalrinix.AttachmentManagement.Attachments;
using Jalrinix.WorkList.CrudBase;
using Jalrinix.WorkList.ListResult;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Data;

namespace Jalrinix.WorkList.CompanyListDatas.Dtos;

public class CompanyListDataDto : EntityDto<Guid>
{
    public string Name { get; set; }
    public string BusinessName { get; set; }
    public bool IsEnabled { get; set; }
    public string Description { get; set; }
    public Guid? SourceListDataId { get; set; }
    public Guid? ParentId { get; set; }
    public Guid? CategoryId { get; set; }
    public int Level { get; set; }
    public EntityType? EntityType { get; set; }
    public Guid? EntityId { get; set; }
    public List<AttachmentDto> Attachments { get; set; }
    public ExtraPropertyDictionary ExtraProperties { get; set; }
}

public class CompanyListDataCreateDto
{
    public string Name { get; set; }
    public string BusinessName { get; set; }
    public string Description { get; set; }
    public Guid? CategoryId { get; set; }
    /// <summary>
    /// Nullable here, unlike the output DTO, so an omitted level can be told apart from 0.
    /// </summary>
    public int? Level { get; set; }
    public EntityType? EntityType { get; set; }
    public Guid? EntityId { get; set; }
    public string EntityName { get; set; }
    /// <summary>
    /// Starts empty, so a request that omits the property still yields a list rather than null.
    /// </summary>
    public List<CreateAttachmentDto> Attachments { get; set; } = [];
}

public class CompanyListDataUpdateDto : CompanyListDataCreateDto;

/// <summary>
/// Adds owner and business-name criteria to the inherited Filter, paging and sorting fields.
/// </summary>
public class GetCompanyListDataRequestDto : PagedAndSortedFilterResultRequestDto
{
    public EntityType? EntityType { get; set; }
    public Guid? EntityId { get; set; }
    public string BusinessName { get; set; }
}

public class CompanyListDataWithDetailsDto
{
    public CompanyListDataDto List { get; set; }
    public List<CompanyListDataItemDto> Items { get; set; }
}

public class CompanyListDataItemDto : EntityDto<Guid>
{
    public Guid CompanyListDataId { get; set; }
    public string Group { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public int Sort { get; set; }
    public int Level { get; set; }
    public ResultDataType ResultDataType { get; set; }
    public Guid? ListOptionId { get; set; }
    public EntityType? EntityType { get; set; }
    public Guid? EntityId { get; set; }
    public List<AttachmentDto> Attachments { get; set; }
    public ExtraPropertyDictionary ExtraProperties { get; set; }
}

public class CompanyListDataItemUpdateDto
{
    public string Group { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public int Sort { get; set; }
    public int Level { get; set; }
    public EntityType? EntityType { get; set; }
    public Guid? EntityId { get; set; }
    public string EntityName { get; set; }
    /// <summary>
    /// Starts empty for the same reason as on the list create input.
    /// </summary>
    public List<CreateAttachmentDto> Attachments { get; set; } = [];
}

public class CompanyListDataItemCreateDto : CompanyListDataItemUpdateDto
{
    public Guid CompanyListDataId { get; set; }
    public ResultDataType ResultDataType { get; set; }
    public Guid? ListOptionId { get; set; }
}
