/*
 * Application service for the items of a company list data record. It creates, updates and deletes
 * items, keeps item names unique within one parent list, records the entity each item points to,
 * and keeps each item's attachments in step with the request. Create and update write the item
 * through the item repository before linking attachments through the manager, because linking
 * needs the saved item. Both then build their result with MapListDataItemToAsync. Extend
 * properties for an item are stored under CompanyListDataItem.FullName and a key built from the
 * item's entity-id dictionary, and the read methods look them up by that same pair.
 */
using Jalrinix.AbpExtensions.Core.EntityExtensions;
using Jalrinix.AttachmentManagement.Attachments;
using Jalrinix.ExtendPropertyManagement.ExtendProperties;
using Jalrinix.ExtendPropertyManagement.ExtendProperties.Dtos;
using Jalrinix.WorkList.CompanyListDatas.Dtos;
using Jalrinix.WorkList.CompanyListDatas.ExtendPropertyDtos;
using Jalrinix.WorkList.ListOptions;
using Jalrinix.WorkList.ListResult;
using Microsoft.AspNetCore.Authorization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Data;
using Volo.Abp.Domain.Repositories;

namespace Jalrinix.WorkList.CompanyListDatas
{
    /// <summary>
    /// Uses the ObjectMapper, GuidGenerator, CurrentTenant and localizer L inherited from
    /// WorkListAppService.
    /// </summary>
    public class CompanyListDataItemAppService : WorkListAppService, ICompanyListDataItemAppService
    {
        private readonly ICompanyListDataRepository _companyListDataRepository;
        private readonly ICompanyListDataItemRepository _companyListDataItemRepository;
        private readonly IListOptionRepository _listOptionRepository;
        private readonly ICompanyListDataManager _companyListDataManager;
        private readonly IExtendPropertyRepository _extendPropertyRepository;
        private readonly IExtendPropertyManager _extendPropertyManager;
        private readonly IExtendPropertyAppService _extendPropertyAppService;
        private readonly EntityTypeHelper _entityTypeHelper;

        public CompanyListDataItemAppService(
            EntityTypeHelper entityTypeHelper,
            ICompanyListDataRepository companyListDataRepository,
            ICompanyListDataItemRepository companyListDataItems,
            ICompanyListDataManager companyListDataManager,
            IExtendPropertyRepository extendPropertyRepository,
            IExtendPropertyManager extendPropertyManager,
            IExtendPropertyAppService extendPropertyAppService,
            IListOptionRepository listOptions)
        {
            _entityTypeHelper = entityTypeHelper;
            _companyListDataRepository = companyListDataRepository;
            _companyListDataItemRepository = companyListDataItems;
            _listOptionRepository = listOptions;
            _companyListDataManager = companyListDataManager;
            _extendPropertyRepository = extendPropertyRepository;
            _extendPropertyManager = extendPropertyManager;
            _extendPropertyAppService = extendPropertyAppService;
        }

        /// <summary>
        /// 将CompanyListDataItem实体映射为CompanyListDataItemDto
        /// </summary>
        /// <param name="companyListDataItem">实体</param>
        /// <returns>Dto</returns>
        private async Task<CompanyListDataItemDto> MapListDataItemToAsync(CompanyListDataItem companyListDataItem)
        {
            // The mapper fills the plain fields first. EntityType and EntityId are then
            // overwritten with the values the helper derives from the stored EntityTypeName and
            // EntityId, so the DTO carries the helper's form rather than the raw columns.
            var dto = ObjectMapper.Map<CompanyListDataItem, CompanyListDataItemDto>(companyListDataItem); //Dto映射
            var entityTypeWithId = _entityTypeHelper.GetEntityTypeWithId(companyListDataItem.EntityTypeName, companyListDataItem.EntityId);
            dto.EntityType = entityTypeWithId.EntityType;
            dto.EntityId = entityTypeWithId.EntityId;

            //附件
            var attachmentList = await _companyListDataManager.GetAttachmentsAsync(companyListDataItem);
            // Attachments are loaded again through the manager on every call, so the returned DTO
            // shows the links as saved, including ones added just before in Create or Update.
            dto.Attachments = ObjectMapper.Map<List<Attachment>, List<AttachmentDto>>(attachmentList);
            return dto;
        }


