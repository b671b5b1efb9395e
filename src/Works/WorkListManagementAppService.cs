/*
 * Creates a work list with its items and their attachments, and reads one back with items and
 * attachments in order. The list is inserted with autoSave first so its Id exists before any item
 * is mapped. Each item is saved before its attachments so GetEntityId can build their key.
 * Attachments are tied to items by ItemTypeName plus GetEntityId, so creating and reading must
 * build the same pair.
 */
using Jalrinix.AbpExtensions.Core.EntityExtensions;
using Jalrinix.AttachmentManagement.Attachments;
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.WorkList.Works;

public class WorkListManagementAppService(IWorkListRepository workListRepository,
    IWorkListItemRepository workListItemRepository, IRepository<Attachment, Guid> attachmentRepository)
    : WorkListAppService, IWorkListManagementAppService
{
    /// <summary>
    /// The full name of WorkListItem, stored as the attachment EntityTypeName. A renamed or moved
    /// type would stop finding attachments stored under the old name.
    /// </summary>
    private static readonly string ItemTypeName = typeof(WorkListItem).FullName;

    public virtual async Task<WorkListDto> CreateAsync(CreateWorkListDto input)
    {
        var workList = ObjectMapper.Map<CreateWorkListDto, WorkList>(input);
        // The tenant always comes from the current tenant, replacing any value the mapper set.
        workList.TenantId = CurrentTenant.Id;
        workList = await workListRepository.InsertAsync(workList, true);
        // A null Items collection is treated as empty, so a list with no items can be created.
        foreach (var x in input.Items ?? [])
        {
            var item = ObjectMapper.Map<CreateWorkListItemDto, WorkListItem>(x);
            item.WorkListId = workList.Id;
            item.TenantId = CurrentTenant.Id;
            // Reassigned to the entity the repository returns, and that entity is used to build
            // the attachment key.
            item = await workListItemRepository.InsertAsync(item, true);
            //附件归属于清单项
            foreach (var a in x.Attachments ?? [])
            {
                // Attachments are inserted without autoSave, unlike the list and the items.
                await attachmentRepository.InsertAsync(new Attachment(GuidGenerator.Create(), a.FileToken, a.FileName,
                    a.FileType, a.FileSize, a.SortNum, CurrentTenant.Id)
                {
                    EntityTypeName = ItemTypeName,
                    EntityId = item.GetEntityId()
                });
            }
        }

        return ObjectMapper.Map<WorkList, WorkListDto>(workList);
    }

    public virtual async Task<WorkListWithDetailsDto> GetWorkListWithDetailsAsync(Guid id)
    {
        // GetAsync throws when no work list has this id.
        var workList = await workListRepository.GetAsync(id);
        var items = await workListItemRepository.GetListAsync(x => x.WorkListId == id);
        var dtos = new List<WorkListItemDto>();
        // Items are sorted by Sort in memory, with one attachment query per item.
        foreach (var item in items.OrderBy(x => x.Sort))
        {
            var dto = ObjectMapper.Map<WorkListItem, WorkListItemDto>(item);
            var entityId = item.GetEntityId();
            var attachments = await attachmentRepository.GetListAsync(a => a.EntityTypeName == ItemTypeName && a.EntityId == entityId);
            // Attachments are mapped in SortNum order.
            dto.Attachments = ObjectMapper.Map<List<Attachment>, List<AttachmentDto>>(attachments.OrderBy(a => a.SortNum).ToList());
            dtos.Add(dto);
        }

        return new WorkListWithDetailsDto { List = ObjectMapper.Map<WorkList, WorkListDto>(workList), Items = dtos };
    }
}
