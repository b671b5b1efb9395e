/*
 * Data transfer objects for reading, creating and updating list options and their items. Create
 * input can nest items through Children. Read output returns items flat, with each item naming its
 * parent through ParentId. The update input reuses the create shape unchanged.
 */
using Jalrinix.WorkList.CrudBase;
using Jalrinix.WorkList.ListResult;
using Volo.Abp.Application.Dtos;

namespace Jalrinix.WorkList.ListOptions.Dtos;

public class ListOptionDto : EntityDto<Guid>
{
    public string Name { get; set; }
    public string Description { get; set; }
    public bool IsUsed { get; set; }
    /// <summary>
    /// A flat list: child items appear alongside their parents rather than inside them.
    /// </summary>
    public List<ListOptionItemDto> Items { get; set; }
}

public class ListOptionItemDto : EntityDto<Guid>
{
    public string Label { get; set; }
    public string Value { get; set; }
    /// <summary>
    /// Refers to another item of the same option. Null marks a top-level item.
    /// </summary>
    public Guid? ParentId { get; set; }
    public bool IsOther { get; set; }
    public ResultDataType DataType { get; set; }
}

public class ListOptionCreateDto
{
    public string Name { get; set; }
    public string Description { get; set; }
    public List<ListOptionItemCreateDto> Items { get; set; }
}

public class ListOptionUpdateDto : ListOptionCreateDto;

public class ListOptionItemCreateDto
{
    public string Label { get; set; }
    public string Value { get; set; }
    public Guid? ParentId { get; set; }
    public bool IsOther { get; set; }
    public ResultDataType DataType { get; set; }
    /// <summary>子项</summary>
    public List<ListOptionItemCreateDto> Children { get; set; }
}

public class GetListOptionRequestDto : PagedAndSortedFilterResultRequestDto;