        #region CompanyListDataItem

        /// <summary>
        /// Callers need the WorkList.CompanyListDataItems.Create permission.
        /// </summary>
        [Authorize("WorkList.CompanyListDataItems.Create")]
        public async Task<CompanyListDataItemDto> CreateAsync(CompanyListDataItemCreateDto input)
        {
            // 字段名称 唯一性验证
            var companyListDataItem = await _companyListDataItemRepository.FindAsync(
                     x => x.CompanyListDataId == input.CompanyListDataId && x.Name == input.Name);

            // Names only have to be unique within one CompanyListDataId; the same name may appear
            // under a different parent list.
            if (companyListDataItem != null)
                throw new UserFriendlyException(L["CompanyListDataItemsNameMustBeUnique"], logLevel: Microsoft.Extensions.Logging.LogLevel.Warning);

            // A zero Sort means "append". If the parent list already has 3 items, the new item
            // gets Sort 3, which places it after items sorted 0 to 2.
            if (input.Sort == 0)
                input.Sort = await _companyListDataItemRepository.CountAsync(x => x.CompanyListDataId == input.CompanyListDataId);

            companyListDataItem = new CompanyListDataItem(GuidGenerator.Create(),
                 input.CompanyListDataId,
                 input.Group,
                 input.Name,
                 input.Description,
                 input.Sort,
                 CurrentTenant.Id);
            // ResultDataType is only set at creation; UpdateAsync does not change it.
            companyListDataItem.ResultDataType = input.ResultDataType;

            //保存实体id
            var entityTypeDto = _entityTypeHelper.GetEntityTypeDto(input.EntityType.Value, input.EntityId);
            // EntityType must have a value here, because .Value throws on an empty nullable. The
            // helper converts the requested type and id into the name and id that are stored on
            // the entity.
            companyListDataItem.SetEntity(entityTypeDto.EntityId, entityTypeDto.EntityTypeName);
            // EntityName is kept as an extra property rather than a mapped column.
            companyListDataItem.SetProperty("EntityName", input.EntityName);

            companyListDataItem.SetLevel(input.Level);

            // The list option is checked only for result types that need list data. For any other
            // type, input.ListOptionId is ignored and left unset on the entity.
            if (input.ResultDataType.NeedListOptionData())
            {
                if (!input.ListOptionId.HasValue)
                {
                    throw new UserFriendlyException("列表类型的数据必须提供列表项");
                }
                var listOption = await _listOptionRepository.FindAsync(input.ListOptionId.Value);
                if (listOption == null)
                {
                    throw new UserFriendlyException($"列表项:{input.ListOptionId.Value}找不到对应的数据");
                }
                companyListDataItem.ListOptionId = input.ListOptionId;
            }

            // The item is inserted before any attachment is linked, so the manager receives an
            // item that has already been persisted.
            companyListDataItem = await _companyListDataItemRepository.InsertAsync(companyListDataItem);

            //附件处理
            if (input.Attachments?.Count() > 0)
            {
                foreach (var item in input.Attachments)
                {
                    // Each attachment gets a fresh Guid and the current tenant. FileToken, name,
                    // type, size and sort order are copied from the request.
                    var attachment = new Attachment(GuidGenerator.Create(), item.FileToken, item.FileName, item.FileType, item.FileSize, item.SortNum, CurrentTenant.Id);
                    await _companyListDataManager.LinkAttachmentToItemAsync(companyListDataItem, attachment);
                }
            }

            return await MapListDataItemToAsync(companyListDataItem);
        }


