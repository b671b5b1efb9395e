/*
 * Declares the module's AutoMapper maps from entities to Etos, from entities to DTOs, and from
 * create and update DTOs back to entities. The module registers this profile with configuration
 * validation turned on. For that reason, unmapped destination members are ignored and some source
 * members are exempted, so every map here passes the check.
 */
using System.Linq;
using AutoMapper;
using Jalrinix.WorkList.CompanyListDatas;
using Jalrinix.WorkList.CompanyListDatas.Dtos;
using Jalrinix.WorkList.CompanyListDatas.LookUpDtos;
using Jalrinix.WorkList.ListCategories;
using Jalrinix.WorkList.ListDefine;
using Jalrinix.WorkList.ListOptions;
using Jalrinix.WorkList.ListOptions.Dtos;
using Jalrinix.WorkList.ListSharePool;
using Jalrinix.WorkList.ListSharePool.Dtos;
using Jalrinix.WorkList.Tags;
using Jalrinix.WorkList.Works;
using Volo.Abp.AutoMapper;

namespace Jalrinix.WorkList
{
    public class WorkListApplicationAutoMapperProfile : Profile
    {
        public WorkListApplicationAutoMapperProfile()
        {

            // EntityType, KeysAsString and Properties on each Eto are ignored and left unset by
            // these maps.
            CreateMap<Tag, TagEto>()
                .Ignore(x => x.EntityType)
                .Ignore(x => x.KeysAsString)
                .Ignore(x => x.Properties);

            CreateMap<Works.WorkList, WorkListEto>()
                .ForMember(x => x.Tags, x =>
                {
                    // Tags holds link entries, and each entry's Tag is projected into a new list.
                    // For example, two links produce a list of their two Tag values.
                    x.MapFrom(d => d.Tags.Select(t => t.Tag).ToList());
                })
                .Ignore(x => x.EntityType)
                .Ignore(x => x.KeysAsString)
                .Ignore(x => x.Properties);

            CreateMap<CompanyListData, CompanyListDataEto>()
                .ForMember(x => x.EntityId, x =>
                {
                    x.MapFrom(s => s.EntityId);
                })
                .Ignore(x => x.EntityType)
                .Ignore(x => x.KeysAsString)
                .Ignore(x => x.Properties);

            CreateMap<CompanyListDataItem, CompanyListDataItemEto>()
                .ForMember(x => x.EntityId, x =>
                {
                    x.MapFrom(s => s.EntityId);
                })
                .Ignore(x => x.EntityType)
                .Ignore(x => x.KeysAsString)
                .Ignore(x => x.Properties);

            CreateMap<Tag, TagDto>();
            CreateMap<ListCategory, ListCategoryDto>();
            CreateMap<ListOption, ListOptionDto>();
            CreateMap<ListOptionItem, ListOptionItemDto>();

            // EntityType, EntityId and Attachments are not filled by this map and keep their
            // default values after mapping.
            CreateMap<CompanyListData, CompanyListDataDto>()
                .Ignore(x => x.EntityType)
                .Ignore(x => x.EntityId)
                .Ignore(x => x.Attachments);
            CreateMap<CompanyListDataItem, CompanyListDataItemDto>()
                .Ignore(x => x.EntityType)
                .Ignore(x => x.EntityId)
                .Ignore(x => x.Attachments);
            // The sample DTOs leave Items and ExtendProperty unset.
            CreateMap<CompanyListData, CompanyListDataSampleDto>()
                .Ignore(x => x.Items);
            CreateMap<CompanyListDataItem, CompanyListDataItemSampleDto>()
                .Ignore(x => x.ExtendProperty);

            // Works
            CreateMap<WorkListUserDto, WorkListUser>().ReverseMap();
            // MemberList.Source makes validation require every source member to be mapped. Items
            // is exempt from that check, as Attachments is in the item map below.
            CreateMap<CreateWorkListDto, Works.WorkList>(MemberList.Source)
                .ForSourceMember(x => x.Items, x => x.DoNotValidate());
            CreateMap<CreateWorkListItemDto, WorkListItem>(MemberList.Source)
                .ForSourceMember(x => x.Attachments, x => x.DoNotValidate());
            CreateMap<Works.WorkList, WorkListDto>();
            // Attachments are left unset on items, and both Attachments and CoExecutors are left
            // unset on results.
            CreateMap<WorkListItem, WorkListItemDto>().Ignore(x => x.Attachments);
            CreateMap<WorkListItemResult, WorkListItemResultDto>()
                .Ignore(x => x.Attachments)
                .Ignore(x => x.CoExecutors);

            // ListDefine
            CreateMap<ListDataCreateDto, ListData>(MemberList.Source).ForSourceMember(x => x.Tags, x => x.DoNotValidate());
            CreateMap<ListDataUpdateDto, ListData>(MemberList.Source).ForSourceMember(x => x.Tags, x => x.DoNotValidate());
            // Tags on ListDataDto is not set by this map.
            CreateMap<ListData, ListDataDto>().Ignore(x => x.Tags);
            // ListDataId is not filled here and stays at its default after mapping.
            CreateMap<ListDataItemCreateWithoutListIdDto, ListDataItemCreateDto>().Ignore(x => x.ListDataId);
            CreateMap<ListDataItemCreateDto, ListDataItem>(MemberList.Source)
                .Ignore(x => x.Attachments)
                .ForSourceMember(x => x.Attachments, x => x.DoNotValidate());
            // Because the destination Id is ignored, mapping an update DTO onto an existing item
            // leaves that item's Id unchanged. The source Id is also exempt from validation.
            CreateMap<ListDataItemUpdateDto, ListDataItem>(MemberList.Source)
                .Ignore(x => x.Id)
                .Ignore(x => x.Attachments)
                .ForSourceMember(x => x.Id, x => x.DoNotValidate())
                .ForSourceMember(x => x.Attachments, x => x.DoNotValidate());
            CreateMap<ListDataItem, ListDataItemDto>();
            CreateMap<ListDataWithDetails, ListDataWithDetailsDto>();

            // ListSharePool
            CreateMap<ListShareResult, ListShareResultDto>();
            CreateMap<ListSharePoolData, ListSharePoolDataDto>();
        }
    }
}
