/*
 * Loads a list with its items and each item's attachments, links new attachments to items, and
 * deletes lists or single items along with their attachments. Attachments belong to an item only
 * through two fields: EntityTypeName set to ListDataItem.FullTypeName, and EntityId set to the
 * string from GetEntityId. Reading, linking and deleting must all build this same pair.
 * RemoveListAsync clears every item first and deletes the list row last.
 */
using Jalrinix.AbpExtensions.Core.EntityExtensions;
using Jalrinix.AttachmentManagement.Attachments;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.WorkList.ListDefine;

public interface IListDataManager
{
    Task<ListDataWithDetails> FindWithDetailsAsync(Guid id);
    Task<List<Attachment>> GetAttachmentsAsync(ListDataItem item);
    Task LinkAttachmentToItemAsync(ListDataItem item, Attachment attachment);
    Task RemoveListAsync(Guid id);
    Task RemoveListItemAsync(Guid id);
}

public class ListDataManager(IListDataRepository listDataRepository, IListDataItemRepository listDataItemRepository,
    IRepository<Attachment, Guid> attachmentRepository) : IListDataManager, ITransientDependency
{
    /// <summary>
    /// 清单及其项(按 Sort,含附件),不存在时为 null
    /// </summary>
    public async Task<ListDataWithDetails> FindWithDetailsAsync(Guid id)
    {
        var list = await listDataRepository.FindAsync(id);
        if (list == null)
        {
            return null;
        }

        // Fetches every item whose ListDataId matches, then sorts by Sort in memory. The query
        // itself has no order.
        var items = (await listDataItemRepository.GetListAsync(x => x.ListDataId == id)).OrderBy(x => x.Sort).ToList();
        foreach (var item in items)
        {
            // Runs one attachment query per item, so a list of 20 items costs 20 extra repository
            // calls.
            item.Attachments = await GetAttachmentsAsync(item);
        }

        return new ListDataWithDetails { List = list, Items = items };
    }

    public async Task<List<Attachment>> GetAttachmentsAsync(ListDataItem item)
    {
        var entityId = item.GetEntityId();
        // Matches on both the type name and the entity id. An attachment with the same EntityId
        // but another type name belongs to a different kind of entity and is left out.
        var attachments = await attachmentRepository.GetListAsync(x =>
            x.EntityTypeName == ListDataItem.FullTypeName && x.EntityId == entityId);
        return attachments.OrderBy(x => x.SortNum).ToList();
    }

    public async Task LinkAttachmentToItemAsync(ListDataItem item, Attachment attachment)
    {
        // Overwrites whatever owner the caller's attachment already had before it is inserted. The
        // caller's object is changed in place.
        attachment.EntityTypeName = ListDataItem.FullTypeName;
        attachment.EntityId = item.GetEntityId();
        await attachmentRepository.InsertAsync(attachment);
    }

    public async Task RemoveListAsync(Guid id)
    {
        foreach (var item in await listDataItemRepository.GetListAsync(x => x.ListDataId == id))
        {
            // Each item's attachments are deleted before the item itself, through the same helper
            // used for single-item removal.
            await RemoveItemAsync(item);
        }

        await listDataRepository.DeleteAsync(id);
    }

    public async Task RemoveListItemAsync(Guid id)
    {
        // GetAsync throws when no item has this id, so nothing is deleted in that case.
        await RemoveItemAsync(await listDataItemRepository.GetAsync(id));
    }

    private async Task RemoveItemAsync(ListDataItem item)
    {
        var entityId = item.GetEntityId();
        // Deletes by predicate, so every attachment stored under this item's type and id pair is
        // removed, whatever its count.
        await attachmentRepository.DeleteAsync(x => x.EntityTypeName == ListDataItem.FullTypeName && x.EntityId == entityId);
        await listDataItemRepository.DeleteAsync(item);
    }
}
