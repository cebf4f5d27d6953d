/*
 * Collects lists of rows keyed by their element type and writes them to one Excel file with a
 * random path when Save is called. Each AddSheetData call adds an entry to the shared dictionary,
 * which Save passes whole to ExportExcel. Save picks .xls or .xlsx from the current user's cached
 * format and returns the content type, the written path and the caller's name with that extension.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Allevik.Framework;
using Allevik.Framework.Core.StandardLib;
using Allevik.Framework.Core.StandardLib.FileEx;
using Allevik.Framework.Core.StandardLib.InternalIOC;

namespace Aspose.Cells
{
    [Obsolete("这个没啥用处了，只是兼容Aspose.Cells的Workbook,以后别用这个")]
    public class Workbook_Obsolete
    {
        private Dictionary<Type, IEnumerable<object>> value = new Dictionary<Type, IEnumerable<object>>();

        /// <summary>
        /// 由于先过测试
        /// </summary>
        [Obsolete("这个没啥用处了，只是做了一个兼容,以后别用这个")]
        public List<string> Worksheets = new List<string>();

        public void AddSheetData <T>(IEnumerable<T> list)
        { 
            // Dictionary.Add throws on a second list of the same T, so each element type can be
            // added once.
            value.Add(typeof(T),list.Cast<object>());
        }

       public (string ContentType, string FilePath, string FileName) Save(string fileName)
        {
            var WorkContext = AllevikContexts.Context.CurrentWorkContext as IWorkContext;
            var SysId = StandardToolFactory.ToolInstanst.GetAppSetting("SysID");

            var (IsXlsx, excelFormat,contentType) = getExcelFormat(WorkContext);

            var path = FileHelper.GetRandomFullFilePath(excelFormat);

            new ExportExcel<KeyValuePair<Type, IEnumerable<object>>>(new ExportExcelOptions<KeyValuePair<Type, IEnumerable<object>>>() { List = this.value, SysId = SysId,IsXlsx= IsXlsx, FilePath= path}, WorkContext)
                .WriteMiniExceByType();
    
            // Replaces or appends the extension, so "report.csv" becomes "report.xlsx".
            fileName = Path.ChangeExtension(fileName, excelFormat);
            return (contentType, path, fileName);
        }


        protected (bool isxlsx,string Format,string ContentType) getExcelFormat( IWorkContext WorkContext)
        {
            var excelFormat = string.Empty;
            if (WorkContext.IsAppUserAuthenticated())
                excelFormat = Allevik.FrameWorkCore.FileEx.ExcelFormatCache.GetExcelFormatCache(WorkContext.Tenant.Ttid, WorkContext.Identity.UserId);
            // Only the exact value "2003" selects .xls; an unauthenticated user keeps the empty
            // string and gets .xlsx.
            var IsXlsx = !"2003".Equals(excelFormat);
            var format= IsXlsx ? ".xlsx" : ".xls";
            var ContentType = IsXlsx ? "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" : "application/vnd.ms-excel";

            return (IsXlsx, format,ContentType);
        }

    }
}
