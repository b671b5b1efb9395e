/*
 * Looks up list definitions together with their tag names, their items in Sort order and each
 * item's attachments. FindByIdAsync loads one list by id. SearchAsync returns a page of sent
 * lists, optionally narrowed to the ids of entities that carry the requested tags. Both paths map
 * the list to a DTO, fill Tags from the tag provider using ListData.ListDataTypeName and the id as
 * a string, and set each item's attachments through the list manager before mapping the item.
 */
using Abp.TagManagement.Tagging;
using Jalrinix.AttachmentManagement.Attachments;
using Jalrinix.WorkList.Permissions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Caching.Distributed;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.BackgroundJobs;
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.WorkList.ListDefine;

public class ListDataLookupAppService(ITagProvider tagProvider, IListDataRepository listDataRepository,
    IListDataItemRepository listDataItemRepository, IListDataManager listDataManager) : WorkListAppService, IListDataLookupAppService
{
    private readonly ITagProvider _tagProvider = tagProvider;
    private readonly IListDataRepository _listDataRepository = listDataRepository;
    private readonly IListDataItemRepository _listDataItemRepository = listDataItemRepository;
    private readonly IListDataManager _listDataManager = listDataManager;

    public async Task<ListDataWithDetailsDto?> FindByIdAsync(Guid id)
    {
        var entity = await _listDataRepository.FindAsync(id);

        if (entity == null)
        {
            // No item, tag or attachment lookups run when the id is unknown.
            return null;
        }

        var listDataDto = ObjectMapper.Map<ListData, ListDataDto>(entity);
        
        ///标签
        var tags = await _tagProvider.GetAllTagsAsync(ListData.ListDataTypeName, listDataDto.Id.ToString());

        // Only tag names are kept, so the tag objects themselves are not part of the DTO.
        listDataDto.Tags = [.. tags.Items.Select(x => x.Name)];

        ///列表项
        var itemQueryable = await _listDataItemRepository.GetQueryableAsync();

        var items = await itemQueryable.Where(x=>x.ListDataId == id).OrderBy(x=>x.Sort).ToDynamicListAsync<ListDataItem>();

        //附件信息
        foreach (var item in items)
        {
            var attachments = await _listDataManager.GetAttachmentsAsync(item);

            // Attachments are set on the entity before mapping so that ListDataItemDto can be
            // built from an item that already carries them.
            item.Attachments = attachments;
        }

        var itemDtos = items.Select(x=>ObjectMapper.Map<ListDataItem,ListDataItemDto>(x)).ToList();

        return new ListDataWithDetailsDto() { List= listDataDto, Items = itemDtos};
    }

    public async Task<PagedResultDto<ListDataWithDetailsDto>> SearchAsync(SearchInput input)
    {
        List<Guid> ids = [];
        //标签
        if (!input.Tags.IsNullOrEmpty())
        {
            //获取符合标签的列表ids
            try
            {
                // The tag provider returns entity ids as strings, and each one is parsed back into
                // a Guid.
                var tagResult = await _tagProvider.GetEntitiesAsync(input.Tags, ListData.ListDataTypeName);
                // The list is assigned only after every id has parsed, so if the lookup or any
                // parse throws, ids keeps its empty starting value.
                ids = [.. tagResult.Items.Select(x => Guid.Parse(x))];
            }
            catch (Exception)
            {
                
            }
        }

        //数据查询
        var datas = await _listDataRepository.GetListAsync(input.Filter, 
            categoryId: input.CategoryId, isSended: true, listDataIds: ids, sorting: input.Sorting, maxResultCount: input.MaxResultCount, skipCount: input.SkipCount, parentId: input.ParentId);

        // The count uses the same filters as the query above but no paging, so TotalCount covers
        // every match rather than just this page.
        var totalCount = await _listDataRepository.GetCountAsync(input.Filter, isSended: true, categoryId: input.CategoryId, listDataIds: ids, parentId: input.ParentId);

        var dtos = datas.Select(x => ObjectMapper.Map<ListData, ListDataDto>(x)).ToList();

        //设置标签
        foreach (var dto in dtos)
        {
            // One tag call is made per list on the page.
            var tags = await _tagProvider.GetAllTagsAsync(ListData.ListDataTypeName, dto.Id.ToString());

            dto.Tags = [.. tags.Items.Select(x => x.Name)];
        }

        //列表项
        var listDataIds = dtos.Select(x=>x.Id);

        var itemQueryable = await _listDataItemRepository.GetQueryableAsync();

        // A single query loads the items of every list on the page, and they are split per list in
        // memory below. For example, a page of 3 lists costs one item query and 3 tag calls.
        var items = await itemQueryable.Where(x=> listDataIds.Contains(x.ListDataId)).OrderBy(x=>x.Sort).ToDynamicListAsync<ListDataItem>();

        //构建数据结果
        List<ListDataWithDetailsDto> result = [];

        foreach (var listDataDto in dtos)
        {
            var listDataItems = items.Where(x => x.ListDataId == listDataDto.Id).ToList();

            //附件信息
            foreach (var item in listDataItems)
            {
                // Attachments are fetched with one call per item.
                var attachments = await _listDataManager.GetAttachmentsAsync(item);

                item.Attachments = attachments;
            }

            var detailsDtos = listDataItems.Select(x => ObjectMapper.Map<ListDataItem, ListDataItemDto>(x)).ToList();

            var detailsDto = new ListDataWithDetailsDto() { List = listDataDto, Items = detailsDtos };

            result.Add(detailsDto);
        }

        return new PagedResultDto<ListDataWithDetailsDto>(totalCount, result);
    }
}
