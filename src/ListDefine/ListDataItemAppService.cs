/*
 * Application service for the items of a list. Read paths load each item's attachments through the
 * list data manager and set them on the entity before mapping. Create inserts the item, then links
 * a new Attachment for each input file. Update maps onto the stored item and replaces its
 * attachments through the attachment service. Delete goes through the manager, and GetListAllAsync
 * returns every item of one list without paging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using Abp.TagManagement.Tagging;
using Jalrinix.WorkList.Permissions;
using Microsoft.AspNetCore.Authorization;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using Jalrinix.AttachmentManagement.Attachments;
using Jalrinix.AbpExtensions.Core.EntityExtensions;

namespace Jalrinix.WorkList.ListDefine;

/// <summary>
/// As with the list service, it is not auto-exposed as an API, and every method needs the Default
/// item permission.
/// </summary>
[RemoteService(IsEnabled = false)]
[Authorize(WorkListPermissions.ListDataItems.Default)]
public class ListDataItemAppService : ApplicationService, IListDataItemAppService
{
    private readonly IListDataItemRepository _listDataItemRepository;
    private readonly IAttachmentAppService _attachmentAppService;
    private readonly IListDataManager _listDataManager;

    public ListDataItemAppService(IListDataManager listDataManager,
        IListDataItemRepository listDataItemRepository, IAttachmentAppService attachmentAppService)
    {
        _listDataItemRepository = listDataItemRepository;
        _attachmentAppService = attachmentAppService;
        _listDataManager = listDataManager;
    }

    private ListDataItemDto MapDto(ListDataItem item)
    {
        return ObjectMapper.Map<ListDataItem, ListDataItemDto>(item);
    }

    /// <summary>
    /// Count and page use the same filters, so TotalCount describes the whole filtered set, not
    /// just this page.
    /// </summary>
    public virtual async Task<PagedResultDto<ListDataItemDto>> GetListAsync(GetListDataItemsInput input)
    {
        var totalCount =
            await _listDataItemRepository.GetCountAsync(input.ListDataId, input.FilterText, input.Name,
                input.Description);
        var items = await _listDataItemRepository.GetListAsync(input.ListDataId, input.FilterText, input.Name,
            input.Description, input.Sorting, input.MaxResultCount, input.SkipCount);
        var dtos = await SetItemDtos(items);
        return new PagedResultDto<ListDataItemDto>
        {
            TotalCount = totalCount,
            Items = dtos
        };
    }

    /// <summary>
    /// Items are handled one after another, so the output keeps the input order. Each item costs
    /// its own attachment lookup.
    /// </summary>
    private async Task<List<ListDataItemDto>> SetItemDtos(List<ListDataItem> items)
    {
        var dtos = new List<ListDataItemDto>();
        foreach (var i in items)
        {
            var dto = await GetDto(i);
            dtos.Add(dto);
        }

        return dtos;
    }

    /// <summary>
    /// The loaded attachments are written onto the entity itself before mapping, so the DTO
    /// includes them.
    /// </summary>
    private async Task<ListDataItemDto> GetDto(ListDataItem item)
    {
        var attachments = await _listDataManager.GetAttachmentsAsync(item);
        item.Attachments = attachments;
        return MapDto(item);
    }

    public virtual async Task<ListDataItemDto> GetAsync(Guid id)
    {
        var listDataItem = await _listDataItemRepository.GetAsync(id);

        return await GetDto(listDataItem);
    }

    [Authorize(WorkListPermissions.ListDataItems.Delete)]
    public virtual async Task DeleteAsync(Guid id)
    {
        await _listDataManager.RemoveListItemAsync(id);
    }

    [Authorize(WorkListPermissions.ListDataItems.Create)]
    public virtual async Task<ListDataItemDto> CreateAsync(ListDataItemCreateDto input)
    {
        var listDataItem = ObjectMapper.Map<ListDataItemCreateDto, ListDataItem>(input);
        listDataItem.TenantId = CurrentTenant.Id;
        //清单项目增加附件数据
        listDataItem = await _listDataItemRepository.InsertAsync(listDataItem, true);
        // With null Attachments nothing is linked. Otherwise each file gets a new Attachment with
        // a fresh id and the current tenant.
        if (input.Attachments != null)
        {
            foreach (var item in input.Attachments)
            {
                //新增修改附件引用到对应的附件实体
                await _listDataManager.LinkAttachmentToItemAsync(listDataItem, new Attachment(GuidGenerator.Create(),
                    item.FileToken, item.FileName, item.FileType, item.FileSize,
                    item.SortNum, CurrentTenant.Id));
            }
        }

        return ObjectMapper.Map<ListDataItem, ListDataItemDto>(listDataItem);
    }

    [Authorize(WorkListPermissions.ListDataItems.Edit)]
    public virtual async Task<ListDataItemDto> UpdateAsync(Guid id, ListDataItemUpdateDto input)
    {
        var listDataItem = await _listDataItemRepository.GetAsync(id);
        ObjectMapper.Map(input, listDataItem);
        listDataItem = await _listDataItemRepository.UpdateAsync(listDataItem);

        // Null Attachments leaves the current files unchanged. A non-null list replaces them as a
        // set, keyed by the item's entity id and ListDataItem.FullTypeName.
        if (input.Attachments != null)
        {
            await _attachmentAppService.CreateAndReplaceAsync(new CreateAndReplaceDto()
            {
                EntityId = listDataItem.GetEntityId(),
                EntityTypeName = ListDataItem.FullTypeName,
                Items = input.Attachments
            });
        }

        return ObjectMapper.Map<ListDataItem, ListDataItemDto>(listDataItem);
    }

    public async Task<ListResultDto<ListDataItemDto>> GetListAllAsync(Guid listDataId)
    {
        // Every item of the list is returned, with no paging, ordered by Sort ascending, and each
        // one gets its attachments loaded.
        var items = await (await _listDataItemRepository.GetQueryableAsync()).Where(x => x.ListDataId == listDataId).OrderBy(x => x.Sort).ToDynamicListAsync<ListDataItem>();
        return new ListResultDto<ListDataItemDto>(await SetItemDtos(items));
    }
}
