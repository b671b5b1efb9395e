/*
 * Provides an application service for the share pool that only authenticated users can call: it
 * records audit decisions and pages through submitted share data and past audit results. Auditing
 * is delegated to the share pool manager, with the calling user as the auditor. Both listing
 * methods query their repositories directly and map each entity to a DTO through the object
 * mapper.
 */
using Jalrinix.WorkList.Permissions;
using Jalrinix.WorkList.ListSharePool.Dtos;
using System;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Users;

using Jalrinix.WorkList.ListDefine;

namespace Jalrinix.WorkList.ListSharePool;

[Authorize]
public class ListSharePoolDataAppService : WorkListAppService, IListSharePoolDataAppService
{
    private readonly IListSharePoolManager _listSharePoolManager;
    private readonly IListSharePoolDataRepository _listSharePoolDataRepository;
    private readonly IListShareResultRepository _listShareResultRepository;

    public ListSharePoolDataAppService(
        IListSharePoolManager listSharePoolManager,
        IListSharePoolDataRepository listSharePoolDatas,
        IListShareResultRepository listShareResults
        )
    {     
        this._listSharePoolManager = listSharePoolManager;
        this._listSharePoolDataRepository = listSharePoolDatas;
        _listShareResultRepository = listShareResults;
    }

    public async Task<ListShareResultDto> AuditAsync(AuditListSharePoolDataDto input)
    {
        // CurrentUser.GetId() supplies the auditor, and the manager returns the resulting audit
        // record, which is mapped for the caller.
        var res = await _listSharePoolManager.AuditListSharedRequestAsync(input.ListDataId, input.Reason, input.Result, CurrentUser.GetId());
        return ObjectMapper.Map<ListShareResult, ListShareResultDto>(res);
    }

    public async Task<PagedResultDto<ListShareResultDto>> GetAuditRecordsAsync(GetAuditRecordsInput input)
    {
        // The page and the total come from two separate queries. The count call gets only the
        // filter, with no paging, so the total can exceed the number of items on this page.
        var list = await _listShareResultRepository.GetListAsync(input.Filter, input.Sorting, input.MaxResultCount, input.SkipCount);
        return new PagedResultDto<ListShareResultDto>(
            await _listShareResultRepository.GetCountAsync(input.Filter),
            list.Select(x => ObjectMapper.Map<ListShareResult, ListShareResultDto>(x)).ToList());
    }

    /// <summary>
    /// 获得提交的内容
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public async Task<PagedResultDto<ListSharePoolDataDto>> GetListAsync(GetListSharePoolDataInput input)
    {
        // As with the audit records, the total is counted with just the filter, and then one page
        // is fetched with sorting and paging applied.
        var total = await _listSharePoolDataRepository.GetCountAsync(input.Filter);
        var list = await _listSharePoolDataRepository.GetListAsync(input.Filter, null, input.Sorting, input.MaxResultCount, input.SkipCount);
        return new PagedResultDto<ListSharePoolDataDto>(
            total,
            list.Select(x => ObjectMapper.Map<ListSharePoolData, ListSharePoolDataDto>(x)).ToList());
    }
}
