/*
 * Approves the share request of one list data item in the background, acting as the item's
 * creator. The job switches to the tenant given in its arguments, loads the item and passes the
 * approval to the share pool manager, all inside one unit of work.
 */
using Jalrinix.WorkList.ListDefine;
using Jalrinix.WorkList.ListSharePool;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using Volo.Abp.BackgroundJobs;
using Volo.Abp.DependencyInjection;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Uow;

namespace Jalrinix.WorkList.ListDefine;

/// <summary>
/// 自动审核共享数据
/// </summary>
public class AutoAuditSharedListDataJob : AsyncBackgroundJob<AutoAuditSharedListDataJobArgs>, 
    ITransientDependency
{
    private readonly IListSharePoolManager _listSharePoolManager;
    public readonly IListDataRepository _listDataRepository;
    public ICurrentTenant CurrentTenant { get; set; }
    public AutoAuditSharedListDataJob(IListDataRepository listDataRepository, IListSharePoolManager listSharePoolManager)
    {
        _listDataRepository = listDataRepository;
        _listSharePoolManager = listSharePoolManager;
    }


    [UnitOfWork]
    public override async Task ExecuteAsync(AutoAuditSharedListDataJobArgs args)
    {
        // The lookup and the audit both run for the tenant in the arguments, and disposing the
        // scope restores the previous tenant.
        using (CurrentTenant.Change(args.TenantId))
        {
            var data = await _listDataRepository.FindAsync(args.ListDataId);
            if (data == null)
            {
                Logger.LogWarning($"List data {args.ListDataId} not found!");
                // A missing item is logged and then fails the job with an exception.
                throw new Exception($"List data {args.ListDataId} not found!");
            }
            // Items with no creator are skipped without error, because the creator's id is used as
            // the auditor.
            if (data.CreatorId.HasValue)
            { 
                await _listSharePoolManager.AuditListSharedRequestAsync(args.ListDataId, "自动审核", AuditListShareResultState.Approved, data.CreatorId.Value);
            }
        }

    }

}

public class AutoAuditSharedListDataJobArgs
{
    public Guid ListDataId { get; set; }
    public Guid? TenantId { get; set; }
}
