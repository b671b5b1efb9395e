/*
 * Declares the three company list service contracts. The list service covers create, read, update,
 * delete, paging with or without items, and reordering items. The item service covers item create,
 * update and delete plus extended-property handling. The lookup service turns a named company list
 * into a work list and fetches lists with trimmed items for one owner.
 */
using Jalrinix.AbpExtensions.Core.EntityExtensions;
using Jalrinix.ExtendPropertyManagement.ExtendProperties.Dtos;
using Jalrinix.WorkList.CompanyListDatas.Dtos;
using Jalrinix.WorkList.CompanyListDatas.ExtendPropertyDtos;
using Jalrinix.WorkList.CompanyListDatas.LookUpDtos;
using Jalrinix.WorkList.Works;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace Jalrinix.WorkList.CompanyListDatas;

public interface ICompanyListDataAppService : IApplicationService
{
    Task<CompanyListDataDto> CreateAsync(CompanyListDataCreateDto input);
    Task DeleteAsync(Guid id);
    Task<CompanyListDataDto> UpdateAsync(Guid id, CompanyListDataUpdateDto input);
    Task<CompanyListDataDto> GetAsync(Guid id);
    Task<PagedResultDto<CompanyListDataDto>> GetListAsync(GetCompanyListDataRequestDto input);
    Task<PagedResultDto<CompanyListDataWithDetailsDto>> GetListWithDetailsAsync(GetCompanyListDataRequestDto input);
    Task<ListResultDto<CompanyListDataItemDto>> GetItemsAsync(Guid id);
    Task<List<CompanyListDataItemDto>> ReOrderAsync(Guid sourceId, Guid targetId, int position);
    Task ReOrderAllAsync();
}

public interface ICompanyListDataItemAppService : IApplicationService
{
    Task<CompanyListDataItemDto> CreateAsync(CompanyListDataItemCreateDto input);
    Task DeleteAsync(Guid id);
    Task<CompanyListDataItemDto> UpdateAsync(Guid id, CompanyListDataItemUpdateDto input);
    Task<ExtendPropertyDto> CreateExtendPropertyAsync(CompanyListExtendPropertyCreateDto input);
    Task DeleteExtendPropertyAsync(Guid id);
    Task<ExtendPropertyDto> UpdateExtendPropertyAsync(Guid id, CompanyListExtendPropertyCreateDto input);
    Task<ExtendPropertyDto> GetExtendPropertyAsync(Guid companyListItenId);
    Task<List<ExtendPropertyDto>> GetExtendPropertiesAsync(Guid companyListDataId);
}

/// <summary>
/// Mirrors the repository's GetListAllAsync parameters, but takes the owner as EntityType and Guid
/// rather than as two strings.
/// </summary>
public interface ICompanyListDataLookupAppService : IApplicationService
{
    Task<WorkListWithDetailsDto> CreateWorkListAsync(string listDataName);
    Task<ListResultDto<CompanyListDataSampleDto>> GetCompanyListDataListAsync(EntityType entityType, Guid entityId, string businessName, List<Guid> sourceCompanyListItemIds);
}
