/*
 * Turns lists of objects into Excel workbooks with MiniExcel. Each sheet is a DataTable stored in
 * a name-to-table dictionary, and SaveAsXlsxStream writes that dictionary to an xlsx MemoryStream.
 * Error workbooks take items that are List<object> pairs holding the object and its error message.
 * They are laid out either from the type's QtImportSetting rows (BuildWorkBookBySetting) or from
 * its properties and attributes (BuildWorkBookByType), then uploaded to the default FTP temp
 * folder, and that path is returned. Export workbooks are built by writeOneSheet from objects or
 * Hashtable rows and copied into a caller's stream; date cells use the cached QtFormatSetting date
 * format.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Data;
using MiniExcelLibs;
using MiniExcelLibs.OpenXml;
using Utility = Allevik.FrameWorkCore.Utility;
using WebUI = Allevik.FrameWorkCore.WebUI;
using Log = Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.WebUI.UDF;
using Allevik.FrameWorkCore.WebUI.AttributeTool;
using Allevik.FrameWorkCore.WebUI;
using Microsoft.AspNetCore.Http;
using Allevik.Framework.Core.StandardLib.InternalIOC;
using Allevik.FrameWorkCore.EFEx;
using QtGridStandard = Allevik.Framework.Core.StandardLib.WebUI.QtGridStandard;
using static Allevik.Framework.Core.StandardLib.WebUI.QtGridStandard;
using Allevik.FrameWorkCore.FileEx.AllevikFile;
using Allevik.FrameWorkCore.EFEx.DynamicSearch;
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.Reflection;
using Allevik.Framework.Core.StandardLib;
using System.Net.NetworkInformation;
using Allevik.FrameWorkCore.JsonEx;
using System.Buffers.Text;
using System.Linq.Expressions;
namespace Allevik.FrameWorkCore.FileEx
{
    public static class ExcelHelper
    {
        /// <summary>
        /// Types whose full name contains the SCM.WMS7.DTO fragment are laid out by import
        /// settings, and that path falls back to the type layout when no setting is found. Every
        /// other type goes straight to the type layout. Both paths return the uploaded file's FTP
        /// path.
        /// </summary>
        public static string WriteErrorExcel(List<object> list, Type type)
        {
            if (type.FullName.Contains("SCM.WMS7.DTO"))
            {
                return WriteErrorExcelBySetting(list, type);
            }
            return WriteErrorExcelByType(list, type);
        }

        public static string WriteErrorExcelBySetting(List<object> list, Type type)
        {
            // Builds an assembly-qualified style name: the full name, a comma, then the module
            // name without .dll. Later code puts a sub type name in place of the type's short name
            // and resolves the result with Type.GetType, so sub types are looked up in the same
            // namespace and module.
            string typeName = type.FullName + "," + type.Module.Name.Replace(".dll", "");
            List<QtImportSetting> qtImportSettingList = StandardToolFactory.ToolInstanst.GetImportSetting(type.Name);
            // When a template ID is current, only that template's settings are kept; an empty
            // template ID keeps every setting of the type.
            if (!string.IsNullOrEmpty(StandardToolFactory.ToolInstanst.GetImportTemplateID()))
            {
                qtImportSettingList = qtImportSettingList.Where(q => {
                    return q.ImportTemplateID == StandardToolFactory.ToolInstanst.GetImportTemplateID();
                }).ToList();
            }
            // Without settings there is no column layout, so the property-driven layout is used
            // instead.
            if (qtImportSettingList == null || qtImportSettingList.Count == 0)
            {
                return WriteErrorExcelByType(list, type);
            }
            Dictionary<string, object> workbook = new Dictionary<string, object>();
            BuildWorkBookBySetting(type, workbook, list, typeName, qtImportSettingList);
            // The name starts with a GUID in N format (32 hex digits), so two exports of the same
            // type get distinct file names.
            string downloadName = Guid.NewGuid().ToString("N") + CacheResources.GetResourceName(type.FullName, true) + "_Error.xlsx";

            // This web-root path is not written by this method; it is only handed to the timed
            // delete below, together with the FTP path.
            string tempPath = AllevikHttpContextFactory.Context.GetWebRootPath() + "/" + downloadName;
            Stream stream = ExcelHelper.SaveAsXlsxStream(workbook);
            FtpInfo ftp = FtpInfo.GetDefault();
            string saveFilePath = AllevikFtp.TempFilePath + "/" + downloadName;
            AllevikFtp.StaticUpload(ftp, stream, saveFilePath, "", true);
            // Each path goes to a timer that runs MyTimer.DeleteFileDelegate on it after 60
            // seconds.
            DeleteFileAsyn(60, tempPath);
            DeleteFileAsyn(60, saveFilePath);
            return saveFilePath;

        }

        /// <summary>
        /// Converts seconds to the timer's milliseconds (60 gives 60000) and starts a MyTimer that
        /// carries the file path for the delete delegate. The method returns at once without
        /// waiting.
        /// </summary>
        static void DeleteFileAsyn(double delaySencods, string fileFullPath)
        {
            MyTimer mt = new MyTimer(1000 * delaySencods, MyTimer.DeleteFileDelegate);
            mt.filePath = fileFullPath;
            mt.Start();
        }
        /// <summary>
        /// Fills workbook with one DataTable per sheet. Each item of paraslist must be a
        /// List&lt;object&gt; whose [0] is a parastype object and whose [1] is its error message.
        /// The settings decide the key fields, the sheets and the columns. List&lt;T&gt; and T
        /// properties whose type name matches a setting's ImportSubType are expanded, so parent and
        /// child values line up row by row. The first sheet added also gets an Error column.
        /// </summary>
        public static void BuildWorkBookBySetting(Type parastype,
            Dictionary<string, object> workbook,
            IList paraslist,
            string typeName,
            List<QtImportSetting> qtImportSettingList)
        {
            //轉換格式
            var dateformat = QtFormatSetting.GetQtFormatSettingByCache();
            // Read once per build, so every date cell in this workbook uses the same format.
            string dataFormart = dateformat.DateFormatString;
            //确定关键字段,主键优先
            Dictionary<string, string> keyPropateryName = new Dictionary<string, string>();
            Dictionary<string, string> keyPrimaryPropateryName = new Dictionary<string, string>();
            string isReverse = string.Empty;
            // Read before the sort below, so it comes from the first setting in the order the
            // caller passed.
            string isMultSheet = qtImportSettingList[0].IsMultSheet;
            List<QtImportSetting> qtImportSettingListDetail = new List<QtImportSetting>();
            List<string> importSubTypeList = new List<string>();
            // Sorting by ImportSeqNo fixes the column order on every sheet.
            qtImportSettingList = qtImportSettingList.OrderBy(s => s.ImportSeqNo).ToList();
            for (int i = 0; i < qtImportSettingList.Count; i++)
            {
                // Only main-type settings (ImportType equals ImportSubType) that are primary
                // fields count here. The last such setting in sequence order decides isReverse.
                if (qtImportSettingList[i].IsImportPrimaryField == "Y" && qtImportSettingList[i].ImportType == qtImportSettingList[i].ImportSubType)
                {
                    isReverse = qtImportSettingList[i].IsImport;
                }
                if (qtImportSettingList[i].IsImportPrimaryField == "Y" && !keyPrimaryPropateryName.ContainsKey(qtImportSettingList[i].ImportFieldID) && qtImportSettingList[i].ImportType == qtImportSettingList[i].ImportSubType)
                {
                    keyPrimaryPropateryName.Add(qtImportSettingList[i].ImportFieldID, qtImportSettingList[i].ImportFieldName);
                }
                // Imported key fields of any sub type are collected. They are repeated on child
                // sheets and used to show a parent's value there.
                if (qtImportSettingList[i].IsImportKeyField == "Y" && qtImportSettingList[i].IsImport == "Y" && !keyPropateryName.ContainsKey(qtImportSettingList[i].ImportFieldID))
                {
                    keyPropateryName.Add(qtImportSettingList[i].ImportFieldID, qtImportSettingList[i].ImportFieldName);
                }

                // Multi-sheet layout makes one sheet per distinct imported sub type.
                // importSubTypeList gains every sub type after this check, so a sub type only gets
                // a sheet when its first setting in ImportSeqNo order has IsImport Y.
                if (isMultSheet == "Y")
                {
                    if (!importSubTypeList.Contains(qtImportSettingList[i].ImportSubType) && qtImportSettingList[i].IsImport == "Y")
                    {
                        QtImportSetting t = new QtImportSetting();
                        t.ImportSubType = qtImportSettingList[i].ImportSubType;
                        t.ImportSheetName = qtImportSettingList[i].ImportSheetName;
                        qtImportSettingListDetail.Add(t);
                    }
                }
                else
                {
                    // Single-sheet layout: only the first main-type setting creates the sheet, and
                    // it supplies the sheet name.
                    if (qtImportSettingListDetail.Count == 0 && qtImportSettingList[i].ImportType == qtImportSettingList[i].ImportSubType)
                    {
                        QtImportSetting t = new QtImportSetting();
                        t.ImportSubType = qtImportSettingList[i].ImportSubType;
                        t.ImportSheetName = qtImportSettingList[i].ImportSheetName;
                        qtImportSettingListDetail.Add(t);
                    }
                }
                if (!importSubTypeList.Contains(qtImportSettingList[i].ImportSubType))
                {
                    importSubTypeList.Add(qtImportSettingList[i].ImportSubType);
                }
            }

            // When the main type's primary field is imported, the key fields are dropped. Keys
            // then come from the primary fields alone, and child sheets show only their own
            // fields.
            if (isReverse == "Y")
            {
                keyPropateryName.Clear();
            }

            // Recomputed from the sheets actually planned: the layout is multi-sheet only when
            // more than one sheet exists. The column filter further down still reads the first
            // setting's own flag.
            isMultSheet = qtImportSettingListDetail.Count > 1 ? "Y" : "N";

            // Parent rows for the main sheet, in paraslist order. In single-sheet layout with a
            // list child, this list is rebuilt so that each parent repeats once per child.
            IList parasReverse = new List<IList>();
            // Each parent repeated once per child. In multi-sheet layout it is used when the main
            // sheet's expected row count differs from parasReverse.
            IList parasRerverse = new List<IList>();
            Dictionary<string, object> key_Asheet = new Dictionary<string, object>();
            // Maps a key to its parent repeated once per row; the one-to-one children are aligned
            // against it.
            Dictionary<string, List<object>> key_AsheetMultContainer = new Dictionary<string, List<object>>();
            // Maps a sub type name to its one-to-one child objects.
            Dictionary<string, List<object>> key_OtherAsheetMultContainer = new Dictionary<string, List<object>>();
            // Maps a sub type name to all its list children, flattened in parent order.
            Dictionary<string, IList> collectConatainer = new Dictionary<string, IList>();

            foreach (var p in paraslist)
            {
                List<object> parasContaine = p as List<object>;
                // The key is the first string from the primary-key helper when primary fields
                // exist, otherwise from the key-field helper. Dictionary.Add below throws if two
                // items share a key.
                string keystr = keyPrimaryPropateryName.Count > 0 ? StandardToolFactory.ToolInstanst.GetPrimaryKeyListBySetting(parasContaine[0], parastype, "STRING", keyPrimaryPropateryName)[0] : StandardToolFactory.ToolInstanst.GetKeyListBySetting(parasContaine[0], parastype, "STRING", keyPropateryName)[0];
                key_Asheet.Add(keystr, p);
                parasReverse.Add(p);
                if (isMultSheet == "Y")
                {
                    // Seeded with the parent itself, so in multi-sheet layout the parent counts
                    // once before its children are appended.
                    key_AsheetMultContainer.Add(keystr, new List<object>() { p });
                }
            }
            PropertyInfo[] propertyInfos = ReflectionTool.GetPropertyInfosFromCache(parastype);

            for (int i = 0; i < propertyInfos.Length; i++)
            {
                PropertyInfo propertyInfo = propertyInfos[i];
                foreach (string importSubType in importSubTypeList)
                {

                    // The property's type, or a list's item type, must have the sub type's
                    // name, so a List<OrderLine> matches "OrderLine" but not "Order".
                    if ((propertyInfo.PropertyType.IsGenericType ? propertyInfo.PropertyType.GenericTypeArguments[0] : propertyInfo.PropertyType).Name == importSubType)
                    {
                        // The sub type is found by putting importSubType in place of
                        // parastype.Name inside typeName.
                        Type tSubType = System.Type.GetType(typeName.Replace(parastype.Name, importSubType));
                        PropertyInfo[] propertyInfoSubs = ReflectionTool.GetPropertyInfosFromCache(tSubType);
                        if (propertyInfo.PropertyType.IsGenericType)
                        {
                           
                            // Children are grouped under a key computed from the child itself, so
                            // children must carry the same key properties as their parent.
                            Dictionary<string, IList> key_AsheetCollectDetail = new Dictionary<string, IList>();
                            Type baseType = typeof(List<>);
                            Type[] argsType = new Type[] { tSubType };
                            Type type = baseType.MakeGenericType(argsType);
                            // A List<T> of the sub type, so the flattened children keep their own
                            // type.
                            IList allList = Activator.CreateInstance(type) as IList;
                            foreach (var p in paraslist)
                            {
                                List<object> parasContaine = p as List<object>;

                                // A null or missing list comes back as an empty string, which the
                                // cast turns into null, so it adds nothing.
                                IList ie = GetObjectPropertyValue(parastype, propertyInfo.Name, parasContaine[0]) as IList;

                                if (ie != null && ie.ToString() != "")
                                {
                                    foreach(var item in ie)
                                    {
                                        if (allList != null)
                                        {
                                            allList.Add(item);
                                            string keystr = keyPrimaryPropateryName.Count > 0 ? StandardToolFactory.ToolInstanst.GetPrimaryKeyListBySetting(item, tSubType, "STRING", keyPrimaryPropateryName)[0] : StandardToolFactory.ToolInstanst.GetKeyListBySetting(item, tSubType, "STRING", keyPropateryName)[0];
                                            if (key_AsheetCollectDetail.ContainsKey(keystr) == false)
                                            {

                                                IList container = Activator.CreateInstance(type) as IList;
                                                container.Add(item);
                                                key_AsheetCollectDetail.Add(keystr, container);
                                            }
                                            else
                                            {
                                                key_AsheetCollectDetail[keystr].Add(item);
                                            }

                                        }

                                    }
                                           
                                }
                            }
                            // Add throws if two properties have the same sub type.
                            collectConatainer.Add(tSubType.Name, allList);
                            // In single-sheet layout the parent list is rebuilt with one entry per
                            // child. A parent with two children and one with one child give three
                            // rows (A, A, B), matching the flattened child list. Parents with no
                            // child drop out.
                            if (isMultSheet != "Y")
                            {
                                parasReverse.Clear();
                            }
                            //重新设置此类型所有容器
                            foreach (KeyValuePair<string, IList> kv in key_AsheetCollectDetail)
                            {
                                int totalNum = kv.Value.Count;
                                string keyname = kv.Key;
                                for (int j = 0; j < totalNum; j++)
                                {
                                    if (isMultSheet != "Y")
                                    {
                                        parasReverse.Add(key_Asheet[keyname]);
                                    }
                                    else
                                    {
                                        // In multi-sheet layout the repeated parents go into the
                                        // second list, unless the primary field is imported.
                                        if (isReverse != "Y")
                                        {
                                            parasRerverse.Add(key_Asheet[keyname]);
                                        }
                                    }
                                    // After this loop, key_AsheetMultContainer holds each parent
                                    // once per child, plus once more in multi-sheet layout because
                                    // of the seeding above.
                                    if (key_AsheetMultContainer.ContainsKey(keyname))
                                    {
                                        key_AsheetMultContainer[keyname].Add(key_Asheet[keyname]);
                                    }
                                    else
                                    {
                                        key_AsheetMultContainer.Add(keyname, new List<object>() { key_Asheet[keyname] });
                                    }

                                }
                            }

                        }

                    }
                }
            }
            // A second pass handles one-to-one children. It runs after the list children have
            // filled key_AsheetMultContainer, which this pass walks.
            for (int i = 0; i < propertyInfos.Length; i++)
            {
                PropertyInfo propertyInfo = propertyInfos[i];
                foreach (string importSubType in importSubTypeList)
                {
                    if ((propertyInfo.PropertyType.IsGenericType ? propertyInfo.PropertyType.GenericTypeArguments[0] : propertyInfo.PropertyType).Name == importSubType)
                    {
                        Type tSubType = System.Type.GetType(typeName.Replace(parastype.Name, importSubType));
                        PropertyInfo[] propertyInfoSubs = ReflectionTool.GetPropertyInfosFromCache(tSubType);
                        // Only non-list properties are taken here; list properties were handled in
                        // the first pass.
                        if (!propertyInfo.PropertyType.IsGenericType)
                        {
                            //求出此类型
                            Dictionary<string, object> key_AsheetDetail = new Dictionary<string, object>();
                            List<object> allList = new List<object>();
                            foreach (var p in paraslist)
                            {
                                List<object> parasContaine = p as List<object>;
                                object ie = GetObjectPropertyValue(parastype, propertyInfo.Name, parasContaine[0]);
                                // Parents without this child add nothing.
                                if (ie != null && ie.ToString() != "")
                                {
                                    // Always keyed by the primary fields; Add throws if two
                                    // children share a key.
                                    string keystr = StandardToolFactory.ToolInstanst.GetPrimaryKeyListBySetting(ie, tSubType, "STRING", keyPrimaryPropateryName)[0];
                                    allList.Add(ie);
                                    key_AsheetDetail.Add(keystr, ie);
                                }
                            }
                            // In single-sheet layout only the parents in key_AsheetMultContainer
                            // are walked. There, those are the parents that have list children,
                            // each repeated once per child row.
                            if (isMultSheet != "Y")
                            {
                                foreach (var kv in key_AsheetMultContainer)
                                {
                                    int totalNum = kv.Value.Count;
                                    string keyname = kv.Key;
                                    for (int j = 0; j < totalNum; j++)
                                    {
                                        // The child is found by its parent's key, so its primary
                                        // key must equal the parent's. A parent without the child
                                        // gets empty cells.
                                        key_AsheetDetail.TryGetValue(keyname, out object detail);
                                        if (key_OtherAsheetMultContainer.ContainsKey(importSubType))
                                        {
                                            key_OtherAsheetMultContainer[importSubType].Add(detail);
                                        }
                                        else
                                        {
                                            key_OtherAsheetMultContainer.Add(importSubType, new List<object>() { detail });
                                        }

                                    }
                                }
                            }
                            else
                            {
                                // In multi-sheet layout the child sheet lists each child once, in
                                // paraslist order; Add throws if two properties have the same sub
                                // type.
                                key_OtherAsheetMultContainer.Add(importSubType, allList);
                            }


                        }
                    }
                }
            }

            //对每一个sheet按格式输出
            foreach (QtImportSetting qtImportSetting in qtImportSettingListDetail)
            {

                // A blank sheet name falls back to the localized name of the main type;
                // workbook.Add below throws on a repeated name.
                string sheetName = string.IsNullOrEmpty(qtImportSetting.ImportSheetName) ? CacheResources.GetResourceName(parastype.FullName, true) : qtImportSetting.ImportSheetName;
                DataTable table = new DataTable();
                List<int> ignoreIndex = new List<int>();
                // Starts as the main sheet's row count. In multi-sheet layout it becomes the size
                // of this sheet's own data, and it decides below whether main-type columns read
                // parasReverse or parasRerverse.
                int belongParasCount = parasReverse.Count;
                if (isMultSheet == "Y")
                {
                    if (key_OtherAsheetMultContainer.ContainsKey(qtImportSetting.ImportSubType))
                    {
                        belongParasCount = key_OtherAsheetMultContainer[qtImportSetting.ImportSubType].Count;
                    }
                    else
                    {
                        if (collectConatainer.ContainsKey(qtImportSetting.ImportSubType))
                        {
                            belongParasCount = collectConatainer[qtImportSetting.ImportSubType].Count;
                        }

                    }

                }

                List<string> doable = new List<string>();
                int column_index = 0;
                for (int qtisIndex = 0; qtisIndex < qtImportSettingList.Count; qtisIndex++)
                {
                    QtImportSetting qtImportSettingTemp = qtImportSettingList[qtisIndex];
                    // In multi-sheet layout, settings of other sub types are skipped unless they
                    // are key fields. Key fields repeat on every sheet, so child rows can be
                    // traced to their parent.
                    if (qtImportSettingList[0].IsMultSheet == "Y" && qtImportSettingTemp.ImportSubType != qtImportSetting.ImportSubType)
                    {
                        if (!(keyPropateryName.Count > 0 && keyPropateryName.ContainsKey(qtImportSettingTemp.ImportFieldID)))
                        {
                            continue;
                        }

                    }
                    if (qtImportSettingTemp.IsImport != "Y")
                    {
                        continue;
                    }
                    // Each field ID makes at most one column per sheet, even if several settings
                    // name it.
                    if (doable.Contains(qtImportSettingTemp.ImportFieldID))
                    {
                        continue;
                    }
                    doable.Add(qtImportSettingTemp.ImportFieldID);

                    Type tSubType = System.Type.GetType(typeName.Replace(parastype.Name, qtImportSettingTemp.ImportSubType));
                    PropertyInfo[] subPropertyInfos = ReflectionTool.GetPropertyInfosFromCache(tSubType);
                    for (int i = 0; i < subPropertyInfos.Length; i++)
                    {
                        PropertyInfo propertyInfo = subPropertyInfos[i];
                        // Looks for the property named by ImportFieldID; when none matches, the
                        // setting makes no column.
                        if (propertyInfo.Name != qtImportSettingTemp.ImportFieldID)
                        {
                            continue;
                        }
                        if (ReflectionTool.GetCustomAttributeEx<NotImportAttribute>(propertyInfo, "NotImportAttribute") != null)
                        {
                            ignoreIndex.Add(i);
                            continue;
                        }

                        string columnName = qtImportSettingTemp.ImportFieldName;
                        string columnTypeName = propertyInfo.PropertyType.ToString();
                        string columnNumberType = GetColumnTypeName(propertyInfo, tSubType);
                        // Columns are named by ImportFieldName; DataTable throws if two fields on
                        // one sheet share a name.
                        table.Columns.Add(new DataColumn() { ColumnName = columnName });

                        IList lists = new List<IList>();
                        // Main-type fields read parasReverse when its size equals the expected
                        // count, otherwise the list with one parent per child.
                        if (tSubType.Name == parastype.Name)
                        {
                            if (belongParasCount == parasReverse.Count)
                            {
                                lists = parasReverse;
                            }
                            else
                            {
                                lists = parasRerverse;
                            }

                        }
                        else
                        {
                            // For a sub type, one-to-one children are checked first, then
                            // flattened list children. A sub type in neither keeps the empty list,
                            // so its column has no values.
                            if (key_OtherAsheetMultContainer.ContainsKey(tSubType.Name))
                            {
                                lists = key_OtherAsheetMultContainer[tSubType.Name];
                            }
                            else if (collectConatainer.ContainsKey(tSubType.Name))
                            {
                                lists = collectConatainer[tSubType.Name];
                            }
                        }

                        int totalRowCount = 1;
                        for (var cellValuesIndex = 0; cellValuesIndex < lists.Count; cellValuesIndex++)
                        {
                            var cellValues = lists[cellValuesIndex];
                            List<object> cellValueContainer = cellValues as List<object>;
                            string value = string.Empty;
                            if (tSubType.Name == parastype.Name || key_OtherAsheetMultContainer.ContainsKey(tSubType.Name))
                            {
                                // List<object> wrappers are read through their [0] object; plain
                                // children are read directly.
                                value = GetObjectPropertyValue(tSubType, propertyInfo.Name, cellValueContainer == null ? cellValues : cellValueContainer[0]).ToString();
                            }
                            else if (collectConatainer.ContainsKey(tSubType.Name))
                            {
                                // On sheets after the first, a key field of a list child is read
                                // from its parent: the child's primary key finds the parent in
                                // key_Asheet, and the parent's value is shown.
                                if (workbook.Count > 0 && keyPropateryName.Count > 0
                                    && keyPropateryName.ContainsKey(qtImportSettingTemp.ImportFieldID))
                                {
                                    Type pType = Type.GetType(typeName.Replace(parastype.Name, tSubType.Name));
                                    string keystr = StandardToolFactory.ToolInstanst.GetPrimaryKeyListBySetting(cellValueContainer == null ? cellValues : cellValueContainer[0], pType, "STRING", keyPrimaryPropateryName)[0];

                                    value = GetObjectPropertyValue(parastype, propertyInfo.Name, (key_Asheet[keystr] as List<object>)[0]).ToString();
                                }
                                else
                                {
                                    value = GetObjectPropertyValue(tSubType, propertyInfo.Name, cellValueContainer == null ? cellValues : cellValueContainer[0]).ToString();
                                }
                            }

                            DataRow dataRow;
                            // The first column creates the rows, and later columns fill the row at
                            // the same index. So each later column's list must be no longer than
                            // the first column's, or the Rows indexer throws.
                            if (column_index == 0)
                            {
                                dataRow = table.NewRow();
                            }
                            else
                            {
                                dataRow = table.Rows[totalRowCount - 1];
                            }
                            Type type = propertyInfo.PropertyType;
                            // Codes separated by ASCII or full-width commas are mapped to their
                            // names. With {1:A, 2:B}, "1,2" becomes "A,B", but "1,9" keeps the raw
                            // "1,9", because one unknown code drops the whole mapping.
                            ConvertValueAttribute convertValueAttribute = ReflectionTool.GetCustomAttributeEx<ConvertValueAttribute>(propertyInfo, "ConvertValueAttribute");
                            if (convertValueAttribute != null)
                            {
                                var keynamedictionary = convertValueAttribute.GetKeyNameDictionary();

                                var keyname = value.ToString();
                                string[] valuelist = string.IsNullOrEmpty(keyname) ? new string[0] : keyname.Split(new char[] { ',', '，' }, StringSplitOptions.RemoveEmptyEntries);
                                string tmpvalue = string.Empty;
                                foreach (string vl in valuelist)
                                {
                                    if (keynamedictionary.ContainsKey(vl))
                                    {
                                        tmpvalue += keynamedictionary[vl] + ",";
                                    }
                                    else
                                    {
                                        tmpvalue = string.Empty;
                                        break;
                                    }
                                }
                                tmpvalue = tmpvalue.TrimEnd(',');
                                if (!string.IsNullOrEmpty(tmpvalue))
                                {
                                    dataRow[column_index] = tmpvalue;
                                }
                                else
                                {
                                    dataRow[column_index] = value;
                                }

                            }
                            else
                            {
                                // DateTime.MinValue and empty values print as blank; any other
                                // value is parsed again and printed in the configured date format.
                                if (type == typeof(DateTime?) || type == typeof(DateTime))
                                {
                                    if (value == null || value.ToString() == DateTime.MinValue.ToString() || string.IsNullOrEmpty(value.ToString()))
                                    {
                                        value = "";
                                    }
                                    else
                                    {
                                        value = DateTime.Parse(value.ToString()).ToString(dataFormart);
                                    }

                                }
                                dataRow[column_index] = value;
                            }
                            totalRowCount++;
                            if (column_index == 0)
                            {
                                table.Rows.Add(dataRow);
                            }

                        }
                        // Only one property matches a setting, so the search stops after it.
                        column_index++;
                        break;

                    }

                }




                workbook.Add(sheetName, table);
                // Only the first sheet gets the Error column, filled row by row from [1] of each
                // parasReverse item. That sheet must have at least as many rows as parasReverse,
                // and an item that is not a List<object> leaves its cell empty.
                if (workbook.Count == 1)
                {
                    table.Columns.Add(new DataColumn("Error"));
                    int totalRowCount = 1;
                    foreach (var cellValues in parasReverse)
                    {
                        var cellValueContainer = cellValues as List<object>;
                        table.Rows[totalRowCount - 1][table.Columns.Count - 1] = cellValueContainer == null ? "" : cellValueContainer[1];
                        totalRowCount++;
                    }
                }

            }
        }

        /// <summary>
        /// Builds a short format hint for a property. A string gets the localized string label,
        /// with the StringLength width in brackets when it is above zero, plus up to 100 allowed
        /// ConvertValue names. A DateTime gets the localized date label and a sample. Decimal,
        /// Int32 and Int64 give "0", and any other type gives an empty string.
        /// </summary>
        public static string GetColumnTypeName(PropertyInfo propertyInfo, Type type)
        {
            string typename = TypeUtil.GetUnNullableType(propertyInfo.PropertyType).ToString();
            string columnNumberType = "";
            switch (typename)
            {
                case "System.String":
                    int width = AttrTool.GetStringLengthFromAttribute(null, propertyInfo, type);
                    if (width > 0)
                    {
                        columnNumberType = WebUI.C.R("字符") + "(" + width.ToString() + ")";
                        ConvertValueAttribute convertValueAttribute1 = ReflectionTool.GetCustomAttributeEx<ConvertValueAttribute>(propertyInfo);
                        if (convertValueAttribute1 != null)
                        {
                            columnNumberType += WebUI.C.R("值必须为") + string.Format("{0}等", string.Join(",", convertValueAttribute1.GetKeyNameDictionary().Values.Take(100)));
                        }
                        break;

                    }
                    columnNumberType = WebUI.C.R("字符");
                    ConvertValueAttribute convertValueAttribute = ReflectionTool.GetCustomAttributeEx<ConvertValueAttribute>(propertyInfo);
                    if (convertValueAttribute != null)
                    {
                        columnNumberType += WebUI.C.R("值必须为") + string.Format("{0}等", string.Join(",", convertValueAttribute.GetKeyNameDictionary().Values.Take(100)));
                    }
                    break;
                case "System.DateTime":
                    var dateformat = QtFormatSetting.GetQtFormatSettingByCache();
                    string dataFormart = dateformat.DateFormatString;
                    // The sample is the current time in the configured format, so the hint shows
                    // the expected layout.
                    columnNumberType = WebUI.C.R("日期") + ":" + DateTime.Now.ToString(dataFormart);
                    break;
                case "System.Decimal":
                case "System.Int32":
                case "System.Int64":
                    columnNumberType = "0";
                    break;
            }

            return columnNumberType;
        }

        /// <summary>
        /// Never returns null: a missing property, a null object and a null value all give
        /// string.Empty, so callers can call ToString on the result. The property is looked up on
        /// the given type, not on the runtime type of obj.
        /// </summary>
        public static object GetObjectPropertyValue(Type type, string propertyname, object obj)
        {
            PropertyInfo propertyInfo = type.GetProperty(propertyname);
            // A missing child object (null) reads as empty, like a missing property.
            if (propertyInfo == null || obj == null)
            {
                return string.Empty;
            }
            object colValue = propertyInfo.GetValue(obj, null);
            if (colValue == null)
            {
                return string.Empty;
            }
            return colValue;
        }

        /// <summary>
        /// Builds the workbook from the type's properties and uploads it as the localized type name
        /// plus _Error. Unlike the settings path, no timed delete is scheduled.
        /// </summary>
        public static string WriteErrorExcelByType(List<object> list, Type type)
        {
            string downloadName = CacheResources.GetResourceName(type.FullName, true) + "_Error";
            return GetDownloadFilePathByWorkbook(WriteErrorExcelByTypeInternal(list, type), downloadName);

        }
        /// <summary>
        /// Adds a 32-digit GUID before the name and .xlsx after it, uploads the stream to the
        /// default FTP temp folder and returns that path.
        /// </summary>
        public static string GetDownloadFilePathByWorkbook(Stream stream, string downloadName)
        {
            string mxDownloadName = Guid.NewGuid().ToString("N") + downloadName + ".xlsx";
            FtpInfo ftp = FtpInfo.GetDefault();
            string saveFilePath = AllevikFtp.TempFilePath + "/" + mxDownloadName;
            AllevikFtp.StaticUpload(ftp, stream, saveFilePath, "", true);
            return saveFilePath;
        }
        public static string GetDownloadFilePathByWorkbook(Dictionary<string, object> workbook, string downloadName)
        {
            Stream stream = ExcelHelper.SaveAsXlsxStream(workbook);
            return GetDownloadFilePathByWorkbook(stream,downloadName);
        }
        //写一个Type的excel
        public static Stream WriteErrorExcelByType<TObject>(List<TObject> list)
        {
            // Items here are plain TObject values, not object-message pairs, so the ERROR column
            // stays empty. An empty list still gives a header-only sheet. The stream comes back at
            // position 0.
            Dictionary<string, object> workbook = new Dictionary<string, object>();
            BuildWorkBookByType(typeof(TObject), list, workbook);
            return ExcelHelper.SaveAsXlsxStream(workbook);
        }
        public static Stream WriteErrorExcelByTypeInternal(List<object> list, Type type)
        {
            // An empty list throws before any work is done.
            if (list == null || list.Count == 0)
            {
                throw new Exception("list无任何数据");
            }
            Dictionary<string, object> workbook = new Dictionary<string, object>();
            BuildWorkBookByType(type, list, workbook);
            // Sheets without rows, such as a child type with no items, are removed; if no sheet is
            // left, an exception is thrown.
            foreach (string key in workbook.Keys)
            {
                DataTable dt = workbook[key] as DataTable;
                if (dt != null)
                {
                    if (dt.Rows.Count == 0)
                    {
                        workbook.Remove(key);
                    }
                }
            }
            if (workbook.Count == 0)
            {
                throw new Exception("workbook中无任何数据");
            }
            return ExcelHelper.SaveAsXlsxStream(workbook);

        }
        //将不同类型放在不同工作薄
        public static void WriteExportExcelByType(List<Utility.ComboxClass<List<object>, Type>> list, Stream stream)
        {
            // Each pair holds a list and its type. All pairs share one workbook and one running
            // sheet index, so split sheets are numbered across the whole export. The workbook is
            // copied into the caller's stream, and that stream is left positioned after the data.
            var dateformat = QtFormatSetting.GetQtFormatSettingByCache();
            string dataFormart = dateformat.DateFormatString;
            Dictionary<string, object> workbook = new Dictionary<string, object>();
            int index = 0;
            foreach (var item in list)
            {
                writeOneSheet(workbook, item.v1, item.v2, stream, dataFormart, ref index);
            }
            ExcelHelper.SaveAsXlsxStream(workbook).CopyTo(stream);
        }
        /// <summary>
        /// Adds the sheets for one list. For a Hashtable list, the first entry maps each column key
        /// to its position; the headers are the keys' localized names in position order, and that
        /// entry is dropped from the data. Any other type takes its headers from the grid column
        /// names and its cells from QtGridStandard.GetCellInfoValue. sheetIndex is advanced by the
        /// number of sheets added.
        /// </summary>
        public static void writeOneSheet(Dictionary<string, object> workbook, List<object> list, Type t, Stream stream, string dataFormart, ref int sheetIndex)
        {
            JqGridParams jdparam = new JqGridParams();
            List<string> headdisplayname = new List<string>();
            Dictionary<string, int> attrIndex = new Dictionary<string, int>();
            if (list != null)
            {

                if (t == typeof(System.Collections.Hashtable))
                {
                    var o1 = list.First();
                    foreach (DictionaryEntry hs in o1 as System.Collections.Hashtable)
                    {
                        // Layout values are column positions and must convert to Int32.
                        attrIndex.Add(hs.Key.ToString(), Convert.ToInt32(hs.Value));
                    }

                    headdisplayname = attrIndex.OrderBy(m => m.Value).Select(m => CacheResources.GetResourceName(m.Key, true)).ToList();
                    //第一行不用
                    list = list.Skip(1).ToList();

                }
                else
                {
                    // Cells are placed by index, so these headers must be in the same order as the
                    // cells GetCellInfoValue returns.
                    headdisplayname = JsonConvert.DeserializeObject<List<string>>(jdparam.GetColNames(t, false));
                }

            }
            int totalPara = list.Count;
            // A sheet holds at most one million rows, and the sheet count rounds up: 2,500,001
            // rows give 3 sheets, and an empty list gives none.
            int onepagesheetcount = 100 * 10000;

            int sheetnum = totalPara / onepagesheetcount;
            if (totalPara % onepagesheetcount != 0)
            {
                sheetnum++;
            }
            string sheetName = CacheResources.GetResourceName(t.FullName, true);
            int pageIndex = 0;
            for (int sheetPageIndex = sheetIndex; sheetPageIndex < sheetIndex + sheetnum; sheetPageIndex++)
            {
                // pageIndex counts within this list, while sheetPageIndex counts across the
                // workbook.
                var onePageParas = list.Skip(pageIndex * onepagesheetcount).Take(onepagesheetcount).ToList();
                string tmpName = sheetName;
                if (sheetnum > 1)
                {
                    // Split sheets take the running index plus one. If an earlier list used one
                    // sheet, a two-sheet list gets -2 and -3.
                    tmpName = tmpName + "-" + (sheetPageIndex + 1).ToString();
                }
                string tmpSheetName = SubSheetName(tmpName);
                // When truncation makes a name clash, the "..." is replaced with "_" and a random
                // number from 1000 to 99998 is appended.
                if (workbook.Select(x => x.Key).Contains(tmpSheetName))
                {
                    Random toolOne = new Random(DateTime.Now.Millisecond);
                    tmpSheetName = tmpSheetName.Replace("...", "_") + toolOne.Next(1000, 99999);
                }
                DataTable table = new DataTable();


                for (int i = 0; i < headdisplayname.Count; i++)
                {
                    // Columns typed as object keep decimals as numbers and text as text in the
                    // written file.
                    table.Columns.Add(new DataColumn() { ColumnName = headdisplayname[i], DataType = typeof(object) });
                }
                if (onePageParas.Any())
                {
                    for (int row = 0; row < onePageParas.Count; row++)
                    {
                        DataRow dataRow = table.NewRow();
                        List<CellInfo> late = new List<CellInfo>();
                        if (t == typeof(System.Collections.Hashtable))
                        {
                            late = new List<CellInfo>();
                            Hashtable hs = onePageParas[row] as Hashtable;
                            // Empty or non-Hashtable rows are skipped, not written as blank lines.
                            if (hs == null || hs.Count == 0)
                            {
                                continue;
                            }
                            late = GetHashtableValues(hs, attrIndex);
                        }
                        else
                        {

                            late = QtGridStandard.GetCellInfoValue(t, onePageParas[row], false, null, "").ToList();
                        }
                        decimal number;
                        DateTime date;
                        for (int i = 0; i < late.Count; i++)
                        {
                            switch (late[i].CType)
                            {
                                case CellType.DateTime:
                                    bool isDatetimeType = DateTime.TryParse(late[i].CValue.ToString(), out date);
                                    if (isDatetimeType)
                                    {
                                        // Only dates from year 2001 up to, but not including, year
                                        // 2200 are reformatted; anything else keeps its raw value.
                                        isDatetimeType = date >= new DateTime(2001, 1, 1) && date < new DateTime(2200, 1, 1);
                                    }
                                    if (isDatetimeType)
                                    {
                                        dataRow[i] = date.ToString(dataFormart);
                                    }
                                    else
                                    {
                                        dataRow[i] = late[i].CValue;
                                    }
                                    break;
                                case CellType.String:
                                    dataRow[i] = late[i].CValue;
                                    break;
                                case CellType.Number:
                                    // Number cells are written as decimals when they parse,
                                    // otherwise as their raw value.
                                    if (decimal.TryParse(late[i].CValue.ToString(), out number))
                                    {
                                        dataRow[i] = number;
                                    }
                                    else
                                    {
                                        dataRow[i] = late[i].CValue;
                                    }
                                    break;
                                default:
                                    dataRow[i] = late[i].CValue;
                                    break;
                            }
                        }
                        table.Rows.Add(dataRow);
                    }
                }
                pageIndex++;
                workbook.Add(tmpSheetName, table);
            }
            sheetIndex = sheetIndex + sheetnum;

        }
        /// <summary>
        /// Returns one cell per layout key, in position order. Every row must hold a non-null value
        /// for each key, since ToString is called on it.
        /// </summary>
        public static List<CellInfo> GetHashtableValues(System.Collections.Hashtable hs, Dictionary<string, int> dict)
        {
            List<string> keys = dict.OrderBy(m => m.Value).Select(m => m.Key).ToList();
            List<CellInfo> late = new List<CellInfo>();
            foreach (var key in keys)
            {
                CellInfo CellInfo = new CellInfo { Name = key, CValue = hs[key].ToString() };
                int countDotPoint = CellInfo.CValue.ToString().Count(c => c == '.');
                decimal number;
                number = default(decimal);
                DateTime dateTime;
                dateTime = default(DateTime);
                bool isDatetimeType = DateTime.TryParse(CellInfo.CValue.ToString(), out dateTime);
                if (isDatetimeType)
                {
                    isDatetimeType = dateTime >= new DateTime(2001, 1, 1) && dateTime < new DateTime(2200, 1, 1);
                }
                // A value with exactly one dot is never typed as a date, so 12.5 stays out. Values
                // with any other dot count that parse within the range are dates.
                if (countDotPoint != 1 && isDatetimeType)
                {
                    CellInfo.CType = CellType.DateTime;
                }
                else if (CellInfo.CValue.ToString().StartsWith("0") && !CellInfo.CValue.ToString().StartsWith("0.") == true)
                {
                    CellInfo.CType = CellType.String;
                }
                else if ((decimal.TryParse(CellInfo.CValue.ToString(), out number)) && number < 10000000000 && !CellInfo.CValue.ToString().Contains(","))
                {
                    CellInfo.CType = CellType.Number;
                }
                else
                {
                    CellInfo.CType = CellType.String;
                }

                late.Add(CellInfo);
            }
            return late;
        }
        /// <summary>
        /// Names under 30 characters pass unchanged; longer names keep 20 characters plus "...". A
        /// 35-character name becomes 23 characters, within Excel's 31-character sheet-name limit.
        /// </summary>
        public static string SubSheetName(string sheetNameEx)
        {
            if (string.IsNullOrEmpty(sheetNameEx) || sheetNameEx.Length < 30)
            {
                return sheetNameEx;
            }
            return sheetNameEx.Substring(0, 20) + "...";

        }
        /// <summary>
        /// Adds one sheet for type and, recursively, one for the item type of each collection
        /// property, filled with the children of all items. Items may be List&lt;object&gt; pairs
        /// of object and message, or plain objects; only pairs fill the ERROR column. Children are
        /// passed down as plain objects, so child sheets have an empty ERROR column, and a repeated
        /// sheet name makes workbook.Add throw.
        /// </summary>
        public static void BuildWorkBookByType(Type type, IList list, Dictionary<string, object> workbook)
        {
            //轉換格式
            var dateformat = QtFormatSetting.GetQtFormatSettingByCache();
            string dataFormart = dateformat.DateFormatString;

            PropertyInfo[] propertyInfos = ReflectionTool.GetPropertyInfosFromCache(type);
            string sheetname = CacheResources.GetResourceName(type.FullName, true);
            // Sheet names are cut to 30 characters, and the cut is logged.
            if (sheetname.Length > 30)
            {
                LogEx.LogInfo("type.FullName:" + type.FullName + ",sheetName:" + sheetname);
                sheetname = sheetname.Substring(0, 30);
            }
            DataTable table = new DataTable();
            // The parent sheet is added before any child sheet is built.
            workbook.Add(sheetname, table);
            List<int> ignoreIndex = new List<int>();
            var headItem = new List<Tuple<string, PropertyInfo>>();



            for (int i = 0; i < propertyInfos.Length; i++)
            {
                PropertyInfo propertyInfo = propertyInfos[i];
                // Nullable<T> is also generic, so it is excluded here and written as a plain
                // column.
                if (propertyInfo.PropertyType.IsGenericType && propertyInfo.PropertyType.GetGenericTypeDefinition() != typeof(Nullable<>))
                {
                    var na = propertyInfo.PropertyType.GenericTypeArguments[0];
                    if (ReflectionTool.GetCustomAttributeEx<NotImportAttribute>(propertyInfo, "NotImportAttribute") != null)
                    {
                        continue;
                    }
                    Type baseType = typeof(List<>);
                    Type[] argsType = new Type[] { na };
                    Type type1 = baseType.MakeGenericType(argsType);
                    IList allList = Activator.CreateInstance(type1) as IList;
                    foreach (var p in list)
                    {
                        List<object> parasContaine = p as List<object>;

                        // Plain items are read directly; List<object> items are read through their
                        // [0] object.
                        IList ie = OperExcel.GetObjectPropertyValue(type, propertyInfo.Name, parasContaine == null ? p : parasContaine[0]) as IList;

                        if (ie != null && ie.ToString() != "")
                        {
                            foreach (var item in ie)
                            {
                                if (allList != null)
                                {
                                    allList.Add(item);
                                }
                            }

                        }
                    }

                    BuildWorkBookByType(na, allList, workbook);
                    continue; //有子元素了，就不列主语素了
                }

                if (ReflectionTool.GetCustomAttributeEx<NotImportAttribute>(propertyInfo, "NotImportAttribute") != null)
                {
                    ignoreIndex.Add(i);
                    continue;
                }

                // The header starts as the property name. A DTOEdit alias replaces it, a DTOQuery
                // alias is checked second and wins over both, and the result is localized.
                string columnName = propertyInfo.Name;

                //簡繁中文
                DTOEditAttribute dtoEdit = ReflectionTool.GetCustomAttributeEx<DTOEditAttribute>(propertyInfo);
                if (dtoEdit != null && !string.IsNullOrEmpty(dtoEdit.Alias))
                {
                    columnName = CacheResources.GetResourceName(dtoEdit.Alias, true); ;
                }


                DTOQueryAttribute dtoQuery = ReflectionTool.GetCustomAttributeEx<DTOQueryAttribute>(propertyInfo);
                if (dtoQuery != null && !string.IsNullOrEmpty(dtoQuery.Alias))
                {
                    columnName = CacheResources.GetResourceName(dtoQuery.Alias, true); ;
                }
                string sr = CacheResources.GetResourceName(columnName, true);
                // DataTable throws if two properties end up with the same header.
                table.Columns.Add(sr);
                headItem.Add(new Tuple<string, PropertyInfo>(sr, propertyInfo)); ;

            }
            // ERROR is always the last column, at index headItem.Count.
            table.Columns.Add("ERROR");
            foreach (var item in list)
            {
                List<object> parasContaine = item as List<object>;
                DataRow dataRow = table.NewRow();
                // Only headItem properties get cells, so skipped and collection properties leave
                // no gap in the column indexes.
                for (int i = 0; i < headItem.Count; i++)
                {
                    PropertyInfo propertyInfo = headItem[i].Item2;
                    object colValue = OperExcel.GetObjectPropertyValue(type, propertyInfo.Name, parasContaine == null ? item : parasContaine[0]);
                    Type type1 = propertyInfo.PropertyType;

                    ConvertValueAttribute convertValueAttribute = ReflectionTool.GetCustomAttributeEx<ConvertValueAttribute>(propertyInfo, "ConvertValueAttribute");
                    if (convertValueAttribute != null)
                    {
                        // The same code-to-name mapping as the settings layout: one unknown code
                        // keeps the raw value.
                        var keynamedictionary = convertValueAttribute.GetKeyNameDictionary();
                        var keyname = colValue.ToString();
                        string[] valuelist = string.IsNullOrEmpty(keyname) ? new string[0] : keyname.Split(new char[] { ',', '，' }, StringSplitOptions.RemoveEmptyEntries);
                        string tmpvalue = string.Empty;
                        foreach (string vl in valuelist)
                        {
                            if (keynamedictionary.ContainsKey(vl))
                            {
                                tmpvalue += keynamedictionary[vl] + ",";
                            }
                            else
                            {
                                tmpvalue = string.Empty;
                                break;
                            }
                        }
                        tmpvalue = tmpvalue.TrimEnd(',');
                        if (!string.IsNullOrEmpty(tmpvalue))
                        {
                            dataRow[i] = tmpvalue;
                        }
                        else
                        {
                            dataRow[i] = colValue;
                        }

                    }
                    else
                    {
                        if (type1 == typeof(DateTime?) || type1 == typeof(DateTime))
                        {
                            if (colValue == null || colValue.ToString() == DateTime.MinValue.ToString() || string.IsNullOrEmpty(colValue.ToString()))
                            {
                                colValue = "";
                            }
                            else
                            {
                                // Formatted dates skip the raw write below.
                                dataRow[i] = DateTime.Parse(colValue.ToString()).ToString(dataFormart);
                                continue;
                            }

                        }
                        dataRow[i] = colValue;
                    }
                }
                // Error messages longer than 500 characters are cut to their first 500.
                object strMsg = parasContaine == null ? "" : parasContaine[1].ToString().Length > 500 ? parasContaine[1].ToString().Substring(0, 500) : parasContaine[1];
                dataRow[headItem.Count] = strMsg;
                table.Rows.Add(dataRow);
            }
        }

        /// <summary>
        /// Extension on the workbook dictionary: each key becomes a sheet name and each DataTable
        /// its rows. The header row gets a light green fill and there is no autofilter. The
        /// MemoryStream is rewound to position 0 so callers can upload or copy it, and disposing it
        /// is left to the caller.
        /// </summary>
        public static Stream SaveAsXlsxStream(this Dictionary<string, object> workbook)
        {
            OpenXmlConfiguration config = new OpenXmlConfiguration()
            {
                // MiniExcel has a header fill colour; its header font is black by default.
                StyleOptions = new OpenXmlStyleOptions { HeaderStyle = new OpenXmlHeaderStyle { BackgroundColor = System.Drawing.Color.LightGreen } },
                AutoFilter = false,
            };
            System.IO.MemoryStream stream = new System.IO.MemoryStream();
            MiniExcel.SaveAs(stream, workbook, true, "Sheet1", ExcelType.XLSX, config);
            stream.Seek(0, System.IO.SeekOrigin.Begin);
            return stream;
        }

    }
}
