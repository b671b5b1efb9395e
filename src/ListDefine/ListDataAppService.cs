/*
 * Application service for list definitions (ListData). It handles their CRUD, tags, publishing,
 * sharing and sending. Tags are not stored on the entity: they are read and written through the
 * tag provider, keyed by ListData.ListDataTypeName and the list id as a string. The "with details"
 * methods drive the item service for each list item, then reuse this class's own create and update
 * methods. Sharing marks the list shared, registers it with the share pool, saves, and immediately
 * records a passed audit under the current user. Sending releases the list if needed, copies it
 * and its items into a new monitor work list, saves, reloads it with details, and publishes a
 * local event carrying that result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using Abp.TagManagement.Tagging;
using Jalrinix.WorkList.ListCategories;
using Jalrinix.WorkList.ListSharePool;
using Jalrinix.WorkList.Permissions;
using Jalrinix.WorkList.Works;
using Microsoft.AspNetCore.Authorization;
using Jalrinix.WorkList.CompanyListDatas;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EventBus.Local;
using Microsoft.Extensions.Logging;
using Jalrinix.AbpExtensions.Core.EntityExtensions;
using Jalrinix.AttachmentManagement.Attachments;
using Volo.Abp;
using Volo.Abp.BackgroundJobs;
using Volo.Abp.Uow;
using Volo.Abp.Users;

namespace Jalrinix.WorkList.ListDefine;

/// <summary>
/// RemoteService disabled keeps ABP from exposing this service as an auto API controller. The
/// class-level Authorize requires the Default permission for every method, and Create, Edit and
/// Delete each add their own permission on top.
/// </summary>
[RemoteService(IsEnabled = false)]
[Authorize(WorkListPermissions.ListDatas.Default)]
public class ListDataAppService : ApplicationService, IListDataAppService
{
    private readonly ITagProvider _tagProvider;
    private readonly IListDataRepository _listDataRepository;
    private readonly IListDataItemRepository _listDataItemRepository;
    private readonly IListCategoryRepository _listCategoryRepository;
    private readonly IListSharePoolManager _listSharePoolManager;
    private readonly ICompanyListDataManager _companyListDataManager;
    private readonly IListDataManager _listDataManager;
    private readonly IListDataItemAppService _listDataItemAppService;
    private readonly IWorkListManagementAppService _workListManagementAppService;
    private readonly ILocalEventBus _eventBus;
    private readonly IBackgroundJobManager _backgroundJobManager;

    public ListDataAppService(ITagProvider tagProvider, IListDataRepository listDataRepository,
        IListDataItemRepository listDataItemRepository, IListDataItemAppService listDataItemAppService,
        IListCategoryRepository listCategories, IListSharePoolManager listSharePoolManager,
        ICompanyListDataManager companyListDataManager,
        IListDataManager listDataManager, IWorkListManagementAppService workListManagementAppService,
        ILocalEventBus eventBus, IBackgroundJobManager backgroundJobManager)
    {
        _tagProvider = tagProvider;
        _listDataRepository = listDataRepository;
        _listDataItemRepository = listDataItemRepository;
        _listDataItemAppService = listDataItemAppService;
        _listCategoryRepository = listCategories;
        _listSharePoolManager = listSharePoolManager;
        _companyListDataManager = companyListDataManager;
        _listDataManager = listDataManager;
        _workListManagementAppService = workListManagementAppService;
        _eventBus = eventBus;
        _backgroundJobManager = backgroundJobManager;
    }

    /// <summary>
    /// The entity carries no tags, so they are fetched separately from the tag provider and reduced
    /// to their names.
    /// </summary>
    public virtual async Task<ListDataDto> GetAsync(Guid id)
    {
        var listData = await _listDataRepository.GetAsync(id);
        var dto = ObjectMapper.Map<ListData, ListDataDto>(listData);
        // //处理标签
        var tags = await _tagProvider.GetAllTagsAsync(ListData.ListDataTypeName, id.ToString());
        dto.Tags = tags.Items.Select(x => x.Name).ToList();
        return dto;
    }

    [Authorize(WorkListPermissions.ListDatas.Delete)]
    public virtual async Task DeleteAsync(Guid id)
    {
        await _listDataManager.RemoveListAsync(id);
    }

    /// <summary>
    /// The insert runs with autoSave so the row is written before tags are linked to its id string.
    /// Each tag name goes through GetOrCreateAsync, so a repeated name reuses the existing tag. The
    /// returned Tags echo the input list without re-reading it, so a null input gives null Tags.
    /// </summary>
    [Authorize(WorkListPermissions.ListDatas.Create)]
    public virtual async Task<ListDataDto> CreateAsync(ListDataCreateDto input)
    {
        var listData = ObjectMapper.Map<ListDataCreateDto, ListData>(input);
        listData.TenantId = CurrentTenant.Id;
        listData = await _listDataRepository.InsertAsync(listData, true);
        if (input.Tags != null)
        {
            foreach (var item in input.Tags)
            {
                await _tagProvider.GetOrCreateAsync(ListData.ListDataTypeName, listData.Id.ToString(), item);
            }
        }

        var dto = ObjectMapper.Map<ListData, ListDataDto>(listData);
        dto.Tags = input.Tags;
        return dto;
    }

    /// <summary>
    /// When Tags is null, the existing tags are left alone. Any non-null list, even an empty one,
    /// is handed to ReplaceAsync as the full new set. The returned Tags echo the input, so they are
    /// null when none were supplied, even if the list has tags.
    /// </summary>
    [Authorize(WorkListPermissions.ListDatas.Edit)]
    public virtual async Task<ListDataDto> UpdateAsync(Guid id, ListDataUpdateDto input)
    {
        var listData = await _listDataRepository.GetAsync(id);
        ObjectMapper.Map(input, listData);
        //更新标签
        if (input.Tags != null)
        {
            await _tagProvider.ReplaceAsync(ListData.ListDataTypeName, id.ToString(),
                input.Tags.Select(x => new TagDescDto { Name = x }).ToList());
        }

        listData = await _listDataRepository.UpdateAsync(listData);

        var dto = ObjectMapper.Map<ListData, ListDataDto>(listData);
        dto.Tags = input.Tags;
        return dto;
    }

    /// <summary>
    /// A tag filter is first turned into a set of list ids. The same filters then go to both the
    /// page query and the count, so TotalCount matches the filtered set. For example, SkipCount 20
    /// and MaxResultCount 10 give at most 10 rows, while totalCount counts every match. Tags are
    /// then loaded with one provider call per returned row.
    /// </summary>
    public async Task<PagedResultDto<ListDataDto>> GetListAsync(GetListDatasInput input)
    {
        var ids = new List<Guid>();
        if (!input.Tags.IsNullOrEmpty())
        {
            try
            {
                // Entity ids come back as strings and are parsed to Guids. Any exception from the
                // lookup or from parsing is discarded, and ids stays empty.
                ids = (await _tagProvider.GetEntitiesAsync(input.Tags, ListData.ListDataTypeName)).Items
                    .Select(x => Guid.Parse(x)).ToList();
            }
            catch (Exception e)
            {
            }
        }

        var datas = await _listDataRepository.GetListAsync(filterText: input.FilterText, parentId: input.ParentId,
            isRelease: input.IsRelease, isShared: input.IsShared, categoryId: input.CategoryId, listDataIds: ids,
            sorting: input.Sorting,
            maxResultCount: input.MaxResultCount, skipCount: input.SkipCount);
        var totalCount = await _listDataRepository.GetCountAsync(input.FilterText, parentId: input.ParentId,
            isRelease: input.IsRelease, isShared: input.IsShared, categoryId: input.CategoryId, listDataIds: ids);
        var dtos = datas.Select(x => ObjectMapper.Map<ListData, ListDataDto>(x)).ToList();
        foreach (var dto in dtos)
        {
            var tags = await _tagProvider.GetAllTagsAsync(ListData.ListDataTypeName, dto.Id.ToString());
            dto.Tags = tags.Items.Select(x => x.Name).ToList();
        }

        return new PagedResultDto<ListDataDto>(totalCount, dtos);
    }

    /// <summary>
    /// 发布
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public async Task ReleaseAsync(Guid id)
    {
        // The list is loaded with details and released through the entity's own Release method,
        // then saved at once.
        var data = await _listDataRepository.GetAsync(id, true);
        data.Release();
        await _listDataRepository.UpdateAsync(data, true);
    }

    /// <summary>
    /// 创建带服务的清单
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public async Task<ListDataDto> CreateWithDetailsAsync(CreateWithDetailsDto input)
    {
        // CreateAsync runs first, so the new list id exists before any item is added. Each item
        // DTO has no list id of its own; it is given this id and created through the item service,
        // which also links its attachments.
        var listDto = await CreateAsync(input.List);
        foreach (var x in input.Items)
        {
            var itemInput = ObjectMapper.Map<ListDataItemCreateWithoutListIdDto, ListDataItemCreateDto>(x);
            itemInput.ListDataId = listDto.Id;
            await _listDataItemAppService.CreateAsync(itemInput);
        }

        return listDto;
    }


    /// <summary>
    /// 更新详情
    /// </summary>
    /// <param name="id"></param>
    /// <param name="input"></param>
    /// <returns></returns>
    public async Task<ListDataWithDetailsDto> UpdateWithDetailsAsync(Guid id, ListDataUpdateWithDetailsDto input)
    {
        // CreateItems are passed through as they are, so each must already carry its ListDataId.
        // Creates run first, then updates, then deletes, each only when its collection is
        // non-empty.
        if (!input.CreateItems.IsNullOrEmpty())
        {
            foreach (var createItem in input.CreateItems)
            {
                await _listDataItemAppService.CreateAsync(createItem);
            }
        }

        if (!input.UpdateItems.IsNullOrEmpty())
        {
            foreach (var updateItem in input.UpdateItems)
            {
                await _listDataItemAppService.UpdateAsync(updateItem.Id, updateItem);
            }
        }

        if (!input.DeletedItems.IsNullOrEmpty())
        {
            foreach (var deletedItemId in input.DeletedItems)
            {
                await _listDataItemAppService.DeleteAsync(deletedItemId);
            }
        }

        // The list itself is updated last, through UpdateAsync, so its tag rules apply here too.
        await UpdateAsync(id, input.ListData);
        // Pending changes are flushed so FindWithDetailsAsync reads the items as just changed.
        await CurrentUnitOfWork.SaveChangesAsync();
        var listWithDetails = await _listDataManager.FindWithDetailsAsync(id);
        return ObjectMapper.Map<ListDataWithDetails, ListDataWithDetailsDto>(listWithDetails);
    }


    /// <summary>
    /// 共享清单请求
    /// </summary>
    /// <param name="input"></param>
    [UnitOfWork]
    public async Task SharedAsync(ListDataShareDto input)
    {
        // The title must not match an existing company list entry by name. A match is rejected
        // with a warning-level user-facing error.
        var existingRecord = await _companyListDataManager.FindByNameAsync(input.ListDataTitle);
        if (existingRecord != null)
        {
            throw new UserFriendlyException(L["CompanyListDatasNameMustBeUnique"], logLevel: LogLevel.Warning);
        }

        var listData = await _listDataRepository.GetAsync(input.ListDataId);
        // Only the creator may share a list. A list with no CreatorId is rejected as well.
        if (listData.CreatorId == null || listData.CreatorId != CurrentUser.GetId())
        {
            throw new UserFriendlyException(L["SharedListDataMustBeYourShelf"], logLevel: LogLevel.Warning);
        }

        // The shared flag is set before the share pool receives the entity.
        listData.SetShared(true);

        await _listSharePoolManager.SharedAsync(listData, input.ShareRange);
        await _listDataRepository.UpdateAsync(listData, true);
        // The share request and the flag are saved before the audit, which is given only the list
        // id.
        await CurrentUnitOfWork.SaveChangesAsync();
        // The request is passed at once, with a fixed remark and the current user recorded as
        // auditor.
        await _listSharePoolManager.AuditListSharedRequestAsync(input.ListDataId, "自动审核",
            AuditListShareResultState.Passed, CurrentUser.GetId());
    }

    /// <summary>
    /// 下发,发出一个清单
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    [UnitOfWork]
    public virtual async Task<WorkListWithDetailsDto> SendAsync(SendListDataRequestDto input)
    {
        // input.WorkListId is used as the list id for the lookup. A missing result, or a result
        // without a List, stops the send with a user-facing error.
        var listDataWithDetail = await _listDataManager.FindWithDetailsAsync(input.WorkListId);
        if (listDataWithDetail == null || listDataWithDetail.List == null)
        {
            throw new UserFriendlyException(L["ListDataNotFoundWithId", input.WorkListId]);
        }

        var listData = listDataWithDetail.List;
        //未发布的将其状态修改为 已发布
        if (!listData.IsRelease)
        {
            listData.Release();
            await _listDataRepository.UpdateAsync(listData);
        }

        // BeginTime and EndTime are both set to Clock.Now. EntityId is a string built from a
        // dictionary with the single key ListDataId. Each item copies its Name into both Name and
        // Content, requires no picture or remark, and links back to the list id string. Attachment
        // metadata, including FileToken, is copied into new create DTOs.
        var work = await _workListManagementAppService.CreateAsync(new CreateWorkListDto()
        {
            BeginTime = Clock.Now,
            EndTime = Clock.Now,
            Description = listData.Description,
            Name = listData.Name,
            Executor = input.ExecUser.UserId,
            ExecutorName = input.ExecUser.UserName,
            Overseers = input.Overseer,
            WorkListType = WorkListType.Monitor,
            EntityTypeName = ListData.ListDataTypeName,
            EntityId = new Dictionary<string, object>
            {
                { "ListDataId", listData.Id }
            }.GetString(),
            Items = listDataWithDetail.Items.Select(x => new CreateWorkListItemDto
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
                    FileType = a.FileType
                }).ToList(),
                ResultDataType = x.ResultDataType,
                ListOptionId = x.ListOptionId,
                Sort = x.Sort,
                EntityTypeName = ListData.ListDataTypeName,
                EntityId = listData.Id.ToString()
            }).ToList()
        });
        // The flush makes the new work list readable by GetWorkListWithDetailsAsync. The event
        // then carries that fully loaded copy, which is also returned.
        await CurrentUnitOfWork.SaveChangesAsync();
        var result = await _workListManagementAppService.GetWorkListWithDetailsAsync(work.Id);
        await _eventBus.PublishAsync(new ListDataSendedEventData() { WorkListData = result });
        return result;
    }
}
