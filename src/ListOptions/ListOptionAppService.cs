/*
 * Exposes create, read, paged list, update, delete and item-adding operations for option lists to
 * authorized callers. Reads and writes go through the option-list repository, while every item is
 * attached by the manager's AddItem, which returns the new item so its id can serve as parent for
 * nested children. Writes follow one path: load the list with its Items (or build a new one), add
 * items top-down with recursion, persist, then map the aggregate to a DTO.
 */
using Jalrinix.WorkList.Permissions;
using Jalrinix.WorkList.ListResult;
using Jalrinix.WorkList.ListOptions.Dtos;
using System;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using Jalrinix.WorkList.CrudBase;
using Microsoft.AspNetCore.Authorization;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.WorkList.ListOptions;

[Authorize]
public class ListOptionAppService : WorkListAppService,
    IListOptionAppService
{
    private readonly IListOptionManager _listOptionManager;
    private readonly IListOptionRepository _listOptionRepository;
    public ListOptionAppService(
        IListOptionManager listOptionManager,
        IListOptionRepository listOptionRepository)
    {
        _listOptionManager = listOptionManager;
        _listOptionRepository = listOptionRepository;
    }

    public async Task<ListOptionDto> AddItemAsync(Guid id, ListOptionItemCreateDto input)
    {
        var listOption = await _listOptionRepository.GetAsync(id);

        // Items are loaded before AddItem runs so new entries join the stored collection that
        // UpdateAsync then saves.
        await _listOptionRepository.EnsureCollectionLoadedAsync(listOption, x => x.Items);

        var parent = _listOptionManager.AddItem(listOption, input.Label, input.Value, input.ParentId, input.IsOther, input.DataType);

        // Only the top-level item takes input.ParentId; every nested child is parented to the id
        // just returned.
        SetOptionItemChildren(input, listOption, parent.Id);

        listOption = await _listOptionRepository.UpdateAsync(listOption);
        return ObjectMapper.Map<ListOption, ListOptionDto>(listOption);
    }

    /// <summary>
    /// Walks the input tree depth-first, adding each child under the item created for its parent.
    /// Example: A with children B (which has child D) and C is added in the order B under A, D
    /// under B, C under A. A null or empty Children list ends the recursion.
    /// </summary>
    private void SetOptionItemChildren(ListOptionItemCreateDto input, ListOption listOption, Guid parentId)
    {
        if (!input.Children.IsNullOrEmpty())
        {
            foreach (var child in input.Children)
            {
                var item = _listOptionManager.AddItem(listOption, child.Label, child.Value, parentId,
                    child.IsOther, child.DataType);
                SetOptionItemChildren(child, listOption, item.Id);
            }
        }
    }

    public async Task<ListOptionDto> CreateAsync(ListOptionCreateDto input)
    {
        var listOption = new ListOption(GuidGenerator.Create(), input.Name, input.Description, CurrentTenant.Id);
        // A null Items list makes the comparison false, so the list is created with no items.
        if (input.Items?.Count() > 0)
        {
            foreach (var item in input.Items)
            {
                var parent = _listOptionManager.AddItem(listOption, item.Label, item.Value, item.ParentId,
                    item.IsOther, item.DataType);
                SetOptionItemChildren(item, listOption, parent.Id);
            }
        }

        listOption = await _listOptionManager.CreateAsync(listOption);
        return ObjectMapper.Map<ListOption, ListOptionDto>(listOption);
    }

    public async Task DeleteAsync(Guid id)
    {
        // The predicate only matches a list whose IsUsed is false, so calling this for a list that
        // is in use deletes nothing.
        await _listOptionRepository.DeleteAsync(x => x.IsUsed == false&& x.Id == id);
    }

    public async Task<ListOptionDto> GetAsync(Guid id)
    {
        var listOption = await _listOptionRepository.GetAsync(id);
        await _listOptionRepository.EnsureCollectionLoadedAsync(listOption, x => x.Items);
        return ObjectMapper.Map<ListOption, ListOptionDto>(listOption);
    }

    public async Task<PagedResultDto<ListOptionDto>> GetListAsync(GetListOptionRequestDto input)
    {
        // Counting and paging are separate queries with the same filter, so TotalCount covers
        // every match, not only this page.
        var totalCount = await _listOptionRepository.GetCountAsync(input.Filter);
        var items = await _listOptionRepository.GetListAsync(filter: input.Filter,
            sorting: input.Sorting,
            maxResultCount: input.MaxResultCount,
            skipCount: input.SkipCount,
            includeDetails: true);

        return new PagedResultDto<ListOptionDto>(totalCount, items.Select(x => ObjectMapper.Map<ListOption, ListOptionDto>(x)).ToList());
    }

    public async Task<ListOptionDto> UpdateAsync(Guid id, ListOptionUpdateDto input)
    {
        var listOption = await _listOptionRepository.GetAsync(id);
        await _listOptionRepository.EnsureCollectionLoadedAsync(listOption, x => x.Items);

        listOption.SetName(input.Name);
        listOption.Description = input.Description;

        // If Items is null or empty, the existing items stay unchanged.
        if (input.Items?.Count() > 0)
        {
            // Existing items whose label is absent from the input are dropped before input items
            // are added. Example: stored Red and Blue with input Red and Green removes Blue, then
            // passes Red and Green to AddItem.
            listOption.Items.RemoveAll(x => !input.Items.Select(i => i.Label).Contains(x.Label));
            foreach (var item in input.Items)
            {
                var parent = _listOptionManager.AddItem(listOption, item.Label, item.Value, item.ParentId,
                    item.IsOther, item.DataType);
                SetOptionItemChildren(item, listOption, parent.Id);
            }
        }

        listOption = await _listOptionRepository.UpdateAsync(listOption);
        return ObjectMapper.Map<ListOption, ListOptionDto>(listOption);
    }
}
