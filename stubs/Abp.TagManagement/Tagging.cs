// Stand-in for the Abp.TagManagement module (not served here): tags attached to entities (type + id), in memory.
using Volo.Abp.Application.Dtos;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;

namespace Abp.TagManagement.Tagging;

public class TagDescDto { public string Name { get; set; } }

/// 实体上的一个标签
public class EntityTag : Entity<Guid>
{
    public string Name { get; set; }
    public string EntityType { get; set; }
    public string EntityId { get; set; }
}

public interface ITagProvider
{
    Task GetOrCreateAsync(string entityType, string entityId, string name);
    Task<ListResultDto<TagDescDto>> GetAllTagsAsync(string entityType, string entityId);
    Task ReplaceAsync(string entityType, string entityId, List<TagDescDto> tags);
    Task<ListResultDto<string>> GetEntitiesAsync(List<string> tags, string entityType);
}

public class TagProvider(IRepository<EntityTag, Guid> repository) : ITagProvider, ITransientDependency
{
    public async Task GetOrCreateAsync(string entityType, string entityId, string name)
    {
        if (await repository.FindAsync(x => x.EntityType == entityType && x.EntityId == entityId && x.Name == name) == null)
            await repository.InsertAsync(new EntityTag { EntityType = entityType, EntityId = entityId, Name = name });
    }

    public async Task<ListResultDto<TagDescDto>> GetAllTagsAsync(string entityType, string entityId) =>
        new((await repository.GetListAsync(x => x.EntityType == entityType && x.EntityId == entityId))
            .Select(x => new TagDescDto { Name = x.Name }).ToList());

    public async Task ReplaceAsync(string entityType, string entityId, List<TagDescDto> tags)
    {
        await repository.DeleteAsync(x => x.EntityType == entityType && x.EntityId == entityId);
        foreach (var tag in tags) await GetOrCreateAsync(entityType, entityId, tag.Name);
    }

    /// 带有任一标签的实体 id
    public async Task<ListResultDto<string>> GetEntitiesAsync(List<string> tags, string entityType) =>
        new((await repository.GetListAsync(x => x.EntityType == entityType && tags.Contains(x.Name)))
            .Select(x => x.EntityId).Distinct().ToList());
}
