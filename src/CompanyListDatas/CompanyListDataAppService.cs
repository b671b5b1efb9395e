/*
 * Exposes create, read, update, delete and reorder operations for company lists, their items and
 * the files attached to both, each list scoped to an entity type and id. Every read runs entities
 * through private mapping helpers, which resolve the stored entity type name and id through
 * EntityTypeHelper and load attachments from the manager. Create and update first look up the
 * name, business name and entity scope through the manager and reject a clash, then save the list
 * before linking attachments. Item order is kept by rewriting Sort as a zero-based position index.
 */
using Jalrinix.AbpExtensions.Core.EntityExtensions;
using Jalrinix.AttachmentManagement.Attachments;
using Jalrinix.WorkList.CompanyListDatas.Dtos;
using Microsoft.AspNetCore.Authorization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Data;
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.WorkList.CompanyListDatas
{
    /// <summary>
    /// Methods that carry their own Authorize attribute must pass that policy as well as this
    /// class-level one, because ASP.NET Core requires every applied policy to succeed.
    /// </summary>
    [Authorize("WorkList.CompanyListDatas")]
    public class CompanyListDataAppService 
        : WorkListAppService
        , ICompanyListDataAppService
    {
        readonly ICompanyListDataRepository _companyListDataRepository;
        readonly ICompanyListDataItemRepository _companyListDataItemRepository;

         
        /// <summary>
        /// Looks up lists by name and scope, and reads, links and removes attachments for both
        /// lists and items.
        /// </summary>
        private readonly ICompanyListDataManager _companyListDataManager;
        private readonly EntityTypeHelper _entityTypeHelper;

        public CompanyListDataAppService(EntityTypeHelper entityTypeHelper,
            ICompanyListDataRepository companyListDataRepository,
            ICompanyListDataItemRepository companyListDataItems,
            ICompanyListDataManager companyListDataManager
            )
        {
            _entityTypeHelper = entityTypeHelper;
            _companyListDataRepository = companyListDataRepository;
            _companyListDataItemRepository = companyListDataItems;
            _companyListDataManager = companyListDataManager;
        }

        /// <summary>
        /// Maps the list, then overwrites EntityType and EntityId with values resolved from the
        /// stored EntityTypeName and EntityId. It then loads the attachments, so each call costs
        /// one attachment query.
        /// </summary>
        private async Task<CompanyListDataDto> MapListDataToAsync(CompanyListData companyListData) 
        {
            var companyListDataDto = ObjectMapper.Map<CompanyListData, CompanyListDataDto>(companyListData);
            var entityTypeWithId = _entityTypeHelper.GetEntityTypeWithId(companyListData.EntityTypeName,companyListData.EntityId);
            companyListDataDto.EntityType = entityTypeWithId.EntityType;
            companyListDataDto.EntityId = entityTypeWithId.EntityId;
            
            var attachments = await _companyListDataManager.GetAttachmentsAsync(companyListData);
            companyListDataDto.Attachments = ObjectMapper.Map<List<Attachment>, List<AttachmentDto>>(attachments);

            return companyListDataDto;

        }

        /// <summary>
        /// Builds an item DTO the same way as MapListDataToAsync, with attachments loaded and the
        /// entity type and id resolved.
        /// </summary>
        private async Task<CompanyListDataItemDto> MapListDataItemToAsync(CompanyListDataItem companyListDataItem)
        {
            var companyListDataItemDto = ObjectMapper.Map<CompanyListDataItem, CompanyListDataItemDto>(companyListDataItem);

            var attachments = await _companyListDataManager.GetAttachmentsAsync(companyListDataItem);
            companyListDataItemDto.Attachments = ObjectMapper.Map<List<Attachment>, List<AttachmentDto>>(attachments);

            var entityTypeWithId = _entityTypeHelper.GetEntityTypeWithId(companyListDataItem.EntityTypeName, companyListDataItem.EntityId);
            companyListDataItemDto.EntityType = entityTypeWithId.EntityType;
            companyListDataItemDto.EntityId = entityTypeWithId.EntityId;

            return companyListDataItemDto;

        }

        /// <summary>
        /// Maps the list and then each item one at a time, so a list with N items costs N+1
        /// attachment queries.
        /// </summary>
        private async Task<CompanyListDataWithDetailsDto> MapWithDetailsToAsync(CompanyListDataWithDetails companyListDataWithDetails)
        {
            var companyListDataWithDetailsDto = new CompanyListDataWithDetailsDto();
            companyListDataWithDetailsDto.List = await MapListDataToAsync(companyListDataWithDetails.List);
            var itemDtos = new List<CompanyListDataItemDto>();
            foreach (var item in companyListDataWithDetails.Items) 
            {
                itemDtos.Add(await MapListDataItemToAsync(item));
            }

            // Items are sorted by Sort after mapping, so the output order does not depend on the
            // order the repository returned. Ties keep their source order because OrderBy is
            // stable.
            companyListDataWithDetailsDto.Items = itemDtos.OrderBy(x => x.Sort).ToList();

            return companyListDataWithDetailsDto;
        }



        [Authorize("WorkList.CompanyListDatas.Create")]
        public async Task<CompanyListDataDto> CreateAsync(CompanyListDataCreateDto input)
        {
            // Converts the client's entity type and id into the stored name and id pair that
            // scopes the uniqueness check and the new record.
            var entityTypeDto = _entityTypeHelper.GetEntityTypeDto(input.EntityType, input.EntityId);
            var listData = await _companyListDataManager.FindByNameAsync(input.Name,input.BusinessName, entityTypeDto.EntityTypeName,entityTypeDto.EntityId);
            // A list with the same name and business name already exists in this entity scope.
            if (listData != null)
            {
                throw new UserFriendlyException(L["CompanyListDatasNameMustBeUnique"]);
            }

            // The new list takes the current tenant's id and the scope resolved above.
            listData = new CompanyListData(
                GuidGenerator.Create(),
                input.Name,
                input.BusinessName,
                true,
                input.Description,
                null,
                null,
                input.CategoryId,
                CurrentTenant.Id,
                entityTypeDto.EntityTypeName,
                entityTypeDto.EntityId);
            // Level must be supplied; a null Level makes .Value throw InvalidOperationException.
            listData.Level = input.Level.Value;
            // EntityName is stored as an extra property, not as a mapped column.
            listData.SetProperty("EntityName", input.EntityName);
            
            // autoSave is true, so the list is persisted before any attachment is linked to it.
            listData = await _companyListDataRepository.InsertAsync(listData, true);
            // A null or empty attachment list skips linking entirely.
            if (!input.Attachments.IsNullOrEmpty())
            {
                foreach (var attachment in input.Attachments)
                {
                    // Each attachment gets a fresh Guid and the current tenant id; the file itself
                    // is identified by its FileToken.
                    var att = new Attachment(GuidGenerator.Create(), attachment.FileToken, attachment.FileName, attachment.FileType, attachment.FileSize, attachment.SortNum,  CurrentTenant.Id);
                    await _companyListDataManager.LinkAttachmentToSopAsync(listData,att);
                }
            }

            return await MapListDataToAsync(listData);
        }

        [Authorize("WorkList.CompanyListDatas.Delete")]
        public async Task DeleteAsync(Guid id)
        {
            await _companyListDataRepository.DeleteAsync(id);
        }

        [Authorize("WorkList.CompanyListDatas.Edit")]
        public async Task<CompanyListDataDto> UpdateAsync(Guid id, CompanyListDataUpdateDto input)
        {
            // The scope is resolved from the input, so an update can also move the list to another
            // entity scope (see SetEntity below).
            var entityTypeDto = _entityTypeHelper.GetEntityTypeDto(input.EntityType, input.EntityId);
            var listData = await _companyListDataRepository.GetAsync(id);
            var existing = await _companyListDataManager.FindByNameAsync(input.Name, input.BusinessName,entityTypeDto.EntityTypeName,entityTypeDto.EntityId);

            // A match with the same id is this list itself, so saving a list under its unchanged
            // name passes.
            if (existing != null && existing.Id != id)
            {
                throw new UserFriendlyException(L["CompanyListDatasNameMustBeUnique"]);
            }
            listData.Update(id, input.Name, input.BusinessName, input.Description, null, null, input.CategoryId);
            listData.Level = input.Level.Value;
            listData.SetEntity(entityTypeDto.EntityTypeName, entityTypeDto.EntityId);
            listData.SetProperty("EntityName", input.EntityName);
            
            listData = await _companyListDataRepository.UpdateAsync(listData, true);

            // Attachments are synced by FileToken. Example: stored tokens A and B with input
            // tokens B and C removes A, links C and leaves B as stored.
            var attachments = await _companyListDataManager.GetAttachmentsAsync(listData);
            // Collects the tokens that are stored but no longer present in the input.
            var removeTokens = attachments.Where(x => !input.Attachments.Select(t => t.FileToken).Contains(x.FileToken)).Select(x => x.FileToken).ToArray();
            await _companyListDataManager.RemoveAttachmentAsync(listData, removeTokens);

            foreach (var att in input.Attachments)
            {
                // Only tokens that are not already attached get a new Attachment record.
                if (!attachments.Any(x => x.FileToken == att.FileToken))
                {
                    var attachment = new Attachment(GuidGenerator.Create(), att.FileToken, att.FileName, att.FileType, att.FileSize, att.SortNum, CurrentTenant.Id);
                    await _companyListDataManager.LinkAttachmentToSopAsync(listData, attachment);
                }
            }

            return await MapListDataToAsync(listData);
        }

        public async Task<CompanyListDataDto> GetAsync(Guid id)
        {
            // ABP's repository GetAsync throws EntityNotFoundException when no list has this id.
            CompanyListData listData = await _companyListDataRepository.GetAsync(id);
            return await MapListDataToAsync(listData);
        }

        public async Task<PagedResultDto<CompanyListDataDto>> GetListAsync(GetCompanyListDataRequestDto input)
        {

            var entityTypeDto = _entityTypeHelper.GetEntityTypeDto(input.EntityType, input.EntityId);
            // The repository applies filtering, sorting and paging.
            var list = await _companyListDataRepository.GetListAsync(entityTypeDto.EntityTypeName,entityTypeDto.EntityId, input.Filter,input.BusinessName, input.Sorting, input.MaxResultCount, input.SkipCount);

            // The count uses the same scope and filters without paging, so TotalCount covers every
            // match, not just this page.
            var totalCount = await _companyListDataRepository.GetCountAsync(entityTypeDto.EntityTypeName, entityTypeDto.EntityId, input.Filter, input.BusinessName);
            var result = new List<CompanyListDataDto>();
            foreach (var item in list) 
            {
                result.Add(await MapListDataToAsync(item));
            }
            return new PagedResultDto<CompanyListDataDto>(totalCount,result);
        }

        public async Task<PagedResultDto<CompanyListDataWithDetailsDto>> GetListWithDetailsAsync(GetCompanyListDataRequestDto input)
        {
            var entityTypeDto = _entityTypeHelper.GetEntityTypeDto(input.EntityType, input.EntityId);
            // Returns lists with their items; each entry is then mapped through
            // MapWithDetailsToAsync.
            var list = await _companyListDataRepository.GetListWithDetailsAsync(entityTypeDto.EntityTypeName, entityTypeDto.EntityId, input.Filter, input.BusinessName, input.Sorting, input.MaxResultCount, input.SkipCount);

            var totalCount = await _companyListDataRepository.GetCountAsync(entityTypeDto.EntityTypeName, entityTypeDto.EntityId, input.Filter, input.BusinessName);
            var listResult = new List<CompanyListDataWithDetailsDto>();
            foreach (var item in list)
            {
                listResult.Add(await MapWithDetailsToAsync(item));
            }
            return new PagedResultDto<CompanyListDataWithDetailsDto>(totalCount, listResult);
        }

        public async Task<ListResultDto<CompanyListDataItemDto>> GetItemsAsync(Guid id)
        {
            var itemDtos = new List<CompanyListDataItemDto>();
            // Loads every item of the list with this id, with no paging.
            var items = await _companyListDataItemRepository.GetListAllAsync(id);
            foreach (var item in items)
            {
                itemDtos.Add(await MapListDataItemToAsync(item));
            }
            return new ListResultDto<CompanyListDataItemDto>(itemDtos.OrderBy(x => x.Sort).ToList());
        }

        /// <summary>
        /// Moves sourceId next to targetId and renumbers all items of the source's list. A positive
        /// position places it after the target, a negative one before, and zero moves nothing but
        /// still renumbers. Example: for A,B,C,D, moving D before B removes D to give A,B,C, finds
        /// B at index 1 and inserts at 1, giving A,D,B,C with Sort 0 to 3.
        /// </summary>
        public async Task<List<CompanyListDataItemDto>> ReOrderAsync(Guid sourceId, Guid targetId, int position)
        {
            // The source is loaded first only to learn which list it belongs to.
            var source = await _companyListDataItemRepository.GetAsync(sourceId);
            var list = await _companyListDataItemRepository.GetListAsync(x => x.CompanyListDataId == source.CompanyListDataId);

            list = list.OrderBy(x => x.Sort).ToList();

            // Re-reads source from the loaded list, so the object inserted below is the instance
            // from the same loaded list.
            source = list.FirstOrDefault(x => x.Id == sourceId);
            var target = list.FirstOrDefault(x => x.Id == targetId);

            // 插入到目标项之前或之后根据position参数
            if (position != 0) // 非0则为插入到目标项之前或之后
            {
                list.RemoveAll(x => x.Id == sourceId);
                // IndexOf is taken after the removal, so the target's index already accounts for
                // the source being gone. The target must belong to the same list; a target outside
                // it gives IndexOf -1.
                list.Insert(list.IndexOf(target) + (position > 0 ? 1 : 0), source);
            }

            // 更新Sort属性为索引值
            var n = 0;
            // Overwrites Sort with each item's position, closing any gaps or duplicates left in
            // earlier Sort values.
            foreach (var li in list)
            {
                li.Sort = n;
                n++;
            }

            // All items are written back in one call, including those whose Sort did not change.
            await _companyListDataItemRepository.UpdateManyAsync(list, true);

            // Maps directly rather than through MapListDataItemToAsync, so these DTOs carry no
            // loaded attachments and no resolved entity type.
            return ObjectMapper.Map<List<CompanyListDataItem>, List<CompanyListDataItemDto>>(list);
        }

        public async Task ReOrderAllAsync() 
        {
            // Selects only the lists whose EntityTypeName equals this fixed type name.
            var list = await _companyListDataRepository.GetListAsync(x=>x.EntityTypeName == ("Jalrinix.ProductStructureManatement.ProductStructures.ProductTemplateTree"));
            foreach (var item in list) 
            {
                var items = await _companyListDataItemRepository.GetListAsync(x => x.CompanyListDataId == item.Id);
                // Items are numbered from 0 in the order the repository returns them; no sorting
                // is applied first.
                var m = 0;
                foreach(var companyListDataItem in items) 
                {
                    companyListDataItem.Sort = m;
                    m++;
                }
                // Saves once per list, so each list's renumbering is written before the next list
                // is read.
                await _companyListDataItemRepository.UpdateManyAsync(items, true);
            }
        }
    }
}
