/*
 * Static helpers that turn loosely typed values into strings, numbers and dates without throwing.
 * Each helper calls System.Convert and returns a fallback when the conversion throws. The Get
 * methods take any object and fall back to "", null or 0. The Try methods take strings, skip null
 * or empty input, and return a caller-chosen default. TryFixDataTable rebuilds a DataTable so that
 * MySQL date columns become native DateTime columns.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Allevik.FrameWorkCore.Utility
{
    public class DataConver
    {
        public static string GetString(Object obj)
        {
            try
            {
                // Convert.ToString returns an empty string for a null object, so "" comes back on
                // both paths.
                return Convert.ToString(obj);
            }
            catch
            {
                return "";
            }
        }


        public static DateTime? GetDateTime(Object obj)
        {
            try
            {
                // A null object converts to DateTime.MinValue rather than null. Null is returned
                // only when Convert throws, for example on DBNull.Value or text that is not a
                // date.
                return Convert.ToDateTime(obj);
            }
            catch
            {
                return default(DateTime?);
            }
        }

        public static int GetInt(Object obj)
        {
            try
            {
                // A null object converts to 0, while DBNull.Value or text such as "12.5" throws
                // and also ends at 0. A caller therefore cannot tell a real zero from a failed
                // conversion.
                return Convert.ToInt32(obj);
            }
            catch
            {
                return 0;
            }
        }

        public static decimal GetDecimal(Object obj)
        {
            try
            {
                return Convert.ToDecimal(obj);
            }
            catch
            {
                return 0;
            }
        }

        public static double GetDouble(Object obj)
        {
            try
            {
                return Convert.ToDouble(obj);
            }
            catch
            {
                return 0;
            }
        }




        public static decimal TryDecimal(string s, decimal def = 0)
        {
            if (!String.IsNullOrEmpty(s))
            {
                try
                {
                    // Parsing follows the current culture, so decimal separators depend on the
                    // thread's culture settings.
                    return Convert.ToDecimal(s);
                }
                catch
                {
                }
            }
            return def;
        }

        public static Int32 TryInt32(string s, Int32 def = 0)
        {
            if (!String.IsNullOrEmpty(s))
            {
                try
                {
                    // Fractional text such as "12.5" raises FormatException, and "3000000000"
                    // raises OverflowException. Both fall through to def.
                    return Convert.ToInt32(s);
                }
                catch
                {
                }
            }
            return def;
        }

        public static Int64 TryInt64(string s, Int64 def = 0)
        {
            if (!String.IsNullOrEmpty(s))
            {
                try
                {
                    return Convert.ToInt64(s);
                }
                catch
                {
                }
            }
            return def;
        }

        public static double TryDouble(string s, double def = 0)
        {
            if (!String.IsNullOrEmpty(s))
            {
                try
                {
                    return Convert.ToDouble(s);
                }
                catch
                {
                }
            }
            return def;
        }

        public static DateTime TryDateTime(string s, DateTime def)
        {
            if (!String.IsNullOrEmpty(s))
            {
                try
                {
                    // No culture-free fallback exists here, so a date string that the current
                    // culture cannot read returns def.
                    return Convert.ToDateTime(s);
                }
                catch
                {                    
                }
            }
            return def;
        }


        #region 数据类型修正
        /// <summary>
        /// 修正掉 MySqlDateTime 类型的列，在使用 MySqlDataReader 取出的数据，都是使用 MySqlDateTime 格式来解析 日期类型的数据。
        /// 而 MySqlDateTime 类型转 JSON序列化时，只是利用自带的字符变量 MySqlDateTime.Value 进行序列化的，所以会输出 "2013/3/30 0:00:00" 这种格式的字符。
        /// 但这种字符格式实际上并不符合通用的 Json日期格式。
        /// 
        /// 修正方式就是把 datatable 里面 MySqlDateTime 类型的列替换为 C#原生的 DateTime 类型。方便 C#处理日期类型。
        /// </summary>
        /// <param name="datatable"></param>
        /// <returns></returns>
        public static DataTable TryFixDataTable(DataTable datatable)
        {
            #region 修正掉 DataTable 中列类型为 MySqlDateTime 的列
            if (datatable != null)
            {
                if (datatable.Columns?.Count > 0)
                {
                    List<string> columnList = new List<string>();
                    foreach (DataColumn dataColumn in datatable.Columns)
                    {
                        // Column types are collected first because a column's DataType can only be
                        // changed while the table holds no rows.
                        if (dataColumn.DataType == typeof(MySql.Data.Types.MySqlDateTime))
                            columnList.Add(dataColumn.ColumnName);
                    }
                    if (columnList.Count>0)
                    {
                        // Clone copies the schema without any rows, which allows the collected
                        // columns to be retyped before data is added.
                        DataTable newDataTable = datatable.Clone();
                        foreach (string columnName in columnList)
                            newDataTable.Columns[columnName].DataType = typeof(DateTime);
                        if (datatable.Rows?.Count > 0)
                        {
                            foreach (DataRow row in datatable.Rows)
                            {
                                DataRow newRow = newDataTable.NewRow();
                                foreach (DataColumn dataColumn in datatable.Columns)
                                {
                                    // Every column is copied, and only cells that actually hold a
                                    // MySqlDateTime are converted. Other values, including DBNull,
                                    // pass through unchanged.
                                    object value = row[dataColumn.ColumnName];
                                    if (value is MySql.Data.Types.MySqlDateTime)
                                        value = ((MySql.Data.Types.MySqlDateTime)value).GetDateTime();
                                    newRow[dataColumn.ColumnName] = value;
                                }
                                // The copied rows are added fresh, so in the new table they are in
                                // the Added state.
                                newDataTable.Rows.Add(newRow);

                            }
                        }
                        datatable = newDataTable;
                    }
                }
            }
            #endregion
            // The caller receives the rebuilt table if any column was retyped, and otherwise the
            // same instance it passed in, which may be null.
            return datatable;
        }
        #endregion
    }
}
