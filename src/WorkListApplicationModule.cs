/*
 * Wires the application layer in as an ABP module by declaring its dependencies, registering its
 * AutoMapper profiles and embedding its files in the virtual file system.
 */
using Jalrinix.AbpExtensions.Users.Application;
using Jalrinix.AttachmentManagement;
using Jalrinix.ExtendPropertyManagement;
using Jalrinix.WorkList.Localization;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Application;
using Volo.Abp.AutoMapper;
using Volo.Abp.BackgroundJobs;
using Volo.Abp.Modularity;
using Volo.Abp.VirtualFileSystem;

namespace Jalrinix.WorkList;

[DependsOn(
    typeof(WorkListApplicationBaseModule),
    typeof(WorkListDomainModule),
    typeof(WorkListApplicationContractsModule),
    typeof(AbpDddApplicationModule),
    typeof(AbpAutoMapperModule),
    typeof(AbpBackgroundJobsAbstractionsModule),
    typeof(HdAbpExtensionsUsersApplicationModule),
    typeof(AttachmentManagementApplicationModule),
    typeof(ExtendPropertyManagementApplicationModule)
)]
public class WorkListApplicationModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        // Registers an object mapper for this module's context, the same context
        // WorkListAppService selects.
        context.Services.AddAutoMapperObjectMapper<WorkListApplicationModule>();
        Configure<AbpAutoMapperOptions>(options =>
        {
            // Scans this assembly for profiles and validates them, so any unmapped required member
            // fails.
            options.AddMaps<WorkListApplicationModule>(validate: true);
        });

        Configure<AbpVirtualFileSystemOptions>(options =>
        {
            options.FileSets.AddEmbedded<WorkListApplicationModule>();
        });
    }
}
