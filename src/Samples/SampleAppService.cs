/*
 * Returns a fixed sample value of 42 from two endpoints that differ only in access: the first is
 * open to anyone, and the second requires an authenticated caller.
 */
using Jalrinix.WorkList.Samples;
using Microsoft.AspNetCore.Authorization;
using System.Threading.Tasks;

namespace Jalrinix.WorkList.Samples;

public class SampleAppService : WorkListAppService, ISampleAppService
{
    public Task<SampleDto> GetAsync()
    {
        return Task.FromResult(
            new SampleDto
            {
                Value = 42
            }
        );
    }
    [Authorize]
    public Task<SampleDto> GetAuthorizedAsync()
    {
        return Task.FromResult(
            new SampleDto
            {
                Value = 42
            }
        );
    }
}
