/*
 * Tests for the WebUI value converters and HTML snippets, all run against the shared host fixture.
 * They check four things: that converters resolve by their derived interface, that language
 * attributes translate values, that status-bar dates follow the logged-in user's time zone for the
 * current request only, and that snippet templates get their placeholders filled and stay
 * well-formed.
 */
using System;
using System.Reflection;
using System.Text.RegularExpressions;
using Allevik.Framework.Core.StandardLib.WebUI;
using Allevik.Framework.Core.StandardLib.WebUI.AttributeTool;
using Allevik.FrameWorkCore.WebUI.AttributeTool;
using Xunit;
using static Allevik.FrameWorkCore.Tests.WebUI.GridTests;

namespace Allevik.FrameWorkCore.Tests.WebUI
{
    /// <summary>
    /// A row whose Name is translated through the attribute below, using the key and field also
    /// passed to the static overload.
    /// </summary>
    public class LanguageRow
    {
        [ConvertLanguageValue(typeof(ITestContentLanguage), "R1_F1_M", "Field")]
        public string Name { get; set; }
    }

    [Collection("host")]
    public class ConverterAndSnippetTests
    {
        private readonly HostFixture fixture;

        public ConverterAndSnippetTests(HostFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void StartRegisters_Implementations_ByTheirDerivedInterface()
        {
            // Resolving by the derived interface or by the concrete type gives the same
            // implementation, but the shared base interfaces resolve to nothing.
            Assert.IsType<TestStatusConvert>(ConvertValueRegister.ResolveConvertValue<ITestStatusConvert>());
            Assert.IsType<TestStatusConvert>(ConvertValueRegister.ResolveConvertValue(typeof(TestStatusConvert)));
            Assert.Null(ConvertValueRegister.ResolveConvertValue(typeof(IConvertValue)));
            Assert.Null(ConvertValueRegister.ResolveConvertValue<IMaskValue>());

            var attr = new ConvertValueAttribute(typeof(ITestStatusConvert), "status");
            // Key "90" maps to "Closed", while an unmapped key like "55" comes back unchanged.
            Assert.Equal("Closed", attr.GetName("90"));
            Assert.Equal("55", attr.GetName("55"));
            // A field name the converter does not know yields an empty dictionary, not null.
            Assert.Empty(new ConvertValueAttribute(typeof(ITestStatusConvert), "other").GetKeyNameDictionary());
        }

        [Fact]
        public void LanguageAttribute_TranslatesTheValue_OrGivesNull()
        {
            fixture.BeginRequest();
            PropertyInfo pi = typeof(LanguageRow).GetProperty("Name");
            var attr = pi.GetCustomAttribute<ConvertLanguageValueAttribute>();
            // "AMT" translates to "Amount", but an unknown value or a blank one gives null.
            Assert.Equal("Amount", attr.GetDisplayName(pi, new LanguageRow { Name = "AMT" }));
            Assert.Null(attr.GetDisplayName(pi, new LanguageRow { Name = "QTY" }));
            Assert.Null(attr.GetDisplayName(pi, new LanguageRow { Name = " " }));
            // The static overload with the same key, field and value returns null, unlike the
            // property-based call above.
            Assert.Null(ConvertLanguageValueAttribute.GetDisplayName("R1_F1_M", "Field", "AMT"));
        }

        [Fact]
        public void StatusBars_ShowTheStrongDateInTheUsersTimeZone()
        {
            var tokyo = Allevik.Framework.Core.StandardLib.Utility.TimeZoneHelper.FindSystemTimeZoneByAnyId("Asia/Tokyo");
            var at = new DateTime(2026, 1, 2, 10, 0, 0);
            Login(fixture, timeZone: "Asia/Tokyo");
            var strong = ConvertValueRegister.ResolveConvertValue<ITestStrongStatus>().GetStrongStatusBarParas("Shipped")[0];
            // The expected date is 10:00 local converted to Tokyo, so the assertion holds on any
            // machine time zone.
            Assert.Equal(TimeZoneInfo.ConvertTime(at, TimeZoneInfo.Local, tokyo).ToString("yyyy-MM-dd HH:mm:ss"), strong.date);
            // The start date is not shifted and the end date is empty.
            Assert.Equal("2026-01-02 08:00:00", strong.showstartdate);
            Assert.Equal("", strong.showenddate);
            var plain = ConvertValueRegister.ResolveConvertValue<ITestStatus>().GetStatusBarParas("Open", 1, 2)[0];
            // With arguments 1 and 2, the plain bar's status becomes "Open2" and its date stays
            // unconverted.
            Assert.Equal("Open2", plain.status);
            Assert.Equal("2026-01-02 10:00:00", plain.date);

            // A fresh request without a login shows the strong date unconverted, so the time zone
            // applies only to the request that logged in.
            fixture.BeginRequest();
            Assert.Equal("2026-01-02 10:00:00", ConvertValueRegister.ResolveConvertValue<ITestStrongStatus>().GetStrongStatusBarParas("Shipped")[0].date);
        }

        [Fact]
        public void Snippets_FillTheirScriptTokens_AndTheTipMarkupIsWellFormed()
        {
            string html = QtMpSelectStandard.GetHtml(new MpSelectParams { GridID = "g1" });
            // GetHtml swaps the $JsSelect$ token for a call carrying the grid id.
            Assert.Contains("onclick= \"Allevik.MultiPageSelect('g1')\"", html);
            Assert.DoesNotContain("$JsSelect$", html);
            Assert.Contains("list-style-type:decimal", html);
            string script = QtMpSelectStandard.CreateScript("g1");
            Assert.Contains("$( '#QtMpTipSelectg1' )", script);
            Assert.DoesNotContain("$GridID$", script);
            // The raw tip template keeps its $GridID$ tokens for CreateScript to fill. The checks
            // require every name attribute to be quoted and every opening div to be closed.
            Assert.DoesNotContain("< div", QtMpSelectStandard.htmlTipSelect);
            Assert.Contains("name='btnMpTipSelectCancel$GridID$' onclick= \"$( '#QtMpTipSelect$GridID$' ).dialog( 'close' )\"", QtMpSelectStandard.htmlTipSelect);
            Assert.DoesNotMatch("name=[^'\"]", QtMpSelectStandard.htmlTipSelect);
            Assert.Equal(Regex.Matches(QtMpSelectStandard.htmlTipSelect, "<div").Count, Regex.Matches(QtMpSelectStandard.htmlTipSelect, "</div>").Count);

            string udf = QtUdfDisplayForqueryStandard.GetHtml(new UdfDisplayForqueryParams { GridID = "g2" });
            Assert.Contains("onclick= \"Allevik.UdfDisplayForqueryConfirm('g2')\"", udf);
            Assert.DoesNotContain("$JsUdfDisplayForqueryConfirm$", udf);
            // The UDF snippet fills its confirm call but leaves the $dropDownList$ token in place.
            Assert.Contains("$dropDownList$", udf);
        }
    }
}
