// Stand-in for the maker's Jalrinix.AbpExtensions modules (not served here): the users module and the entity-type/entity-id helpers.
using Newtonsoft.Json;
using Volo.Abp.Application.Dtos;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Modularity;

namespace Jalrinix.AbpExtensions.Users.Application
{
    public class HdAbpExtensionsUsersApplicationModule : AbpModule { }
}

namespace Jalrinix.AbpExtensions.Core.EntityExtensions
{
    public enum EntityType { ProductTemplateTree }

    public class EntityTypeDto { public string EntityTypeName { get; set; } public string EntityId { get; set; } }

    public class EntityTypeWithIdDto { public EntityType? EntityType { get; set; } public Guid? EntityId { get; set; } }

    public class EntityTypeHelper : ITransientDependency
    {
        private static readonly Dictionary<EntityType, string> Names = new()
        {
            [EntityType.ProductTemplateTree] = "Jalrinix.ProductStructureManatement.ProductStructures.ProductTemplateTree"
        };

        public EntityTypeDto GetEntityTypeDto(EntityType? entityType, Guid? entityId) =>
            new() { EntityTypeName = entityType == null ? null : Names[entityType.Value], EntityId = entityId?.ToString() };

        public EntityTypeWithIdDto GetEntityTypeWithId(string entityTypeName, string entityId) => new()
        {
            EntityType = Names.Where(x => x.Value == entityTypeName).Select(x => (EntityType?)x.Key).FirstOrDefault(),
            EntityId = Guid.TryParse(entityId, out var id) ? id : null
        };

        public static string GetString(Dictionary<string, object> dic) => JsonConvert.SerializeObject(dic);
    }

    public static class EntityIdExtensions
    {
        public static string GetString(this Dictionary<string, object> dic) => EntityTypeHelper.GetString(dic);
        public static Dictionary<string, object> GetEntityIdDic(this IEntity<Guid> entity) => new() { ["Id"] = entity.Id };
        public static Dictionary<string, object> GetEntityIdDic(this EntityDto<Guid> dto) => new() { ["Id"] = dto.Id };
        public static string GetEntityId(this IEntity<Guid> entity) => entity.GetEntityIdDic().GetString();
        public static string GetEntityId(this EntityDto<Guid> dto) => dto.GetEntityIdDic().GetString();
    }
}
