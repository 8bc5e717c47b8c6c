/*
 * Checks how ReportPermissionManager turns role ID strings into permissions and report statuses.
 * The IDs "3", "4" and "5" parse to Writer, Audit1 and Audit2, a non-numeric ID throws, and each
 * role maps to the statuses it may handle, with the unknown role "9" mapping to none.
 * HasPermission on a list is true when any one of the listed permissions is held.
 */
using NovelReport.Helpers;
using System;
using System.Collections.Generic;
using Xunit;

namespace NovelReport.Tests
{
    public class ReportPermissionManagerTests
    {
        [Fact]
        public void PermissionParsesRoleIdsAndRejectsNonNumericOnes()
        {
            Assert.Equal(new List<ReportPermission> { ReportPermission.Writer, ReportPermission.Audit1, ReportPermission.Audit2 },
                ReportPermissionManager.Permission(new[] { "3", "4", "5" }));
            Assert.Throws<FormatException>(() => ReportPermissionManager.Permission(new[] { "writer" }));
        }

        [Theory]
        [InlineData("3", new[] { 0, 10, 20 })]
        [InlineData("4", new[] { 20, 30 })]
        [InlineData("5", new[] { 30, 40 })]
        [InlineData("9", new int[0])]
        public void PermissionStatusGivesTheStatusesEachRoleMayHandle(string role, int[] statuses)
        {
            // Both overloads, raw IDs and parsed permissions, must give the same statuses in the
            // same order.
            Assert.Equal(statuses, ReportPermissionManager.PermissionStatus(new[] { role }));
            Assert.Equal(statuses, ReportPermissionManager.PermissionStatus(ReportPermissionManager.Permission(new[] { role })));
        }

        [Fact]
        public void HasPermissionOfAListIsTrueWhenAnyOneIsHeld()
        {
            // CurrentPermission is static state, so this test sets it itself and does not rely on
            // other tests.
            ReportPermissionManager.CurrentPermission = new List<ReportPermission> { ReportPermission.Audit1 };

            Assert.True(ReportPermissionManager.HasPermission(new[] { ReportPermission.Writer, ReportPermission.Audit1 }));
            Assert.False(ReportPermissionManager.HasPermission(new[] { ReportPermission.Writer, ReportPermission.Audit2 }));
            Assert.False(ReportPermissionManager.HasPermission(new ReportPermission[0]));
        }
    }
}
