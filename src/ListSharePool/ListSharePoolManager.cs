/*
 * Submits share requests and audits them. Auditing loads the list, always writes an audit record,
 * copies the state onto the list's newest request, and publishes the list when the state means
 * acceptance. Publishing copies the list and its items into new company-list entities. Every
 * insert and update here saves immediately with autoSave true.
 */
using Jalrinix.WorkList.CompanyListDatas;
using Jalrinix.WorkList.ListDefine;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Guids;

namespace Jalrinix.WorkList.ListSharePool;

public interface IListSharePoolManager
{
    Task SharedAsync(ListData listData, string shareRange);

    Task<ListShareResult> AuditListSharedRequestAsync(Guid listDataId, string reason, AuditListShareResultState state,
        Guid auditorId);
}

public class ListSharePoolManager(IListSharePoolDataRepository listSharePoolDataRepository,
    IListShareResultRepository listShareResultRepository, IListDataRepository listDataRepository,
    IListDataItemRepository listDataItemRepository, ICompanyListDataRepository companyListDataRepository,
    ICompanyListDataItemRepository companyListDataItemRepository, IGuidGenerator guidGenerator)
    : IListSharePoolManager, ITransientDependency
{
    /// <summary>
    /// 提交共享请求
    /// </summary>
    public async Task SharedAsync(ListData listData, string shareRange)
    {
        // The request's title comes from the list's Name, and the sharer is the list's creator.
        await listSharePoolDataRepository.InsertAsync(new ListSharePoolData(guidGenerator.Create(), listData.Id,
            listData.Name, shareRange, listData.CreatorId, listData.TenantId), true);
    }

    /// <summary>
    /// 审核共享请求,通过时将清单发布为公司清单
    /// </summary>
    public async Task<ListShareResult> AuditListSharedRequestAsync(Guid listDataId, string reason,
        AuditListShareResultState state, Guid auditorId)
    {
        // GetAsync throws when the list is missing, before any record is written.
        var listData = await listDataRepository.GetAsync(listDataId);
        // The audit record is stored whether or not a pending request exists for the list.
        var result = await listShareResultRepository.InsertAsync(new ListShareResult(guidGenerator.Create(),
            listDataId, reason, state, auditorId, listData.TenantId), true);

        // Only the newest request for the list gets the state. With requests created at times t1
        // and t2, only the t2 request changes, and older ones keep their earlier state.
        var request = (await listSharePoolDataRepository.GetListAsync(x => x.ListDataId == listDataId))
            .OrderByDescending(x => x.CreationTime).FirstOrDefault();
        if (request != null)
        {
            request.State = state;
            await listSharePoolDataRepository.UpdateAsync(request, true);
        }

        // Each accepting audit publishes again, so auditing the same list twice with Approved
        // inserts two company lists.
        if (state is AuditListShareResultState.Passed or AuditListShareResultState.Approved)
        {
            await PublishAsync(listData);
        }

        return result;
    }

    private async Task PublishAsync(ListData listData)
    {
        // The new company list takes the source list's name, description, Id, category and tenant.
        // The null arguments are left unset.
        var companyListData = await companyListDataRepository.InsertAsync(new CompanyListData(guidGenerator.Create(),
            listData.Name, null, true, listData.Description, listData.Id, null, listData.CategoryId,
            listData.TenantId, null, null), true);
        var items = await listDataItemRepository.GetListAsync(x => x.ListDataId == listData.Id);
        // Items are copied in Sort order, each with a new id pointing to the new company list.
        // ResultDataType and ListOptionId are carried over, and attachments are not copied.
        foreach (var item in items.OrderBy(x => x.Sort))
        {
            await companyListDataItemRepository.InsertAsync(new CompanyListDataItem(guidGenerator.Create(),
                companyListData.Id, item.Group, item.Name, item.Description, item.Sort, listData.TenantId)
            {
                ResultDataType = item.ResultDataType,
                ListOptionId = item.ListOptionId
            }, true);
        }
    }
}
