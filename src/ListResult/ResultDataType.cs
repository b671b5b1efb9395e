/*
 * Lists the result data types of a list item, with a helper that tells whether a type takes its
 * values from a list option.
 */
namespace Jalrinix.WorkList.ListResult;

/// <summary>
/// 清单项结果的数据类型
/// </summary>
public enum ResultDataType
{
    Text,
    Number,
    Date,
    Boolean,
    SingleSelect,
    MultiSelect
}

public static class ResultDataTypeExtensions
{
    /// <summary>
    /// 是否需要从列表选项中选取
    /// </summary>
    public static bool NeedListOptionData(this ResultDataType type)
    {
        // True only for SingleSelect and MultiSelect. The other four types need no list option.
        return type is ResultDataType.SingleSelect or ResultDataType.MultiSelect;
    }
}
