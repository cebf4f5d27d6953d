/*
 * Tests for the UDF caches that hold per-tenant query layouts, edit layouts, menu button orders
 * and system formats, driven through their static set, get and clear methods. Each test logs in
 * through GridTests helpers and fills a cache for that tenant. It then logs in again with other
 * roles, warehouses or tenants to see which entry is chosen. A query layout that has been read
 * stays with the login even after the tenant cache is cleared, and an empty tenant cache is
 * refilled through TestUdfFallbackProvider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Allevik.FrameWorkCore.Cache;
using Allevik.FrameWorkCore.WebUI;
using Allevik.FrameWorkCore.WebUI.UDF;
using Xunit;
using static Allevik.FrameWorkCore.Tests.WebUI.GridTests;

namespace Allevik.FrameWorkCore.Tests.WebUI
{
    [Collection("host")]
    public class UdfStoreTests
    {
        private readonly HostFixture fixture;

        /// <summary>
        /// Cache key for GridOrder, used by every layout call in these tests.
        /// </summary>
        private static readonly string TypeName = typeof(GridOrder).GetOraModelAssemblyByShort();

        public UdfStoreTests(HostFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Reduces layouts to column names so that order and membership can be compared directly.
        /// </summary>
        private static List<string> Props(List<UdfDisplayForQuery> list) => list.Select(a => a.PropName).ToList();

        [Fact]
        public void QueryLayout_PrivateThenRoleThenPublic_WithHiddenColumnsAdded()
        {
            var owner = Login(fixture);
            UdfDisplayForQuerySet.SetUdfQueryInCache(new List<UdfDisplayForQuerySet>
            {
                Layout(owner, 2, "*", Col("OrderNo", 1), Col("Qty", 2), Col("Extra", 3, hidden: 1)),
                Layout(owner, 2, "R0,R1", Col("Qty", 1), Col("OrderNo", 2), Col("Remark", 3, hidden: 1)),
                Layout(owner, 1, null, Col("Status", 1), Col("Qty", 2)),
            });
            // The type-1 layout wins and its columns come first. Hidden columns from the other
            // layouts follow: Remark from the role layout comes before Extra from the public one,
            // even though the public layout is listed first.
            Assert.Equal(new[] { "Status", "Qty", "Remark", "Extra" }, Props(UdfDisplayForQuerySet.GetUdfQueryInCache(TypeName)));

            // Logged in again under the same tenant with role R1, the type-1 layout no longer
            // applies. The "R0,R1" layout matches instead, again followed by the hidden columns.
            Login(fixture, owner.TTID, "R1");
            Assert.Equal(new[] { "Qty", "OrderNo", "Remark", "Extra" }, Props(UdfDisplayForQuerySet.GetUdfQueryInCache(TypeName)));

            // "R10" does not match "R0,R1" even though it starts with "R1", so role ids compare
            // whole. Only the public layout and its hidden Extra remain.
            Login(fixture, owner.TTID, "R10");
            Assert.Equal(new[] { "OrderNo", "Qty", "Extra" }, Props(UdfDisplayForQuerySet.GetUdfQueryInCache(TypeName)));

            // A fresh request with no login gets no layout.
            fixture.BeginRequest();
            Assert.Empty(UdfDisplayForQuerySet.GetUdfQueryInCache(TypeName));
        }

        [Fact]
        public void QueryLayout_ByGuid_AndQuickSelectLeavesItOut()
        {
            var user = Login(fixture);
            var chosen = Layout(user, 2, "R9", Col("Remark", 1));
            var mine = Layout(user, 1, null, Col("Qty", 1));
            UdfDisplayForQuerySet.SetUdfQueryInCache(new List<UdfDisplayForQuerySet> { chosen, mine });
            // A lookup by GUID returns the R9 layout even though the user was not given that role.
            Assert.Equal(new[] { "Remark" }, Props(UdfDisplayForQuerySet.GetUdfQueryInCache(TypeName, chosen.GUID)));
            // The quick-select list leaves out the layout named by the GUID and keeps the rest.
            Assert.Equal(new[] { mine.GUID }, UdfDisplayForQuerySet.GetQuickSelectUdfQuerySetsInCache(TypeName, chosen.GUID).Select(a => a.GUID));
            // The number filters the sets down to the type-1 layout only.
            Assert.Single(UdfDisplayForQuerySet.GetUdfQuerySetsInCache(TypeName, 1));
        }

        [Fact]
        public void QueryLayout_IsCopiedToTheSession_AndClearedFromTheCache()
        {
            var user = Login(fixture);
            UdfDisplayForQuerySet.SetUdfQueryInCache(new List<UdfDisplayForQuerySet> { Layout(user, 1, null, Col("Qty", 1)) });
            Assert.Equal(new[] { "Qty" }, Props(UdfDisplayForQuerySet.GetUdfQueryInCache(TypeName)));
            // Clearing removes the tenant's sets, but the layout already read stays for this
            // login.
            UdfDisplayForQuerySet.ClearUdfQueryInCache(user.TTID, TypeName);
            Assert.Empty(UdfDisplayForQuerySet.GetUdfQuerySetsInCache(TypeName));
            Assert.Equal(new[] { "Qty" }, Props(UdfDisplayForQuerySet.GetUdfQueryInCache(TypeName)));

            // A new login sees neither. The fallback provider has no Layouts entry for this
            // tenant, so nothing is refilled.
            Login(fixture, user.TTID);
            Assert.Empty(UdfDisplayForQuerySet.GetUdfQueryInCache(TypeName));
        }

        [Fact]
        public void EmptyQueryCache_IsRefilledOnceByTheProvider_UnderTheLock()
        {
            var user = Login(fixture);
            // Seeds what the fallback provider writes back when this tenant's cache is found
            // empty.
            TestUdfFallbackProvider.Layouts[user.TTID] = new List<UdfDisplayForQuerySet> { Layout(user, 1, null, Col("OrderNo", 1)) };
            Assert.Equal(new[] { "OrderNo" }, Props(UdfDisplayForQuerySet.GetUdfQueryInCache(TypeName)));
            Assert.Equal(1, TestUdfFallbackProvider.Calls[user.TTID]);
            // The provider found the refill lock already taken, so it ran while that lock was
            // held.
            Assert.True(TestUdfFallbackProvider.LockHeld[user.TTID]);

            var other = Login(fixture);
            Assert.Empty(UdfDisplayForQuerySet.GetUdfQueryInCache(TypeName));
            // A second miss, even by an unknown GUID, does not call the provider again for this
            // tenant.
            Assert.Empty(UdfDisplayForQuerySet.GetUdfQueryInCache(TypeName, Guid.NewGuid().ToString("N")));
            Assert.Equal(1, TestUdfFallbackProvider.Calls[other.TTID]);
        }

        [Fact]
        public void EditLayout_MatchesRoleAndWholeWarehouseId()
        {
            var user = Login(fixture);
            var w10 = new UdfDisplayForEditSet { GUID = Guid.NewGuid().ToString("N"), TTID = user.TTID, TYPENAME = TypeName, ROLE_IDS = "R1", WH_IDS = "W10" };
            var w1 = new UdfDisplayForEditSet { GUID = Guid.NewGuid().ToString("N"), TTID = user.TTID, TYPENAME = TypeName, ROLE_IDS = "R1", WH_IDS = "W2,W1" };
            var pub = new UdfDisplayForEditSet { GUID = Guid.NewGuid().ToString("N"), TTID = user.TTID, TYPENAME = TypeName, ROLE_IDS = "*" };
            UdfDisplayForEditSet.SetUdfEditInCache(new List<UdfDisplayForEditSet> { w10, w1, pub });

            // "W1" matches the whole id inside "W2,W1", not the prefix of "W10".
            Login(fixture, user.TTID, warehouse: "W1");
            Assert.Equal(w1.GUID, UdfDisplayForEditSet.GetUdfEditSetInCache(TypeName).GUID);

            // No R1 layout applies to role R7, so the public one is chosen, yet a lookup by GUID
            // still returns the W10 layout.
            Login(fixture, user.TTID, "R7");
            Assert.Equal(pub.GUID, UdfDisplayForEditSet.GetUdfEditSetInCache(TypeName).GUID);
            Assert.Equal(w10.GUID, UdfDisplayForEditSet.GetUdfEditSetInCache(TypeName, w10.GUID).GUID);

            UdfDisplayForEditSet.ClearUdfEditInCache(user.TTID, TypeName);
            // After a clear, a lookup without a GUID yields an object whose GUID is null rather
            // than null itself, while a lookup by GUID yields null.
            Assert.Null(UdfDisplayForEditSet.GetUdfEditSetInCache(TypeName).GUID);
            Assert.Null(UdfDisplayForEditSet.GetUdfEditSetInCache(TypeName, w10.GUID));
        }

        [Fact]
        public void MenuButtons_UserOrderFirst_ThenTenantOrder()
        {
            var user = Login(fixture);
            // Writes the tenant-level order directly under the key "{TTID}_S1_G1" with a
            // five-minute expiry. The user-level list set below takes precedence over it.
            CacheManager.GetCache().Set($"{user.TTID}_S1_G1", new List<MenuButtonSort> { new MenuButtonSort { Name = "tenant" } }, DateTime.Now.AddMinutes(5));
            Assert.Equal("tenant", MenuButtonSet.GetMenuButtonCache("S1", "G1").Single().Name);
            MenuButtonSet.SetMenuButtonCache("S1", "G1", new List<MenuButtonSort> { new MenuButtonSort { Name = "mine", NewSort = 2 } });
            Assert.Equal("mine", MenuButtonSet.GetMenuButtonCache("S1", "G1").Single().Name);
            // A group with no entry gives null rather than an empty list.
            Assert.Null(MenuButtonSet.GetMenuButtonCache("S1", "G2"));

            fixture.BeginRequest();
            // In a fresh request, an empty list reads back as null.
            MenuButtonSet.SetMenuButtonCache("S1", "G1", new List<MenuButtonSort>());
            Assert.Null(MenuButtonSet.GetMenuButtonCache("S1", "G1"));
        }

        [Fact]
        public void SysFormat_PerTenant_AndAMissIsRememberedForTheRequest()
        {
            var user = Login(fixture);
            Assert.Null(UdfSysFormatSet.GetUdfSysFormatCache("S1", "AMT"));
            UdfSysFormatSet.SetUdfSysFormatInCache(user.TTID, new Sys_FormatModel { SYS_ID = "S1", FORMAT_COLUMN_NAME = "AMT", COL_FORMAT = "2" });
            // The miss from the first read is remembered for the request, so the new value is not
            // seen yet.
            Assert.Null(UdfSysFormatSet.GetUdfSysFormatCache("S1", "AMT"));

            Login(fixture, user.TTID);
            // A new login for the same tenant reads the value; a login for another tenant does
            // not.
            Assert.Equal("2", UdfSysFormatSet.GetUdfSysFormatCache("S1", "AMT").COL_FORMAT);
            Login(fixture);
            Assert.Null(UdfSysFormatSet.GetUdfSysFormatCache("S1", "AMT"));

            // After clearing, even a new login for the tenant gets null.
            UdfSysFormatSet.ClearUdfSysFormatInCache(user.TTID, "S1", "AMT");
            Login(fixture, user.TTID);
            Assert.Null(UdfSysFormatSet.GetUdfSysFormatCache("S1", "AMT"));
        }
    }
}
