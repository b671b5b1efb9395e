/*
 * Declares three empty ABP modules with no configuration and no declared dependencies.
 */
using Volo.Abp.Modularity;

namespace Jalrinix.WorkList;

public class WorkListDomainModule : AbpModule
{
}

public class WorkListApplicationContractsModule : AbpModule
{
}

public class WorkListApplicationBaseModule : AbpModule
{
}
