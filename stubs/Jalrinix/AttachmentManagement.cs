// Stand-in for the maker's Jalrinix.AttachmentManagement module (not served here): attachments owned by an entity, in memory.
using AutoMapper;
using Jalrinix.AttachmentManagement.Attachments;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.AutoMapper;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Modularity;
using Volo.Abp.MultiTenancy;

namespace Jalrinix.AttachmentManagement
{
    public class AttachmentManagementApplicationModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context) =>
            Configure<AbpAutoMapperOptions>(o => o.AddMaps<AttachmentManagementApplicationModule>(validate: true));
    }
}

namespace Jalrinix.AttachmentManagement.Attachments
{
    public class Attachment : AggregateRoot<Guid>, IMultiTenant
    {
        public Attachment(Guid id, string fileToken, string fileName, string fileType, long fileSize, int sortNum, Guid? tenantId)
        {
            Id = id; FileToken = fileToken; FileName = fileName; FileType = fileType; FileSize = fileSize; SortNum = sortNum; TenantId = tenantId;
        }
        public string FileToken { get; set; }
        public string FileName { get; set; }
        public string FileType { get; set; }
        public long FileSize { get; set; }
        public int SortNum { get; set; }
        public Guid? TenantId { get; set; }
        public string EntityTypeName { get; set; }
        public string EntityId { get; set; }
    }

    public class CreateAttachmentDto
    {
        public string FileToken { get; set; }
        public string FileName { get; set; }
        public string FileType { get; set; }
        public long FileSize { get; set; }
        public int SortNum { get; set; }
    }

    public class AttachmentDto : EntityDto<Guid>
    {
        public string FileToken { get; set; }
        public string FileName { get; set; }
        public string FileType { get; set; }
        public long FileSize { get; set; }
        public int SortNum { get; set; }
    }

    public class CreateAndReplaceDto
    {
        public string EntityId { get; set; }
        public string EntityTypeName { get; set; }
        public List<CreateAttachmentDto> Items { get; set; }
    }

    public class AttachmentManagementProfile : Profile
    {
        public AttachmentManagementProfile() => CreateMap<Attachment, AttachmentDto>();
    }

    public interface IAttachmentAppService : IApplicationService
    {
        Task CreateAndReplaceAsync(CreateAndReplaceDto input);
    }

    public class AttachmentAppService(IRepository<Attachment, Guid> repository) : ApplicationService, IAttachmentAppService
    {
        /// 该所有者的附件替换为 Items
        public virtual async Task CreateAndReplaceAsync(CreateAndReplaceDto input)
        {
            await repository.DeleteAsync(x => x.EntityTypeName == input.EntityTypeName && x.EntityId == input.EntityId);
            foreach (var i in input.Items ?? [])
            {
                await repository.InsertAsync(new Attachment(GuidGenerator.Create(), i.FileToken, i.FileName, i.FileType, i.FileSize, i.SortNum, CurrentTenant.Id)
                { EntityTypeName = input.EntityTypeName, EntityId = input.EntityId });
            }
        }
    }

    public interface IAttachmentManager
    {
        Task<Attachment> FindAsync(Guid id);
    }

    public class AttachmentManager(IRepository<Attachment, Guid> repository) : IAttachmentManager, ITransientDependency
    {
        public Task<Attachment> FindAsync(Guid id) => repository.FindAsync(id);
    }
}
