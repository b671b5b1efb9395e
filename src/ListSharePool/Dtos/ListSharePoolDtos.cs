/*
 * Data transfer objects for the share pool: requests shown with their audit state, audit records,
 * and the input for auditing a list's latest request.
 */
using Jalrinix.WorkList.CrudBase;
using Volo.Abp.Application.Dtos;

namespace Jalrinix.WorkList.ListSharePool.Dtos;

public class ListShareResultDto : EntityDto<Guid>
{
    public Guid ListDataId { get; set; }
    public string Reason { get; set; }
    public AuditListShareResultState State { get; set; }
    public Guid AuditorId { get; set; }
    public DateTime CreationTime { get; set; }
}

public class ListSharePoolDataDto : EntityDto<Guid>
{
    public Guid ListDataId { get; set; }
    public string Title { get; set; }
    public string ShareRange { get; set; }
    public Guid? SharerId { get; set; }
    /// <summary>
    /// Nullable: null marks a request that has not been audited yet.
    /// </summary>
    public AuditListShareResultState? State { get; set; }
    public DateTime CreationTime { get; set; }
}

public class AuditListSharePoolDataDto
{
    /// <summary>
    /// Audits are addressed by list id, not by request id.
    /// </summary>
    public Guid ListDataId { get; set; }
    public string Reason { get; set; }
    /// <summary>
    /// Passed and Approved both cause the list to be published as a company list. Rejected does
    /// not.
    /// </summary>
    public AuditListShareResultState Result { get; set; }
}

public class GetAuditRecordsInput : PagedAndSortedFilterResultRequestDto;

public class GetListSharePoolDataInput : PagedAndSortedFilterResultRequestDto;
