/*
 * Defines the trimmed list and item shapes returned by the lookup service. Each list carries its
 * level and items, and each item carries its result type, option id and a single extended property
 * instead of attachments.
 */
using Jalrinix.ExtendPropertyManagement.ExtendProperties.Dtos;
using Jalrinix.WorkList.ListResult;
using Volo.Abp.Application.Dtos;

namespace Jalrinix.WorkList.CompanyListDatas.LookUpDtos;

public class CompanyListDataSampleDto : EntityDto<Guid>
{
    public string Name { get; set; }
    public string BusinessName { get; set; }
    public string Description { get; set; }
    public int Level { get; set; }
    public List<CompanyListDataItemSampleDto> Items { get; set; }
}

public class CompanyListDataItemSampleDto : EntityDto<Guid>
{
    public string Group { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public int Sort { get; set; }
    public ResultDataType ResultDataType { get; set; }
    public Guid? ListOptionId { get; set; }
    public ExtendPropertyDto ExtendProperty { get; set; }
}