        /// <summary>
        /// Deletes by id through the repository; requires the Delete permission.
        /// </summary>
        [Authorize("WorkList.CompanyListDataItems.Delete")]
        public async Task DeleteAsync(Guid id)
        {
            await _companyListDataItemRepository.DeleteAsync(id);
        }


        [Authorize("WorkList.CompanyListDataItems.Edit")]
        public async Task<CompanyListDataItemDto> UpdateAsync(Guid id, CompanyListDataItemUpdateDto input)
        {
            var companyListDataItem = await _companyListDataItemRepository.GetAsync(id);

            //字段名称唯一性验证
            var item = await _companyListDataItemRepository.FindAsync(
                    x => x.CompanyListDataId == companyListDataItem.CompanyListDataId
                         && x.Name == input.Name);

            // The name check must skip the record itself. Renaming item X to its own current name
            // finds X, whose Id equals id, so no error is raised.
            if (item != null && item.Id != id)
                throw new UserFriendlyException(L["CompanyListDataItemsNameMustBeUnique"], logLevel: Microsoft.Extensions.Logging.LogLevel.Warning);


            // The parent CompanyListDataId is passed back unchanged, so an update cannot move an
            // item to another list. ListOptionId is not touched here.
            companyListDataItem.Update(
                companyListDataItem.CompanyListDataId,
                input.Group,
                input.Name,
                input.Description,
                input.Sort);

            companyListDataItem.SetLevel(input.Level);
            //保存实体id
            var entityTypeDto = _entityTypeHelper.GetEntityTypeDto(input.EntityType.Value, input.EntityId);
            companyListDataItem.SetEntity(entityTypeDto.EntityId, entityTypeDto.EntityTypeName);
            companyListDataItem.SetProperty("EntityName", input.EntityName);

            companyListDataItem = await _companyListDataItemRepository.UpdateAsync(companyListDataItem);

            //附件处理
            var attachments = await _companyListDataManager.GetAttachmentsAsync(companyListDataItem);
            // Attachments are reconciled by FileToken. With stored tokens {A,B} and requested
            // {B,C}, this selects A for removal.
            var attachRemoveToken = attachments.Where(x => !input.Attachments.Select(t => t.FileToken).Contains(x.FileToken)).Select(x => x.FileToken).ToArray();

            await _companyListDataManager.RemoveAttachmentAsync(companyListDataItem, attachRemoveToken);

            foreach (var att in input.Attachments)
            {
                // Continuing the example, only C is new and gets linked. B is left as it is, so
                // its stored name and sort order are not refreshed from the request.
                if (!attachments.Any(x => x.FileToken == att.FileToken))
                {
                    var attachment = new Attachment(GuidGenerator.Create(), att.FileToken, att.FileName, att.FileType, att.FileSize, att.SortNum, CurrentTenant.Id);
                    await _companyListDataManager.LinkAttachmentToItemAsync(companyListDataItem, attachment);
                }
            }

            return await MapListDataItemToAsync(companyListDataItem);

        }

        #endregion


        public async Task<ExtendPropertyDto> CreateExtendPropertyAsync(CompanyListExtendPropertyCreateDto input)
        {
            // EntityId arrives as a string and must be a valid Guid, otherwise Guid.Parse throws
            // FormatException. The item's entity-id dictionary, not the raw string, becomes the
            // property's EntityId.
            var item =await _companyListDataItemRepository.FindAsync(Guid.Parse(input.EntityId));
            var entityIdDic = item.GetEntityIdDic();
            // EntityTypeName is always CompanyListDataItem.FullName, which is the same type name
            // the read methods filter on. ExtraProperties starts as an empty dictionary only on
            // create.
            var createUpdateDto = new CreateUpdateExtendPropertyDto()
            {
                DataType = input.DataType,
                DataTypeId = input.DataTypeId,
                Description = input.Description,
                DisplayName = input.DisplayName,
                Editabled = input.Editabled,
                FieldName = input.FieldName,
                ListId = input.ListId,
                Required = input.Required,
                EntityId = entityIdDic,
                EntityTypeName = CompanyListDataItem.FullName,
                Value =input.Value,
                Sort = input.Sort,
                Unit = input.Unit,
                MaxLimit = input.MaxLimit,
                MinLimit = input.MinLimit,
                ExtraProperties = new ExtraPropertyDictionary()
            };
         

            // Validation and persistence are left to the extend property app service.
            return await _extendPropertyAppService.CreateAsync(createUpdateDto);

        }

