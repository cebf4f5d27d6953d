/*
 * Models and stub converters used by the WebUI tests. GridOrder is the grid DTO whose attributes
 * the tests read, mapped through OraModel to GridOrderTable. Its Status column is tied to
 * TestStatusConvert through ITestStatusConvert. The other stubs return fixed answers for the
 * language, strong-status and status converter interfaces, so tests can assert exact output.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Allevik.Framework.Core.StandardLib.WebUI.AttributeTool;
using Allevik.FrameWorkCore.WebUI.AttributeTool;
using Allevik.FrameWorkCore.WebUI.UDF;
using static Allevik.FrameWorkCore.WebUI.QtBarStandard;

namespace Allevik.FrameWorkCore.Tests.WebUI
{
    public class GridOrderTable
    {
        [StringLength(40)]
        public string OrderNo { get; set; }
    }

    /// <summary>
    /// A grid DTO: attributes give alias, order, sum, hidden and search settings.
    /// </summary>
    [OraModel(typeof(GridOrderTable))]
    public class GridOrder : UdfDTO
    {
        [DTOQuery(Alias = "WebUiGridOrderNo", SortID = 1)]
        public string OrderNo { get; set; }

        [DTOQuery(SortID = 2, IsSum = true)]
        public decimal Qty { get; set; }

        [DTOQuery(SortID = 3)]
        public DateTime? CreatedDate { get; set; }

        [DTOQuery(SortID = 4, IsHidden = true)]
        public string Secret { get; set; }

        [DTOQuery(SortID = 5, IsDisplay = false)]
        public string Extra { get; set; }

        /// <summary>
        /// Status values go through the converter found for ITestStatusConvert, with "status" as
        /// its parameter.
        /// </summary>
        [DTOQuery(SortID = 6)]
        [ConvertValue(typeof(ITestStatusConvert), "status")]
        public string Status { get; set; }

        [DisableHtmlEncodeForQtGrid]
        [StringLength(15)]
        public string Remark { get; set; }
    }

    public interface ITestStatusConvert : IConvertValue
    {
    }

    public class TestStatusConvert : ITestStatusConvert
    {
        public Dictionary<string, string> GetConvertDictionary(string param)
        {
            // Maps "10" to "Open" and "90" to "Closed" only for the "status" parameter; any other
            // parameter gets null.
            return param == "status" ? new Dictionary<string, string> { ["10"] = "Open", ["90"] = "Closed" } : null;
        }
    }

    public interface ITestContentLanguage : IConvertContentLanguage
    {
    }

    public class TestContentLanguage : ITestContentLanguage
    {
        public string GetConvertDictionary(string param)
        {
            // Translates one key and returns every other key unchanged, so an untranslated field
            // shows its key.
            return param == "Field.AMT.R1_F1_M" ? "Amount" : param;
        }
    }

    public interface ITestStrongStatus : IConvertStrongStatus
    {
    }

    public class TestStrongStatus : ITestStrongStatus
    {
        public List<StrongStatusBarPara> GetStrongStatusBarParas(string statusType, params object[] keyValue)
        {
            // Returns one entry that echoes the status type; the key values are ignored.
            return new List<StrongStatusBarPara> { new StrongStatusBarPara { sort = 1, status = statusType, date = "2026-01-02 10:00:00", showstartdate = "2026-01-02 08:00:00" } };
        }
    }

    public interface ITestStatus : IConvertStatus
    {
    }

    public class TestStatus : ITestStatus
    {
        public List<StatusBarPara> GetStatusBarParas(string statusType, params object[] keyValue)
        {
            // Appends the count of key values to the status, so a call for "S" with two keys
            // yields "S2".
            return new List<StatusBarPara> { new StatusBarPara { sort = 1, status = statusType + keyValue.Length, date = "2026-01-02 10:00:00" } };
        }
    }
}
