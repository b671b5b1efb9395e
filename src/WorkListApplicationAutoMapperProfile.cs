using System.Linq;
using AutoMapper;
using Jalrinix.WorkList.CompanyListDatas;
using Jalrinix.WorkList.Tags;
using Jalrinix.WorkList.Works;
using Volo.Abp.AutoMapper;

namespace Jalrinix.WorkList
{
    public class WorkListApplicationAutoMapperProfile : Profile
    {
        public WorkListApplicationAutoMapperProfile()
        {

            CreateMap<Tag, TagEto>()
                .Ignore(x => x.EntityType)
                .Ignore(x => x.KeysAsString)
                .Ignore(x => x.Properties);

            CreateMap<Works.WorkList, WorkListEto>()
                .ForMember(x => x.Tags, x =>
                {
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
        }
    }
}