        /// <summary>
        /// Deletes by extend property id directly; the owning item is not looked up.
        /// </summary>
        public async Task DeleteExtendPropertyAsync(Guid id)
        {
            await _extendPropertyAppService.DeleteAsync(id);
        }

        public async Task<ExtendPropertyDto> UpdateExtendPropertyAsync(Guid id, CompanyListExtendPropertyCreateDto input)
        {
            var item = await _companyListDataItemRepository.FindAsync(Guid.Parse(input.EntityId));
            var entityIdDic = item.GetEntityIdDic();
            // Built the same way as in create, without ExtraProperties, so the stored key (type
            // name plus entity-id dictionary) stays the one that GetExtendPropertyAsync searches
            // for.
            var createUpdateDto = new CreateUpdateExtendPropertyDto()
            {
                DataType = input.DataType,
                DataTypeId = input.DataTypeId,
                Description = input.Description,
                DisplayName = input.DisplayName,
                Editabled = input.Editabled,
                FieldName = input.FieldName,
                ListId = input.ListId,
                Required = input.Required,
                EntityId = entityIdDic,
                EntityTypeName = CompanyListDataItem.FullName,
                Value = input.Value,
                Sort = input.Sort,
                Unit = input.Unit,
                MaxLimit = input.MaxLimit,
                MinLimit = input.MinLimit,
            };
            return await _extendPropertyAppService.UpdateAsync(id, createUpdateDto);
        }

        #region 数据项扩展属性
        public async Task<ExtendPropertyDto> GetExtendPropertyAsync(Guid companyListItenId)
        {
            var item = await _companyListDataItemRepository.FindAsync(companyListItenId);
            var entityIdDic = item.GetEntityIdDic();
            // The manager turns the dictionary into the string form stored in
            // ExtendProperty.EntityId. It has to match the form produced when the property was
            // created through the extend property app service.
            var entityIdStr = _extendPropertyManager.ToEntityId(entityIdDic);
            // FirstOrDefault returns at most one property per item, even if several share the key.
            var extendProperty = await _extendPropertyRepository.FirstOrDefaultAsync(x => x.EntityTypeName == CompanyListDataItem.FullName && x.EntityId == entityIdStr);
            return ObjectMapper.Map<ExtendProperty, ExtendPropertyDto>(extendProperty);
        }
        #endregion

        /// <summary>
        /// Returns one entry per item of the given parent list, in the order the repository returns
        /// them.
        /// </summary>
        public async Task<List<ExtendPropertyDto>> GetExtendPropertiesAsync(Guid companyListDataId)
        {
            var items = await _companyListDataItemRepository.GetListAsync(x => x.CompanyListDataId == companyListDataId);
            var result = new List<ExtendPropertyDto>();
            foreach (var item in items)
            {
                var entityIdDic = item.GetEntityIdDic();
                var entityIdStr = _extendPropertyManager.ToEntityId(entityIdDic);
                // This runs one query per item, so the number of round trips grows with the number
                // of items in the list.
                var extendProperty = await _extendPropertyRepository.FirstOrDefaultAsync(x => x.EntityTypeName == CompanyListDataItem.FullName && x.EntityId == entityIdStr);
                result.Add(ObjectMapper.Map<ExtendProperty, ExtendPropertyDto>(extendProperty)); 
            }
            return result;
        }



    }
}
