using Volo.Abp.Modularity;

namespace Jalrinix.WorkList;

public class WorkListDomainModule : AbpModule
{
}

[DependsOn(typeof(WorkListDomainModule))]
public class WorkListApplicationContractsModule : AbpModule
{
}

[DependsOn(typeof(WorkListApplicationContractsModule))]
public class WorkListApplicationBaseModule : AbpModule
{
}
