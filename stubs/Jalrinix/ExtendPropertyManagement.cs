// Stand-in for the maker's Jalrinix.ExtendPropertyManagement module (not served here): extend properties of an entity, in memory.
using AutoMapper;
using Jalrinix.AbpExtensions.Core.EntityExtensions;
using Jalrinix.ExtendPropertyManagement.ExtendProperties;
using Jalrinix.ExtendPropertyManagement.ExtendProperties.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.AutoMapper;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Repositories.MemoryDb;
using Volo.Abp.Modularity;

namespace Jalrinix.ExtendPropertyManagement
{
    public class ExtendPropertyManagementApplicationModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context) =>
            Configure<AbpAutoMapperOptions>(o => o.AddMaps<ExtendPropertyManagementApplicationModule>(validate: true));
    }
}

namespace Jalrinix.ExtendPropertyManagement.ExtendProperties
{
    public class ExtendProperty : AggregateRoot<Guid>
    {
        public string DataType { get; set; }
        public Guid? DataTypeId { get; set; }
        public string Description { get; set; }
        public string DisplayName { get; set; }
        public bool Editabled { get; set; }
        public string FieldName { get; set; }
        public Guid? ListId { get; set; }
        public bool Required { get; set; }
        /// 所属实体的 id（IExtendPropertyManager.ToEntityId 的结果）
        public string EntityId { get; set; }
        public string EntityTypeName { get; set; }
        public string Value { get; set; }
        public int Sort { get; set; }
        public string Unit { get; set; }
        public double? MaxLimit { get; set; }
        public double? MinLimit { get; set; }
    }

    public interface IExtendPropertyRepository : IRepository<ExtendProperty, Guid> { }

    public class ExtendPropertyRepository(IServiceProvider serviceProvider)
        : MemoryDbRepository<ExtendProperty, Guid>(serviceProvider), IExtendPropertyRepository { }

    public interface IExtendPropertyManager
    {
        string ToEntityId(Dictionary<string, object> entityId);
    }

    public class ExtendPropertyManager : IExtendPropertyManager, ITransientDependency
    {
        public string ToEntityId(Dictionary<string, object> entityId) => entityId.GetString();
    }

    public interface IExtendPropertyAppService : IApplicationService
    {
        Task<ExtendPropertyDto> CreateAsync(CreateUpdateExtendPropertyDto input);
        Task<ExtendPropertyDto> UpdateAsync(Guid id, CreateUpdateExtendPropertyDto input);
        Task DeleteAsync(Guid id);
    }

    public class ExtendPropertyAppService(IExtendPropertyRepository repository) : ApplicationService, IExtendPropertyAppService
    {
        public virtual async Task<ExtendPropertyDto> CreateAsync(CreateUpdateExtendPropertyDto input) =>
            ObjectMapper.Map<ExtendProperty, ExtendPropertyDto>(
                await repository.InsertAsync(ObjectMapper.Map<CreateUpdateExtendPropertyDto, ExtendProperty>(input)));

        public virtual async Task<ExtendPropertyDto> UpdateAsync(Guid id, CreateUpdateExtendPropertyDto input)
        {
            var entity = await repository.GetAsync(id);
            ObjectMapper.Map(input, entity);
            return ObjectMapper.Map<ExtendProperty, ExtendPropertyDto>(await repository.UpdateAsync(entity));
        }

        public virtual Task DeleteAsync(Guid id) => repository.DeleteAsync(id);
    }

    public class ExtendPropertyManagementProfile : Profile
    {
        public ExtendPropertyManagementProfile()
        {
            CreateMap<ExtendProperty, ExtendPropertyDto>();
            CreateMap<CreateUpdateExtendPropertyDto, ExtendProperty>(MemberList.Source)
                .ForMember(d => d.EntityId, o => o.MapFrom(s => s.EntityId.GetString()))
                .ForMember(d => d.ExtraProperties, o => o.Ignore())
                .ForSourceMember(s => s.EntityId, o => o.DoNotValidate())
                .ForSourceMember(s => s.ExtraProperties, o => o.DoNotValidate());
        }
    }
}

namespace Jalrinix.ExtendPropertyManagement.ExtendProperties.Dtos
{
    public abstract class ExtendPropertyFieldsDto
    {
        public string DataType { get; set; }
        public Guid? DataTypeId { get; set; }
        public string Description { get; set; }
        public string DisplayName { get; set; }
        public bool Editabled { get; set; }
        public string FieldName { get; set; }
        public Guid? ListId { get; set; }
        public bool Required { get; set; }
        public string EntityTypeName { get; set; }
        public string Value { get; set; }
        public int Sort { get; set; }
        public string Unit { get; set; }
        public double? MaxLimit { get; set; }
        public double? MinLimit { get; set; }
    }

    public class ExtendPropertyDto : ExtendPropertyFieldsDto
    {
        public Guid Id { get; set; }
        public string EntityId { get; set; }
    }

    public class CreateUpdateExtendPropertyDto : ExtendPropertyFieldsDto
    {
        public Dictionary<string, object> EntityId { get; set; }
        public ExtraPropertyDictionary ExtraProperties { get; set; }
    }
}
