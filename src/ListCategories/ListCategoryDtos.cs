/*
 * Defines the data shapes and the contract of the list-category service. A category carries a
 * code, a name, a description and an optional ParentId. Create and update inputs carry the name,
 * description and parent, but no code. Paged listing uses the shared filter, sort and page
 * request. AddTestDataAsync takes nested id/name/children nodes plus an optional parentId.
 */
using Jalrinix.WorkList.CrudBase;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace Jalrinix.WorkList.ListCategories;

public class ListCategoryDto : EntityDto<Guid>
{
    public string Code { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public Guid? ParentId { get; set; }
}

public class CreateListCategoryDto
{
    public string Name { get; set; }
    public string Description { get; set; }
    public Guid? ParentId { get; set; }
}

/// <summary>
/// Update reuses the create fields unchanged, so neither input carries Code.
/// </summary>
public class UpdateListCategoryDto : CreateListCategoryDto;

public class GetListCategoriesInput : PagedAndSortedFilterResultRequestDto;

/// <summary>
/// 导入的分类树节点
/// </summary>
public class TestDataDto
{
    public string id { get; set; }
    public string name { get; set; }
    public List<TestDataDto> children { get; set; }
}

public interface IListCategoryAppService : IApplicationService
{
    Task<ListCategoryDto> CreateAsync(CreateListCategoryDto input);
    Task DeleteAsync(Guid id);
    Task<ListCategoryDto> GetAsync(Guid id);
    Task<PagedResultDto<ListCategoryDto>> GetListAsync(GetListCategoriesInput input);
    Task<ListCategoryDto> UpdateAsync(Guid id, UpdateListCategoryDto input);
    Task AddTestDataAsync(List<TestDataDto> input, Guid? parentId = null);
}
