/*
 * Application service for list categories that creates, reads, pages, updates and deletes them
 * through the repository and maps entities to DTOs. Create and update both reject a name already
 * used by another category with the same parent, using FindByNameAsync. Create also gets a code
 * from the code provider for the current tenant. AddTestDataAsync walks a tree of test items and
 * calls CreateAsync for each one, so every child is created under the new Id of its parent.
 */
using Jalrinix.WorkList.Permissions;
using Microsoft.AspNetCore.Authorization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Guids;

namespace Jalrinix.WorkList.ListCategories;

/// <summary>
/// With no policy given, every method here needs only an authenticated caller.
/// </summary>
[Authorize]
public class ListCategoryAppService : WorkListAppService , IListCategoryAppService
{
    private readonly IListCategoryRepository _listCategoryRepository;
    private readonly IListCategoryCodeProvider _listCategoryCodeProvider;
    public ListCategoryAppService(IListCategoryRepository listCategories, IListCategoryCodeProvider listCategoryCodeProvider)
    {
        _listCategoryRepository = listCategories;
        _listCategoryCodeProvider = listCategoryCodeProvider;
    }

    public async Task<ListCategoryDto> CreateAsync(CreateListCategoryDto input)
    {
        // Names are unique per parent: the same name may exist under different parents, and a root
        // category clashes only with other categories that have no parent.
        var category = await FindByNameAsync(input.Name, input.ParentId);

        if (category != null)
        {
            throw new UserFriendlyException(L["CategoryHasExisted", input.Name]);
        }

        // The code is requested only after the duplicate check passes.
        string code = await _listCategoryCodeProvider.GetNextAsync(CurrentTenant.Id);

        category = new(GuidGenerator.Create(), code, input.Name, input.Description, input.ParentId, CurrentTenant.Id);

        category = await _listCategoryRepository.InsertAsync(category);

        return ObjectMapper.Map<ListCategory, ListCategoryDto>(category);
    }

    public async Task DeleteAsync(Guid id)
    {
        await _listCategoryRepository.DeleteAsync(id);
    }

    public async Task<ListCategoryDto> GetAsync(Guid id)
    {
        var entity = await _listCategoryRepository.GetAsync(id);

        return ObjectMapper.Map<ListCategory,ListCategoryDto>(entity);
    }

    public async Task<PagedResultDto<ListCategoryDto>> GetListAsync(GetListCategoriesInput input)
    {
      

        var queryable =await _listCategoryRepository.GetQueryableAsync();

        // A null or empty Filter applies no filter; otherwise a match in the name or in a
        // non-empty description is enough.
        var query = queryable.WhereIf(!input.Filter.IsNullOrEmpty(),
            x => x.Name.Contains(input.Filter) || (!string.IsNullOrEmpty(x.Description) && x.Description.Contains(input.Filter)));

        // The count is taken before paging, so with 45 matches, SkipCount 40 and MaxResultCount 10
        // the result holds 5 items and TotalCount 45.
        var totalCount = await AsyncExecuter.CountAsync(query);

        // Ordering by CreationTime keeps the page order stable between requests.
        var entities = await AsyncExecuter.ToListAsync(query.OrderBy(x => x.CreationTime).PageBy(input.SkipCount, input.MaxResultCount));

        return new PagedResultDto<ListCategoryDto>(totalCount, entities.Select(x=>ObjectMapper.Map<ListCategory,ListCategoryDto>(x)).ToList());
    }

    public async Task<ListCategoryDto> UpdateAsync(Guid id, UpdateListCategoryDto input)
    {
        var category = await _listCategoryRepository.GetAsync(id);

        var existingCategory = await FindByNameAsync(input.Name, input.ParentId);

        // The Id check lets a category keep its own name; only a different category with the same
        // name and parent is a conflict.
        if (existingCategory != null && existingCategory.Id != id)
        {
            throw new UserFriendlyException(L["CategoryHasExisted", input.Name]);
        }

        category.SetName(input.Name);

        category.SetDescription(input.Description);

        category.SetParentId(input.ParentId);

        await _listCategoryRepository.UpdateAsync(category);

        return ObjectMapper.Map<ListCategory, ListCategoryDto>(category);
    }

    /// <summary>
    /// A null parentId searches only root categories, and a value searches only the children of
    /// that parent; the method returns null when nothing matches.
    /// </summary>
    private async Task<ListCategory?> FindByNameAsync(string name,Guid? parentId = null)
    {
        var queryable = (await _listCategoryRepository.GetQueryableAsync())
            .WhereIf(parentId.HasValue, x => x.ParentId.HasValue && x.ParentId.Value == parentId.Value)
            .WhereIf(!parentId.HasValue, x => !x.ParentId.HasValue)
            .Where(x => x.Name == name);

        return await AsyncExecuter.FirstOrDefaultAsync(queryable);
    }

    /// <summary>
    /// 添加专项检测模版分类
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public async Task AddTestDataAsync(List<TestDataDto> input, Guid? parentId = null)
    {
        foreach (var item in input) 
        { 
            // The item's id is stored as the Description, and a duplicate name at any level throws
            // and stops the walk.
            var category = await CreateAsync(new CreateListCategoryDto() { Name=item.name, Description =item.id, ParentId = parentId});

            if (item.children != null)
            {
                // Recursion depth follows the depth of the input tree.
                await AddTestDataAsync(item.children, category.Id);
            }
        }
    }
}
