/*
 * Permission name constants built by concatenating strings. For example, ListDatas.Create is
 * "WorkList.ListDatas.Create". Each nested class has a Default name plus Create, Edit and Delete
 * names below it.
 */
namespace Jalrinix.WorkList.Permissions;

public static class WorkListPermissions
{
    public const string GroupName = "WorkList";

    public static class ListDatas
    {
        /// <summary>
        /// Child names are formed from Default, so renaming it renames every permission below it.
        /// </summary>
        public const string Default = GroupName + ".ListDatas";
        public const string Create = Default + ".Create";
        public const string Edit = Default + ".Edit";
        public const string Delete = Default + ".Delete";
    }

    public static class ListDataItems
    {
        public const string Default = GroupName + ".ListDataItems";
        public const string Create = Default + ".Create";
        public const string Edit = Default + ".Edit";
        public const string Delete = Default + ".Delete";
    }
}
