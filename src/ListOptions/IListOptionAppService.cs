/*
 * Application-service contract for list options: create, read, paged list, update and delete, plus
 * adding a single item to an existing option.
 */
using Jalrinix.WorkList.ListOptions.Dtos;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace Jalrinix.WorkList.ListOptions;

public interface IListOptionAppService : IApplicationService
{
    /// <summary>
    /// Adds one item to the option with this id and returns the whole option afterwards.
    /// </summary>
    Task<ListOptionDto> AddItemAsync(Guid id, ListOptionItemCreateDto input);
    Task<ListOptionDto> CreateAsync(ListOptionCreateDto input);
    Task DeleteAsync(Guid id);
    Task<ListOptionDto> GetAsync(Guid id);
    Task<PagedResultDto<ListOptionDto>> GetListAsync(GetListOptionRequestDto input);
    Task<ListOptionDto> UpdateAsync(Guid id, ListOptionUpdateDto input);
}
