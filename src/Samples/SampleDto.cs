/*
 * Declares a sample DTO holding a single integer and a service contract with two getters returning
 * it.
 */
using Volo.Abp.Application.Services;

namespace Jalrinix.WorkList.Samples;

public class SampleDto
{
    public int Value { get; set; }
}

public interface ISampleAppService : IApplicationService
{
    Task<SampleDto> GetAsync();
    Task<SampleDto> GetAuthorizedAsync();
}
