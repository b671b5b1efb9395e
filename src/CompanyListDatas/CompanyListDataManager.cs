/*
 * Finds a company list by name and handles attachments for lists and items. An attachment is tied
 * to its owner by two strings: the CLR full name of T and the value of GetEntityId(). The three
 * private generic helpers differ only in that type name. Each public overload passes a statically
 * typed CompanyListData or CompanyListDataItem, so T, and the stored type name, come from the
 * declared type rather than the runtime type.
 */
using Jalrinix.AbpExtensions.Core.EntityExtensions;
using Jalrinix.AttachmentManagement.Attachments;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.WorkList.CompanyListDatas;

public interface ICompanyListDataManager
{
    Task<CompanyListData> FindByNameAsync(string name, string businessName = null, string entityTypeName = null, string entityId = null);
    Task<List<Attachment>> GetAttachmentsAsync(CompanyListData listData);
    Task<List<Attachment>> GetAttachmentsAsync(CompanyListDataItem item);
    Task<Attachment> LinkAttachmentToSopAsync(CompanyListData listData, Attachment attachment);
    Task<Attachment> LinkAttachmentToItemAsync(CompanyListDataItem item, Attachment attachment);
    Task RemoveAttachmentAsync(CompanyListData listData, string[] fileTokens);
    Task RemoveAttachmentAsync(CompanyListDataItem item, string[] fileTokens);
}

/// <summary>
/// 公司清单领域服务: 查重与附件(附件的所属 = 实体类型全名 + GetEntityId())
/// </summary>
public class CompanyListDataManager(ICompanyListDataRepository companyListDataRepository, IRepository<Attachment, Guid> attachmentRepository)
    : ICompanyListDataManager, ITransientDependency
{
    /// <summary>
    /// Filters left null are skipped, but name is always compared exactly. For example,
    /// FindByNameAsync("A", "B") matches Name "A" with BusinessName "B" under any owner. The result
    /// is the first match in queryable order, or null if there is no match.
    /// </summary>
    public async Task<CompanyListData> FindByNameAsync(string name, string businessName = null, string entityTypeName = null, string entityId = null)
        => (await companyListDataRepository.GetQueryableAsync()).FirstOrDefault(x => x.Name == name
            && (businessName == null || x.BusinessName == businessName)
            && (entityTypeName == null || x.EntityTypeName == entityTypeName)
            && (entityId == null || x.EntityId == entityId));

    public Task<List<Attachment>> GetAttachmentsAsync(CompanyListData listData) => GetAsync(listData);
    public Task<List<Attachment>> GetAttachmentsAsync(CompanyListDataItem item) => GetAsync(item);
    public Task<Attachment> LinkAttachmentToSopAsync(CompanyListData listData, Attachment attachment) => LinkAsync(listData, attachment);
    public Task<Attachment> LinkAttachmentToItemAsync(CompanyListDataItem item, Attachment attachment) => LinkAsync(item, attachment);
    public Task RemoveAttachmentAsync(CompanyListData listData, string[] fileTokens) => RemoveAsync(listData, fileTokens);
    public Task RemoveAttachmentAsync(CompanyListDataItem item, string[] fileTokens) => RemoveAsync(item, fileTokens);

    /// <summary>
    /// Returns only attachments whose type name and id both match, so a list and an item with equal
    /// ids stay apart.
    /// </summary>
    private Task<List<Attachment>> GetAsync<T>(T entity) where T : class, IEntity<Guid>
    {
        var (typeName, entityId) = (typeof(T).FullName, entity.GetEntityId());
        return attachmentRepository.GetListAsync(x => x.EntityTypeName == typeName && x.EntityId == entityId);
    }

    /// <summary>
    /// The caller's attachment object is changed in place before the insert. The insert uses
    /// autoSave true.
    /// </summary>
    private Task<Attachment> LinkAsync<T>(T entity, Attachment attachment) where T : class, IEntity<Guid>
    {
        attachment.EntityTypeName = typeof(T).FullName;
        attachment.EntityId = entity.GetEntityId();
        return attachmentRepository.InsertAsync(attachment, true);
    }

    /// <summary>
    /// The tokens are copied into a list for the Contains in the predicate. An empty array deletes
    /// nothing. A token that belongs to a different owner is not deleted, because the owner match
    /// is also required.
    /// </summary>
    private Task RemoveAsync<T>(T entity, string[] fileTokens) where T : class, IEntity<Guid>
    {
        var (typeName, entityId, tokens) = (typeof(T).FullName, entity.GetEntityId(), fileTokens.ToList());
        return attachmentRepository.DeleteAsync(x => x.EntityTypeName == typeName && x.EntityId == entityId && tokens.Contains(x.FileToken), true);
    }
}
