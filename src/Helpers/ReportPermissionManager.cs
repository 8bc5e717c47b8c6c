/*
 * Holds the current user's report roles in static state shared across the app, turns role ID
 * strings into the enum, and answers whether any of the given roles is held, also as a WPF
 * Visibility. It also maps roles to the report status codes they may work with.
 * ReportInfoViewModel fills CurrentPermission from the permission DAO and sends the status codes
 * with its report query.
 */
using System.Collections.Generic;
using System.Windows;

namespace NovelReport.Helpers
{
    /// <summary>
    /// The values are the numeric IDs parsed from permission strings, so they must match the stored
    /// IDs.
    /// </summary>
    public enum ReportPermission
    {
        /// <summary>
        /// 报告医生
        /// </summary>
        Writer = 3,
        /// <summary>
        /// 审核医生一审
        /// </summary>
        Audit1 = 4,
        /// <summary>
        /// 审核医生二审
        /// </summary>
        Audit2 = 5
    }

    public class ReportPermissionManager
    {
        /// <summary>
        /// Starts empty, so every check fails until a role list is assigned; it is replaced
        /// wholesale, not merged.
        /// </summary>
        public static List<ReportPermission> CurrentPermission { get; set; } = new List<ReportPermission>();

        public static int AuditLevel { get; set; }

        /// <summary>
        /// 判断当前用户是否具有权限
        /// </summary>
        public static bool HasPermission(ReportPermission permissionIds)
        {
            return CurrentPermission.Contains(permissionIds);
        }

        /// <summary>
        /// Checks every role without stopping early; returns true if at least one is held and false
        /// for an empty sequence.
        /// </summary>
        public static bool HasPermission(IEnumerable<ReportPermission> permissionIds)
        {
            bool result = false;
            foreach (var item in permissionIds)
            {
                result |= HasPermission(item);
            }
            return result;
        }

        /// <summary>
        /// 判断当前界面元素是否应该显示
        /// </summary>
        public static Visibility HasPermissionVisibility(params ReportPermission[] permissionIds)
        {
            // With no arguments the element is collapsed.
            return HasPermission(permissionIds) ? Visibility.Visible : Visibility.Collapsed;
        }

        public static Visibility HasPermissionVisibility(ReportPermission permissionIds)
        {
            return HasPermission(permissionIds) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// 解析权限
        /// </summary>
        public static List<ReportPermission> Permission(IEnumerable<string> permissionIds)
        {
            List<ReportPermission> result = new List<ReportPermission>();
            foreach (var item in permissionIds)
            {
                // int.Parse throws on non-numeric text; any integer is cast even if it names no
                // member, e.g. "7" yields a value that maps to no status codes.
                result.Add((ReportPermission)int.Parse(item));
            }
            return result;
        }

        /// <summary>
        /// 解析权限状态
        /// </summary>
        public static List<int> PermissionStatus(IEnumerable<ReportPermission> permissionIds)
        {
            // Lists are concatenated with duplicates kept: Writer plus Audit1 gives 0, 10, 20, 20,
            // 30.
            List<int> result = new List<int>();
            foreach (var item in permissionIds)
            {
                result.AddRange(PermissionStatus(item));
            }
            return result;
        }
        /// <summary>
        /// 解析权限状态
        /// </summary>
        public static List<int> PermissionStatus(IEnumerable<string> permissionIds)
        {
            List<int> result = new List<int>();
            foreach (var item in permissionIds)
            {
                result.AddRange(PermissionStatus((ReportPermission)int.Parse(item)));
            }
            return result;
        }

        /// <summary>
        /// 解析权限状态
        /// </summary>
        private static List<int> PermissionStatus(ReportPermission permission)
        {
            List<int> result = new List<int>();
            switch (permission)
            {
                case ReportPermission.Writer:
                    result.AddRange(new int[] { 0, 10, 20 });
                    break;
                case ReportPermission.Audit1:
                    result.AddRange(new int[] { 20, 30 });
                    break;
                case ReportPermission.Audit2:
                    result.AddRange(new int[] { 30, 40 });
                    break;
                // Unknown values contribute nothing, so a user holding only such values gets an
                // empty status list.
                default:
                    break;
            }
            return result;
        }
    }
}
