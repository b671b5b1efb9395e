/*
 * Turns a named company list template into a new work list for the current user, and lists the
 * templates matched to an entity with each item's extended property attached. CreateWorkListAsync
 * loads the template and its items by name and maps the items, with their attachments, in Sort
 * order. It hands a creation request to the work list service, saves the unit of work, then reads
 * the new list back with its details. GetCompanyListDataListAsync resolves the entity through the
 * entity type helper, fetches matching lists with their items, sorts the items and looks up one
 * extended property per item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using Jalrinix.AbpExtensions.Core.EntityExtensions;
using Jalrinix.AttachmentManagement.Attachments;
using Jalrinix.ExtendPropertyManagement.ExtendProperties;
using Jalrinix.ExtendPropertyManagement.ExtendProperties.Dtos;
using Jalrinix.WorkList.CompanyListDatas.Dtos;
using Jalrinix.WorkList.CompanyListDatas.LookUpDtos;
using Jalrinix.WorkList.Permissions;
using Jalrinix.WorkList.Works;
using Microsoft.AspNetCore.Authorization;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Timing;
using Volo.Abp.Users;

namespace Jalrinix.WorkList.CompanyListDatas;

/// <summary>
/// 工作清单字典查询应用程序服务
/// </summary>
[Authorize]
public class CompanyListDataLookupAppService :
    WorkListAppService,
    ICompanyListDataLookupAppService
{
    private readonly ICompanyListDataRepository _companyListDataRepository;
    private readonly ICompanyListDataItemRepository _companyListDataItemRepository;
    private readonly ICompanyListDataManager _companyListDataManager;
    private readonly IWorkListManagementAppService _workListManagementAppService;

    private readonly IExtendPropertyRepository _extendPropertyRepository;
    private readonly EntityTypeHelper _entityTypeHelper;

    public CompanyListDataLookupAppService(ICompanyListDataRepository companyListDataRepository,
        ICompanyListDataItemRepository companyListDataItems,
        ICompanyListDataManager companyListDataManager,
        IWorkListManagementAppService workListManagementAppService,
        IExtendPropertyRepository extendPropertyRepository,
        EntityTypeHelper entityTypeHelper)
    {
        _companyListDataRepository = companyListDataRepository;
        _companyListDataItemRepository = companyListDataItems;
        _companyListDataManager = companyListDataManager;
        _workListManagementAppService = workListManagementAppService;
        _extendPropertyRepository = extendPropertyRepository;
        _entityTypeHelper = entityTypeHelper;
    }

    /// <summary>
    /// 创建工作清单
    /// </summary>
    /// <param name="listDataName"></param>
    /// <returns></returns>
    public async Task<WorkListWithDetailsDto> CreateWorkListAsync(string listDataName)
    {
        // An unknown name stops the method with a user-facing error before anything is created.
        CompanyListData listData = await _companyListDataRepository.FindByNameAsync(listDataName);

        if (listData == null)
        {
            throw new UserFriendlyException("找不到清单" + listDataName);
        }

        var itemDtos = new List<CompanyListDataItemDto>();
        var items = await _companyListDataItemRepository.GetListAllAsync(listData.Id);

        // Items are handled in ascending Sort order, and each Sort value is also copied onto the
        // created work list item.
        foreach (var item in items.OrderBy(x => x.Sort))
        {
            CompanyListDataItemDto itemDto = ObjectMapper.Map<CompanyListDataItem, CompanyListDataItemDto>(item);
            // Attachments are fetched one item at a time, so a template with N items makes N
            // manager calls.
            itemDto.Attachments =
                ObjectMapper.Map<List<Attachment>, List<AttachmentDto>>(
                    await _companyListDataManager.GetAttachmentsAsync(item));

            itemDtos.Add(itemDto);
        }

        // Begin and end time are both the current clock time. Content repeats the item name, and
        // no picture or remark is required. The list's EntityId is encoded from a dictionary
        // holding ListDataId, while each item gets the template id as a plain string. Attachments
        // are copied by file name, size, token and type.
        var workListDto = await _workListManagementAppService.CreateAsync(new CreateWorkListDto
        {
            BeginTime = Clock.Now,
            EndTime = Clock.Now,
            Description = listData.Description,
            Name = listData.Name,
            Executor = CurrentUser.GetId(),
            ExecutorName = CurrentUser.UserName,
            WorkListType = WorkListType.HG,
            EntityTypeName = typeof(CompanyListData).FullName,
            EntityId = EntityTypeHelper.GetString(new Dictionary<string, object>()
            {
                { "ListDataId", listData.Id },
            }),
            Items = itemDtos.Select(x => new CreateWorkListItemDto
            {
                Name = x.Name,
                Content = x.Name,
                Description = x.Description,
                Group = x.Group,
                RequirePicture = false,
                RequireRemark = false,
                DataType = "",
                DataId = null,
                Attachments = x.Attachments.Select(a => new CreateAttachmentDto()
                {
                    FileName = a.FileName,
                    FileSize = a.FileSize,
                    FileToken = a.FileToken,
                    FileType = a.FileType,
                }).ToList(),
                ResultDataType = x.ResultDataType,
                ListOptionId = x.ListOptionId,
                Sort = x.Sort,
                EntityTypeName = typeof(CompanyListData).FullName,
                EntityId = listData.Id.ToString()
            }).ToList()
        });

        // Flushes pending changes so that the following read in the same unit of work sees the
        // newly created work list and items.
        await CurrentUnitOfWork.SaveChangesAsync();

        // The caller gets the reloaded list with details rather than the DTO returned by
        // CreateAsync.
        return await _workListManagementAppService.GetWorkListWithDetailsAsync(workListDto.Id);
    }

    /// <summary>
    /// 获取适配地块所有的公司清单内容
    /// </summary>
    /// <returns></returns>
    public async Task<ListResultDto<CompanyListDataSampleDto>> GetCompanyListDataListAsync(
        EntityType entityType,
        Guid entityId,
        string businessName,
        List<Guid> sourceCompanyListItemIds)
    {
        // Converts the entity type and id into the entity type name and id strings that the
        // repository filters on.
        var entity = _entityTypeHelper.GetEntityTypeDto(entityType, entityId);
        // businessName and sourceCompanyListItemIds are passed straight through; each result pairs
        // a List with its Items.
        var list = await _companyListDataRepository.GetListAllAsync(entity.EntityTypeName, entity.EntityId, businessName, sourceCompanyListItemIds);
        var result = new List<CompanyListDataSampleDto>();

        foreach (var item in list)
        {
            var companyListDataDto = ObjectMapper.Map<CompanyListData, CompanyListDataSampleDto>(item.List);
            // Sorting is applied to the mapped DTOs by their Sort value.
            companyListDataDto.Items = ObjectMapper.Map<List<CompanyListDataItem>, List<CompanyListDataItemSampleDto>>(item.Items)
                .OrderBy(x => x.Sort)
                .ToList();

            foreach (var companyListDataItem in companyListDataDto.Items)
            {
                // Each item is queried separately, so extended property lookups grow with the
                // total item count.
                var entityIdStr = companyListDataItem.GetEntityId();
                var extendProperty = await _extendPropertyRepository.FirstOrDefaultAsync(x => x.EntityId == entityIdStr);
                // Only the first matching property is used; with none, ExtendProperty is left
                // unset on that item.
                if (extendProperty != null)
                {
                    companyListDataItem.ExtendProperty = ObjectMapper.Map<ExtendProperty, ExtendPropertyDto>(extendProperty);
                }
            }

            result.Add(companyListDataDto);
        }

        // An empty repository result yields an empty Items list rather than null.
        return new ListResultDto<CompanyListDataSampleDto>()
        {
            Items = result
        };
    }
}
