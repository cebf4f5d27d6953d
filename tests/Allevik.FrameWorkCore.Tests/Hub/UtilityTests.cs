/*
 * Exercises the utility layer. It covers attribute-driven validation and code conversion on the
 * Shipment models declared here, string masking and SQL/XSS scrubbing, check digits, DataTable row
 * expansion, tolerant type conversion, and a JSON post through WebClientEx to the running host's
 * WcfApi endpoint. StatusNames supplies the code-to-name dictionary that the ConvertValue
 * attribute on Shipment.Status refers to. The validation test opens a work context before it runs,
 * and the HTTP test builds its URL from the fixture's base address.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using Allevik.FrameWorkCore.Utility;
using Allevik.FrameWorkCore.WebUI.AttributeTool;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Hub
{
    /// <summary>
    /// Returns the same two pairs whatever parameter it gets; the keys are codes and the values are
    /// display names.
    /// </summary>
    public class StatusNames : IConvertValue
    {
        public Dictionary<string, string> GetConvertDictionary(string param) => new Dictionary<string, string> { { "A", "Active" }, { "C", "Closed" } };
    }

    public class Shipment
    {
        [Required]
        public string OrderNo { get; set; }

        [Required]
        public DateTime ShipDate { get; set; }

        [StringLength(5)]
        public string Code { get; set; }

        /// <summary>
        /// Points Status at StatusNames with the parameter "S", which StatusNames ignores.
        /// </summary>
        [ConvertValue(typeof(StatusNames), "S")]
        public string Status { get; set; }

        [DTOEdit(ValidateIsEmail = true)]
        public string Mail { get; set; }

        /// <summary>
        /// Remark has no attribute, yet the validation test expects markup in it to be rejected, so
        /// content checks also apply to plain string properties.
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// Validation walks into the items of this list and reports their fields with an index
        /// path, such as Lines[0].Sku.
        /// </summary>
        public List<ShipmentLine> Lines { get; set; }
    }

    public class ShipmentLine
    {
        [Required]
        public string Sku { get; set; }
    }

    [Collection("host")]
    public class UtilityTests
    {
        /// <summary>
        /// Kept so the tests can open a work context and reach the host's base address.
        /// </summary>
        private readonly HostFixture fixture;

        public UtilityTests(HostFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void ToValidate_checks_fields_by_their_attributes()
        {
            fixture.BeginRequest();
            var bad = new Shipment { Code = "ABCDEFG", Status = "X", Mail = "bad", Remark = "<script>alert(1)</script>", Lines = new List<ShipmentLine> { new ShipmentLine() } };
            var result = bad.ToValidate();
            Assert.False(result.IsValid);
            // OrderNo and ShipDate are both reported, so a DateTime left at its default counts as
            // missing under Required. The fields are sorted ordinally so the comparison does not
            // depend on the order the validators report them in.
            Assert.Equal(new[] { "Code", "Lines[0].Sku", "Mail", "OrderNo", "Remark", "ShipDate", "Status" }, result.Validators.Select(v => v.Field).OrderBy(f => f, StringComparer.Ordinal));
            Assert.Equal("长度不能超过5个.", result.Validators.Single(v => v.Field == "Code").ErrorMessage);
            // The message lists every allowed code with its name, taken from StatusNames.
            Assert.Equal("'X'不存在,值必须为'A(Active),C(Closed)'等.", result.Validators.Single(v => v.Field == "Status").ErrorMessage);

            // Status may hold several codes separated by commas, and each code must exist.
            var good = new Shipment { OrderNo = "SO1", ShipDate = DateTime.Today, Code = "AB", Status = "A,C", Mail = "a@b.cn", Lines = new List<ShipmentLine> { new ShipmentLine { Sku = "K" } } };
            Assert.True(good.ToValidate().IsValid);
            // Write mode takes display text as well as codes.
            Assert.True(new Shipment { OrderNo = "SO1", ShipDate = DateTime.Today, Status = "Closed" }.ToValidate(false).IsValid);
            // javascript: links and img tags in Remark make the object invalid.
            Assert.False(new Shipment { OrderNo = "SO1", ShipDate = DateTime.Today, Remark = "<a href=\"javascript:alert(1)\">x</a>" }.ToValidate().IsValid);
            Assert.False(new Shipment { OrderNo = "SO1", ShipDate = DateTime.Today, Remark = "<img src=\"evil.js\">" }.ToValidate().IsValid);
            // A DateTimeOffset's static Now/UtcNow are not walked (they recurse without end).
            Assert.True(Tuple.Create(DateTimeOffset.Now).ToValidate().IsValid);
        }

        [Fact]
        public void ToConvertValue_maps_codes_and_names()
        {
            var shipment = new Shipment { Status = "A,C", Lines = new List<ShipmentLine>() };
            // Each comma-separated code is mapped to its name. The false form on the next line
            // maps names back to codes and drops "Nope", which has no match.
            Assert.Equal("Active,Closed", shipment.ToConvertValue<Shipment>().Status);
            Assert.Equal("A", new Shipment { Status = "Active,Nope" }.ToConvertValue<Shipment>(false).Status);
            // A code with no entry in the dictionary is returned unchanged.
            Assert.Equal("Z", new Shipment { Status = "Z" }.ToConvertValue<Shipment>().Status);
            Assert.NotNull(Tuple.Create(DateTimeOffset.Now).ToConvertValue<Tuple<DateTimeOffset>>());
            // ToXml writes a list as one element per item, and each element is named after the
            // property, so a two-item list gives two Item2 elements.
            Assert.Equal(2, ((XElement)Tuple.Create(DateTimeOffset.Now, new List<int> { 1, 2 }).ToXml()).Elements("Item2").Count());
        }

        [Fact]
        public void StringUtil_masks_and_scrubs()
        {
            // For 11 characters the first 2 and the last 3 stay visible. With 2 characters only
            // the first is starred, with 4 characters only the first stays, and null gives a
            // single star.
            Assert.Equal("13******678", StringUtil.ReplaceWithStar("13812345678"));
            Assert.Equal("*b", StringUtil.ReplaceWithStar("ab"));
            Assert.Equal("A***", StringUtil.ReplaceWithStar("Abcd"));
            Assert.Equal("*", StringUtil.ReplaceWithStar(null));
            // A second WHERE at the same level becomes AND. A WHERE inside parentheses belongs to
            // the subquery and is left as it is.
            Assert.Equal("SELECT * FROM t WHERE a=1 AND b=2", StringUtil.ProcessSQL("SELECT * FROM t WHERE a=1 WHERE b=2"));
            Assert.Equal("SELECT * FROM (SELECT * FROM u WHERE x=1) v WHERE a=1", StringUtil.ProcessSQL("SELECT * FROM (SELECT * FROM u WHERE x=1) v WHERE a=1"));
            Assert.Equal("SELECT * FROM (SELECT * FROM u) v WHERE a=1", StringUtil.ProcessSQL("SELECT * FROM (SELECT * FROM u) v WHERE a=1"));
            // The quote and the -- comment marker are removed.
            Assert.Equal("a or 1=1 ", StringUtil.ReplaceSQLInject("a' or 1=1 --"));
            // Keywords are found across tabs and newlines. updated is not flagged, because a
            // keyword inside a longer word does not count.
            Assert.True(Allevik.FrameWorkCore.Utility.Extensions.CheckSql("select 1;DELETE\tFROM t"));
            Assert.True(Allevik.FrameWorkCore.Utility.Extensions.CheckSql("drop\ntable t"));
            Assert.False(Allevik.FrameWorkCore.Utility.Extensions.CheckSql("SELECT updated FROM t"));
            Assert.Equal("&lt;b&gt;", StringUtil.ReplaceXSSInject("<b>"));
            Assert.Equal("ab", StringUtil.ReplaceSpecialCharacter("a@b;"));
            Assert.Equal("ab", StringUtil.FilterEmoji("a\U0001F600b"));
            // A quoted name made of letters, digits and underscores passes; a semicolon fails it.
            Assert.True(StringUtil.IsSqlObjectName("\"T_1\""));
            Assert.False(StringUtil.IsSqlObjectName("a;b"));
            // An empty message means the value is valid: a 6-digit post code passes and a 5-digit
            // one does not.
            Assert.Equal("", StringUtil.GetValidateMessage(CharacterType.PostCode, "123456"));
            Assert.NotEqual("", StringUtil.GetValidateMessage(CharacterType.PostCode, "12345"));
            // When both flags are set, Email is chosen.
            Assert.Equal(CharacterType.Email, StringUtil.GetCharacterType(new DTOEditAttribute { ValidateIsEmail = true, ValidateIsMobile = true }));
        }

        [Fact]
        public void Check_codes_and_row_expansion()
        {
            // Appending the computed digit gives a string that verifies, as in 1234567 plus 0
            // giving 12345670. Changing the last digit fails, and a non-digit throws.
            Assert.Equal("0", "1234567".ComputeCheckCode());
            Assert.Equal("6", "123".ComputeCheckCode());
            Assert.True("12345670".VerifyCheckCode());
            Assert.True("1236".VerifyCheckCode());
            Assert.False("12345671".VerifyCheckCode());
            Assert.Throws<Exception>(() => "12a".VerifyCheckCode());

            var dt = new DataTable();
            dt.Columns.Add("SKU");
            dt.Columns.Add("QTY");
            dt.Rows.Add("A", "2");
            dt.Rows.Add("B", "x");
            // Each row is repeated 3 times and numbered 1 to 3 in EXPAND_ROW_INTERNAL_SEQ, and the
            // result table takes the given name.
            var fixedTimes = dt.ExpandRowsByFixTime(3, "T3");
            Assert.Equal("T3", fixedTimes.TableName);
            Assert.Equal(new[] { 1, 2, 3, 1, 2, 3 }, fixedTimes.Rows.Cast<DataRow>().Select(r => (int)r["EXPAND_ROW_INTERNAL_SEQ"]));
            // Row A has QTY 2 and is repeated twice. Row B has the non-numeric QTY x and is kept
            // once.
            var byQty = dt.ExpandRowsBySpecificColumn("QTY");
            Assert.Equal(new[] { "A", "A", "B" }, byQty.Rows.Cast<DataRow>().Select(r => (string)r["SKU"]));
            dt.PrimaryKey = new[] { dt.Columns["SKU"] };
            // With SKU as the key, the sequence column is added to the primary key, giving 2 key
            // columns, because the copies share their SKU.
            Assert.Equal(2, dt.ExpandRowsByFixTime(2).PrimaryKey.Length);
            // A count of zero throws, and so does a column that does not exist.
            Assert.Throws<Exception>(() => dt.ExpandRowsByFixTime(0));
            Assert.Throws<Exception>(() => dt.ExpandRowsBySpecificColumn("NOPE"));
        }

        [Fact]
        public void DataConver_converts_safely()
        {
            // Values that cannot be parsed give 0, null or the default that is passed in, instead
            // of throwing.
            Assert.Equal(12, DataConver.GetInt("12"));
            Assert.Equal(0, DataConver.GetInt("x"));
            Assert.Null(DataConver.GetDateTime("bad"));
            Assert.Equal(5m, DataConver.TryDecimal("", 5));
            Assert.Equal(7L, DataConver.TryInt64("7"));
            Assert.Equal(new DateTime(2020, 1, 2), DataConver.TryDateTime("x", new DateTime(2020, 1, 2)));

            var dt = new DataTable();
            // TryFixDataTable changes the MySqlDateTime column into a DateTime column with the
            // same date, and leaves the int column unchanged.
            dt.Columns.Add("D", typeof(MySql.Data.Types.MySqlDateTime));
            dt.Columns.Add("N", typeof(int));
            dt.Rows.Add(new MySql.Data.Types.MySqlDateTime(new DateTime(2021, 3, 4)), 9);
            var fixedTable = DataConver.TryFixDataTable(dt);
            Assert.Equal(typeof(DateTime), fixedTable.Columns["D"].DataType);
            Assert.Equal(new DateTime(2021, 3, 4), fixedTable.Rows[0]["D"]);
            Assert.Equal(9, fixedTable.Rows[0]["N"]);
        }

        [Fact]
        public void WebClientEx_posts_to_the_api_endpoint()
        {
            using (var client = new WebClientEx(5000))
            {
                client.Headers["Content-Type"] = "application/json";
                string url = new Uri(fixture.Client.BaseAddress, "WcfApi").ToString();
                // The body names the service interface in c, the method in a and the arguments in
                // p. The reply reports success in s, the result in d and a message in m.
                var ok = JObject.Parse(client.UploadString(url, "{\"c\":\"Allevik.FrameWorkCore.Example.Services.IExampleService\",\"a\":\"GreetAsync\",\"p\":[\"bob\"]}"));
                Assert.True((bool)ok["s"]);
                Assert.Equal("hello bob", (string)ok["d"]);

                var unknown = JObject.Parse(client.UploadString(url, "{\"c\":\"Nope\",\"a\":\"Nothing\",\"p\":[]}"));
                Assert.False((bool)unknown["s"]);
                // For an unknown target, the message contains the class and the action joined by
                // an underscore.
                Assert.Contains("Nope_Nothing", (string)unknown["m"]);
            }
        }
    }
}
