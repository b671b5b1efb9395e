/*
 * Carries the fields for creating or updating an extended property on a company list item. The
 * item id travels as a string in EntityId, and MinLimit and MaxLimit are optional numeric bounds.
 */
namespace Jalrinix.WorkList.CompanyListDatas.ExtendPropertyDtos;

/// <summary>
/// 清单项扩展属性; EntityId 为清单项 id
/// </summary>
public class CompanyListExtendPropertyCreateDto
{
    public string EntityId { get; set; }
    public string DataType { get; set; }
    public Guid? DataTypeId { get; set; }
    public string Description { get; set; }
    public string DisplayName { get; set; }
    public bool Editabled { get; set; }
    public string FieldName { get; set; }
    public Guid? ListId { get; set; }
    public bool Required { get; set; }
    public string Value { get; set; }
    public int Sort { get; set; }
    public string Unit { get; set; }
    public double? MaxLimit { get; set; }
    public double? MinLimit { get; set; }
}
