/*
 * Contract for auditing share requests and for paging audit records and share-pool requests.
 */
using Jalrinix.WorkList.ListSharePool.Dtos;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace Jalrinix.WorkList.ListSharePool;

public interface IListSharePoolDataAppService : IApplicationService
{
    Task<ListShareResultDto> AuditAsync(AuditListSharePoolDataDto input);
    Task<PagedResultDto<ListShareResultDto>> GetAuditRecordsAsync(GetAuditRecordsInput input);
    Task<PagedResultDto<ListSharePoolDataDto>> GetListAsync(GetListSharePoolDataInput input);
}
