/*
 * Application service for tags: creates tags under the current tenant, deletes a tag only when it
 * exists and its usage count is zero, and reads one or all tags, mapping entities to DTOs through
 * the object mapper.
 */
using Jalrinix.WorkList.Permissions;
using Microsoft.AspNetCore.Authorization;
using System;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.WorkList.Tags
{
    [Authorize]
    public class TagAppService : WorkListAppService, ITagAppService
    {
        private readonly IRepository<Tag, Guid> _tags;

        public TagAppService(IRepository<Tag, Guid> tags)
        {
            _tags = tags;
        }

        public async Task<TagDto> CreateAsync(CreateTagDto input)
        {
            // Null text throws ArgumentNullException; an empty string passes this check.
            Check.NotNull(input.Text, nameof(input.Text));

            // CurrentTenant.Id is null on the host side, so the tag then has no tenant.
            var tag = new Tag(GuidGenerator.Create(), input.Text, tenantId: CurrentTenant.Id);

            tag = await _tags.InsertAsync(tag);

            return ObjectMapper.Map<Tag, TagDto>(tag);
        }

        public async Task DeleteAsync(Guid id)
        {
            var tag = await _tags.FindAsync(id);
            // A missing tag and a used tag raise the same message; for a missing tag the id text
            // fills the placeholder.
            if (tag == null || tag.UsageCount > 0)
            {
                throw new UserFriendlyException(
                    L["TagHasBeenUsed", tag?.Text ?? id.ToString()]
                );
            }

            await _tags.DeleteAsync(id);
        }

        public async Task<TagDto> GetAsync(Guid id)
        {
            // The repository GetAsync throws EntityNotFoundException when the id is not found.
            var tag = await _tags.GetAsync(id);

            return ObjectMapper.Map<Tag, TagDto>(tag);
        }

        public async Task<PagedResultDto<TagDto>> GetListAsync(GetTagsInput input)
        {
            var tags = await _tags.GetQueryableAsync();

            // Count and list are two separate queries over the same queryable.
            var count = await AsyncExecuter.CountAsync(tags);
            var tagList = await AsyncExecuter.ToListAsync(tags);

            return new PagedResultDto<TagDto>(count, tagList.Select(x => ObjectMapper.Map<Tag, TagDto>(x)).ToList());
        }
    }
}
