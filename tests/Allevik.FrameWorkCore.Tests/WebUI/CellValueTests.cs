/*
 * Checks QtGridStandard.GetCellValue, which turns one GridOrder row into the grid's string cells.
 * It covers HTML encoding of the order number, number and date formatting, status display, and
 * hidden columns. It also covers a user's saved layout with a masked protected column and the
 * user's time zone, and tenant column formats. Login, Col and Layout come from GridTests.
 */
using System;
using System.Collections.Generic;
using Allevik.Framework.Core.StandardLib.WebUI;
using Allevik.FrameWorkCore.Utility;
using Allevik.FrameWorkCore.WebUI.UDF;
using Xunit;
using static Allevik.FrameWorkCore.Tests.WebUI.GridTests;

namespace Allevik.FrameWorkCore.Tests.WebUI
{
    [Collection("host")]
    public class CellValueTests
    {
        private readonly HostFixture fixture;

        private static readonly DateTime Created = new DateTime(2026, 1, 2, 3, 4, 5);

        public CellValueTests(HostFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// The default order number holds markup to show the encoding. Remark's markup is expected
        /// back unchanged, so only some columns are encoded.
        /// </summary>
        private static GridOrder Row(string orderNo = "A<script>x</script>") => new GridOrder { OrderNo = orderNo, Qty = 12.5m, CreatedDate = Created, Secret = "s", Extra = "e", Status = "10", Remark = "<b>r</b>" };

        private static QtGridCellValueGetter Getter(bool includeHidden = true, string guid = "") => new QtGridCellValueGetter(new QtGridCellValueGetterOptions { ModelType = typeof(GridOrder), IncludeHidden = includeHidden, UdfDisplayForqueryGuid = guid }, null);

        [Fact]
        public void RowValues_AreFormattedConvertedAndScriptEncoded()
        {
            fixture.BeginRequest();
            // Status 10 comes out as Open. An empty row gives empty strings everywhere except Qty,
            // which shows 0.
            Assert.Equal(new[] { "A&lt;script&gt;x&lt;/script&gt;", "12.5", "2026-01-02 03:04:05", "s", "Open", "<b>r</b>" }, QtGridStandard.GetCellValue(Getter(), Row(), true));
            Assert.Equal(new[] { "", "0", "", "", "", "" }, QtGridStandard.GetCellValue(Getter(), new GridOrder(), true));
        }

        [Fact]
        public void HiddenColumns_AreDroppedWhenNotIncludedOrNotRendered()
        {
            fixture.BeginRequest();
            // Without hidden columns, Secret drops and six cells become five. With the render flag
            // false it is left out even when hidden columns are included.
            Assert.Equal(5, QtGridStandard.GetCellValue(Getter(false), Row(), true).Length);
            Assert.DoesNotContain("s", QtGridStandard.GetCellValue(Getter(), Row(), false));
        }

        [Fact]
        public void UsersLayout_OrdersMasksProtectedAndShowsTheUsersTimeZone()
        {
            var tokyo = Allevik.Framework.Core.StandardLib.Utility.TimeZoneHelper.FindSystemTimeZoneByAnyId("Asia/Tokyo");
            var user = Login(fixture, timeZone: "Asia/Tokyo");
            var orderNo = Col("OrderNo", 2);
            orderNo.IS_PROTECT_CONTENT = 1;
            // A personal layout, use type 1, puts Status first, then OrderNo, then the hidden
            // Secret. With hidden columns excluded, Secret vanishes and the other columns follow
            // in their usual order.
            UdfDisplayForQuerySet.SetUdfQueryInCache(new List<UdfDisplayForQuerySet> { Layout(user, 1, null, Col("Status", 1), orderNo, Col("Secret", 3, hidden: 1)) });

            // A plain order number lets the masked value be compared with ReplaceWithStar's output
            // directly. The date is converted from local time to the user's zone.
            string[] values = QtGridStandard.GetCellValue(Getter(false), Row("ABCDEFGH"), true);
            Assert.Equal(new[] { "Open", StringUtil.ReplaceWithStar("ABCDEFGH"), "12.5", TimeZoneInfo.ConvertTime(Created, TimeZoneInfo.Local, tokyo).ToString("yyyy-MM-dd HH:mm:ss"), "<b>r</b>" }, values);
            Assert.NotEqual("ABCDEFGH", values[1]);
#pragma warning disable CS0618
            // The obsolete overload taking the model type must give the same cells for the same
            // user.
            Assert.Equal(values, QtGridStandard.GetCellValue(typeof(GridOrder), Row("ABCDEFGH"), true, false));
#pragma warning restore CS0618
        }
            [Fact]
        public void TenantColumnFormats_SetDigitsCommasAndDatePattern()
        {
            var user = Login(fixture);
            UdfSysFormatSet.SetUdfSysFormatInCache(user.TTID, new Sys_FormatModel { SYS_ID = "ALLEVIK", FORMAT_COLUMN_NAME = "Qty", COL_FORMAT = "2", IS_DISPLAY_BY_COMMA_STYLE = true });
            UdfSysFormatSet.SetUdfSysFormatInCache(user.TTID, new Sys_FormatModel { SYS_ID = "ALLEVIK", FORMAT_COLUMN_NAME = "CreatedDate", COL_FORMAT = "yyyy/MM/dd" });
            // A second login with the same tenant starts a new request after the formats are
            // cached.
            Login(fixture, user.TTID);
            var row = Row();
            row.Qty = 1234.5m;
            string[] values = QtGridStandard.GetCellValue(Getter(), row, true);
            // Format 2 with comma style gives two decimals and thousands separators, so 1234.5
            // becomes 1,234.50.
            Assert.Equal("1,234.50", values[1]);
            Assert.Equal("2026/01/02", values[2]);
        }
    }
}
