/*
 * Checks how QtGridStandard.JqGridParams builds a jqGrid's column names, column model, sum columns
 * and search hints, from the GridOrder type or from a DataTable. It also checks how a user's own
 * or chosen layout, edit settings and the request language change them. Tests start a request
 * through the shared host, often by Login, which stores a session for a new user and begins a
 * request with it. Col and Layout build layout entries that are put straight into the cache before
 * the grid is asked.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Allevik.Framework.Core.StandardLib.WebUI;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.WebUI;
using Allevik.FrameWorkCore.WebUI.UDF;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.WebUI
{
    [Collection("host")]
    public class GridTests
    {
        private readonly HostFixture fixture;

        public GridTests(HostFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Logs a new user in (session hash as the login service writes it) and starts a request.
        /// </summary>
        internal static DTO_LOGIN_USER_INFO Login(HostFixture fixture, string ttid = null, string role = "R1", string language = null, string timeZone = null, string warehouse = null)
        {
            var ssid = Guid.NewGuid().ToString("N");
            var user = new DTO_LOGIN_USER_INFO { UserInfoId = "1", UserID = "U" + ssid, TTID = ttid ?? "T" + ssid, Default_RoleID = role, SHOW_TIME_ZONE = timeZone };
            if (warehouse != null)
            {
                user.ListWmsWareHouses.Add(new DTO_WMS_WAREHOUSE_INFO { WH_ID = warehouse, IS_DEFAULT = "Y" });
            }
            fixture.BeginRequest(HostFixture.StoreLoginSession(ssid, user, TimeSpan.FromMinutes(10)), language);
            return user;
        }

        internal static UdfDisplayForQuery Col(string prop, decimal sort, decimal width = 0, decimal hidden = 0)
        {
            // Layout columns are keyed by GridOrder's short assembly name and a property name, and
            // sort orders them. A width of zero keeps the computed width, as one test below shows.
            return new UdfDisplayForQuery { TypeName = typeof(GridOrder).GetOraModelAssemblyByShort(), PropName = prop, SortID = sort, Width = width, IsHidden = hidden };
        }

        internal static UdfDisplayForQuerySet Layout(DTO_LOGIN_USER_INFO user, int useType, string roles, params UdfDisplayForQuery[] cols)
        {
            // Use type 1 ties the layout to the user's id; other use types carry no user, only the
            // given role ids. The GUID lets a request name the layout.
            return new UdfDisplayForQuerySet { GUID = Guid.NewGuid().ToString("N"), TTID = user.TTID, TYPENAME = typeof(GridOrder).GetOraModelAssemblyByShort(), NAME = "L" + useType, USE_TYPE = useType, USER_ID = useType == 1 ? user.UserID : null, ROLE_IDS = roles, ListUdfQuery = cols.ToList() };
        }

        private static List<string> ColModelNames(string colModel)
        {
            // Pulls each "name" value out of the column model text in order, so tests can compare
            // column order without parsing the whole text.
            return System.Text.RegularExpressions.Regex.Matches(colModel, "\"name\":\"([^\"]+)\"").Select(m => m.Groups[1].Value).ToList();
        }

        [Fact]
        public void ColumnNames_FollowTheDtoAttributes()
        {
            fixture.BeginRequest();
            var grid = new QtGridStandard.JqGridParams { T = typeof(GridOrder) };
            // OrderNo's header is its resource key, and Extra gets no column. Without hidden
            // columns, Secret is left out.
            Assert.Equal(new[] { "WebUiGridOrderNo", "Qty", "CreatedDate", "Secret", "Status", "Remark" }, grid.GetColNameList(typeof(GridOrder)));
            Assert.Equal(new[] { "WebUiGridOrderNo", "Qty", "CreatedDate", "Status", "Remark" }, grid.GetColNameList(typeof(GridOrder), false));
            // Only Qty is summed; CreatedDate and Status are the columns GetHackSearchColumns
            // lists.
            Assert.Equal("Qty", grid.GetSumModel());
            Assert.Equal("CreatedDate,Status", grid.GetHackSearchColumns());
        }

        [Fact]
        public void ColumnModel_FromDtoType_CarriesWidthAlignSearchAndFormatter()
        {
            fixture.BeginRequest();
            var grid = new QtGridStandard.JqGridParams { T = typeof(GridOrder) };
            var cells = grid.GetColModelByUdf(typeof(GridOrder), true).ToDictionary(c => c.Name, c => c.CModel);
            Assert.DoesNotContain("Extra", cells.Keys);
            Assert.Equal(90m, cells["OrderNo"].width);
            Assert.Equal(160m, cells["Remark"].width);
            Assert.Equal("right", cells["Qty"].align);
            Assert.True(cells["Secret"].hidden);
            Assert.Equal("select", cells["Status"].stype);
            // The date column's search options mark it as datetime, and Remark gets a maximum
            // input length of 15.
            Assert.Contains("ctype:'datetime'", cells["CreatedDate"].searchoptions);
            Assert.Equal("{maxlength:15}", cells["Remark"].editoptions);

            string colModel = grid.GetColModel(typeof(GridOrder));
            Assert.Equal(new[] { "OrderNo", "Qty", "CreatedDate", "Secret", "Status", "Remark" }, ColModelNames(colModel));
            // The serialized model uses the HTML-encoding cell formatter and a multi-select search
            // for Status. The long negative check asserts that one exact rendering of Remark, with
            // the full text search options directly before a formatter, is absent.
            Assert.Contains("\"formatter\":Allevik.GridCellHtmlEncode", colModel);
            Assert.Contains("searchoptions:{sopt: ['eq', 'ne'],value: '',attr: { multiple: 'multiple', size: 3 },dataInit: Allevik.dataInitMultiselect}", colModel);
            Assert.DoesNotContain("\"name\":\"Remark\",\"index\":\"Remark\",\"width\":160.0,\"sortable\":true,\"frozen\":false,searchoptions:{sopt:['cn', 'eq', 'ne', 'bw', 'ew', 'in', 'ni', 'nc', 'mcn','null','emp']},\"formatter", colModel);
        }

        [Fact]
        public void ColumnModel_FromDataTable_DefaultsCreatedDateAndSumsNumbers()
        {
            fixture.BeginRequest();
            var table = new DataTable();
            table.Columns.Add("NAME", typeof(string));
            table.Columns.Add("AMOUNT", typeof(decimal));
            table.Columns.Add("ORDER_STATUS", typeof(int));
            table.Columns.Add("CREATED_DATE", typeof(DateTime));
            var grid = new QtGridStandard.JqGridParams { T_Table = table };
            // The converter is matched by table and column name: ORDER plus STATUS covers the
            // ORDER_STATUS column, in any letter case, as GetConvertColumn shows below.
            var convert = new List<QtGridStandard.ConvertParams> { new QtGridStandard.ConvertParams { TableName = "ORDER", ColumnName = "STATUS", ConvertClass = typeof(TestStatusConvert).AssemblyQualifiedName, ConvertParam = "status" } };

            string colModel = grid.GetColModel(table, convert);
            Assert.Equal(new[] { "NAME", "AMOUNT", "ORDER_STATUS", "CREATED_DATE" }, ColModelNames(colModel));
            // A CREATED_DATE column gets a default search starting three months back. It is
            // written as a two-digit year, unpadded month and day at 00:00, followed by ~*.
            DateTime from = DateTime.Now.AddMonths(-3);
            Assert.Contains($"defaultValue:'{from.Year.ToString().Substring(2)}/{from.Month}/{from.Day} 00:00~*'", colModel);
            // Cuts out the text between the AMOUNT name and the next name, so the right alignment
            // is checked on that column alone.
            Assert.Contains("\"align\":\"right\"", colModel.Split("\"name\":\"AMOUNT\"")[1].Split("\"name\"")[0]);
            Assert.Equal("AMOUNT", grid.GetSumModel());
            Assert.Equal("[\"NAME\",\"AMOUNT\",\"ORDER_STATUS\",\"CREATED_DATE\"]", grid.GetColNames(table));

            grid.T_Table_Converts = convert;
            // The converter maps stored values to display text, 10 to Open; a column without a
            // converter gives null.
            Assert.Equal("Open", grid.GetConvertColumn("order_status")["10"]);
            Assert.Null(grid.GetConvertColumn("NAME"));
        }
            [Fact]
        public void UsersLayout_OrdersHeadersAndModel_AndKeepsComputedWidthForZero()
        {
            var user = Login(fixture);
            // A user layout with Qty at width 120, OrderNo at width 0, and Extra. Layout columns
            // come first in sort order and the rest follow in DTO order. Extra, normally absent,
            // appears because the layout names it.
            UdfDisplayForQuerySet.SetUdfQueryInCache(new List<UdfDisplayForQuerySet> { Layout(user, 1, null, Col("Qty", 1, 120), Col("OrderNo", 2, 0), Col("Extra", 3)) });
            var grid = new QtGridStandard.JqGridParams { T = typeof(GridOrder) };
            Assert.Equal(new[] { "Qty", "WebUiGridOrderNo", "Extra", "CreatedDate", "Secret", "Status", "Remark" }, grid.GetColNameList(typeof(GridOrder)));
            var cells = grid.GetColModelByUdf(typeof(GridOrder), true);
            Assert.Equal(new[] { "Qty", "OrderNo", "Extra", "CreatedDate", "Secret", "Status", "Remark" }, cells.Select(c => c.Name));
            Assert.Equal(120m, cells[0].CModel.width);
            // OrderNo's width 0 keeps its computed 90 rather than setting zero.
            Assert.Equal(90m, cells[1].CModel.width);
        }

        [Fact]
        public void ChosenLayout_GivesHeadersAndModelOfTheSameColumns_AndSumsUdfNumbers()
        {
            var user = Login(fixture);
            var chosen = Layout(user, 2, "R9", Col("Remark", 1), Col("OrderNo", 2));
            // Two layouts are cached: the user's own one with Extra, and a role layout for R9
            // although the user has R1. The request parameter picks the second, so Extra does not
            // appear.
            UdfDisplayForQuerySet.SetUdfQueryInCache(new List<UdfDisplayForQuerySet> { Layout(user, 1, null, Col("Extra", 1)), chosen });
            // An edit setting for role R1 marks Remark as a number, so Remark joins Qty in the sum
            // list and is right-aligned.
            UdfDisplayForEditSet.SetUdfEditInCache(new List<UdfDisplayForEditSet> { new UdfDisplayForEditSet { GUID = Guid.NewGuid().ToString("N"), TTID = user.TTID, TYPENAME = typeof(GridOrder).GetOraModelAssemblyByShort(), ROLE_IDS = "R1", ListUdfEdit = new List<UdfDisplayForEdit> { new UdfDisplayForEdit { PropName = "Remark", DisplayType = "Number" } } } });
            // The page sends the chosen layout as a request parameter.
            var accessor = fixture.App.Services.GetRequiredService<IHttpContextAccessor>();
            // Sets the accessor's context by hand so the query string carries the chosen layout's
            // GUID; the finally block clears it so later tests are unaffected.
            accessor.HttpContext = new DefaultHttpContext { Request = { QueryString = new QueryString("?" + QtUdfDisplayForqueryStandard.udfDisplayForqueryGuidParam + "=" + chosen.GUID) } };
            try
            {
                var grid = new QtGridStandard.JqGridParams { T = typeof(GridOrder) };
                Assert.Equal("Qty,Remark", grid.GetSumModel());
                // The chosen layout moves Remark and OrderNo to the front, and the DTO's other
                // columns follow without Extra.
                Assert.Equal(new[] { "Remark", "WebUiGridOrderNo", "Qty", "CreatedDate", "Secret", "Status" }, grid.GetColNameList(typeof(GridOrder)));
                Assert.Equal(new[] { "Remark", "OrderNo", "Qty", "CreatedDate", "Secret", "Status" }, ColModelNames(grid.GetColModel(typeof(GridOrder))));
                Assert.Equal("right", grid.GetColModelByUdf(typeof(GridOrder), true)[0].CModel.align);
            }
            finally
            {
                accessor.HttpContext = null;
            }
        }

        [Fact]
        public void Headers_AreInTheUsersLanguage()
        {
            var block = new Allevik.Framework.Core.StandardLib.Resource.ResourceBlock();
            // One en-us resource maps the OrderNo header key to English text. It is loaded into
            // the shared resource store before the requests below.
            block["en-us"] = new Dictionary<Allevik.Framework.Core.StandardLib.Resource.ModuleKey, IDictionary<string, string>> { [new Allevik.Framework.Core.StandardLib.Resource.ModuleKey()] = new Dictionary<string, string> { ["WebUiGridOrderNo"] = "Order No" } };
            ((Allevik.Framework.Core.StandardLib.Resource.TextResourceManager)fixture.App.Services.GetService(typeof(Allevik.Framework.Core.StandardLib.Resource.TextResourceManager))).LoadSysResourceToRedisAsync(() => block, true).GetAwaiter().GetResult();
            var grid = new QtGridStandard.JqGridParams { T = typeof(GridOrder) };
            fixture.BeginRequest(null, "en-US");
            // An en-US request gets the translated header. A zh-cn request, with no entry loaded
            // here, gets the key itself.
            Assert.StartsWith("[\"Order No\",\"Qty\"", grid.GetColNames(typeof(GridOrder)));
            fixture.BeginRequest(null, "zh-cn");
            Assert.Equal("WebUiGridOrderNo", grid.GetColNameList(typeof(GridOrder))[0]);
            // A TranslateMap entry replaces the property's header key; with no text found for the
            // new key, it is shown as is.
            grid.TranslateMap["OrderNo"] = "WebUiNoSuchText";
            Assert.Equal("WebUiNoSuchText", grid.GetColNameList(typeof(GridOrder))[0]);
        }
    }
}
