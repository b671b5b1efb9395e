/*
 * Base class for the module's application services, pointing localization at WorkListResource and
 * object mapping at this module's AutoMapper context.
 */
using Jalrinix.WorkList.Localization;
using Volo.Abp.Application.Services;

namespace Jalrinix.WorkList
{
    public abstract class WorkListAppService : ApplicationService
    {
        protected WorkListAppService()
        {
            LocalizationResource = typeof(WorkListResource);
            ObjectMapperContext = typeof(WorkListApplicationModule);
        }
    }
}
