/*
 * Adapts an open IDataReader to the export builder. Column metadata is read from the reader's
 * schema the first time Columns is read. Rows are streamed by advancing the reader, and GetData
 * reads cell values from the reader's current row by index. Init(reader) must run before Columns
 * or Rows are used. MySqlDateTime column types and values are reported as DateTime.
 */
using Allevik.FrameWorkCore.FileEx.Export.ColumnFormat;
using Allevik.FrameWorkCore.WebUI;
using System;
using System.Collections.Generic;
using System.Data;

namespace Allevik.FrameWorkCore.FileEx.Export.DataBuilder
{
    public class DataReaderBuilder : IExportDataBuilder
    {
        private IDataReader reader;
        private IEnumerable<ExportColumnInfo> columns;
        private IDateTimeColumnFormat dateTimeColumnFormat;

        /// <summary>
        /// Formats are fixed when Columns first builds the metadata, so SetDateTimeColumnFormat
        /// only takes effect if it is called before that.
        /// </summary>
        public DataReaderBuilder(DefaultDateTimeColumnFormat dateTimeColumnFormat)
        {
            this.dateTimeColumnFormat = dateTimeColumnFormat;
        }
        public void Init(IDataReader reader)
        {
            this.reader = reader;
        }
        public void SetDateTimeColumnFormat(IDateTimeColumnFormat dateTimeColumnFormat)
        {
            this.dateTimeColumnFormat = dateTimeColumnFormat;
        }
        public IEnumerable<ExportColumnInfo> Columns
        {
            get
            {
                if (columns == null)
                {
                    Init();
                }
                return columns;
            }
        }

        /// <summary>
        /// Counts rows as Rows is enumerated, so it is complete only after the enumeration has run
        /// to the end.
        /// </summary>
        public int RowCount { get; private set; }

        public IEnumerable<object> Rows
        {
            get
            {
                while (reader.Read())
                {
                    RowCount++;
                    // Each step yields the reader itself, so a row is valid only until the next
                    // step, and its values must be read through GetData before then.
                    yield return reader;
                }
            }
        }

        public object GetData(object row, ExportColumnInfo c, int colIdx)
        {
            // The row argument is ignored, and colIdx is used as the reader's field ordinal on the
            // current row.
            var str = reader[colIdx];
            // DBNull and null both become an empty string. This means a null in a date column
            // reaches the converters as "" and not as a date.
            var value = str == DBNull.Value ? String.Empty : str;
            if (value == null)
            {
                value = string.Empty;
            }
            var data = value;
            if (data is MySql.Data.Types.MySqlDateTime)
            {
                data = ((MySql.Data.Types.MySqlDateTime)data).GetDateTime();
            }
            return data;

        }

        private void Init()
        {
            var dataReader = reader;
            // The capacity is FieldCount because each field gives exactly one column, in ordinal
            // order.
            columns = new List<ExportColumnInfo>(dataReader.FieldCount);
            for (int i = 0; i < dataReader.FieldCount; i++)
            {
                var name = dataReader.GetName(i);
                // FieldName keeps the raw name, which the field dictionary lookup uses. ColumnName
                // is the header text that C.R gives for it.
                var columnName = C.R(name);
                var c = new ExportColumnInfo { FieldName = name, ColumnName = columnName, FieldType = GetFieldType(dataReader, i) };
                //时区转换
                if (c.FieldType == typeof(DateTime))
                {
                    // Only DateTime columns, including MySqlDateTime ones, get a DateFormat.
                    // TimeZoneConvert skips any column whose DateFormat is null.
                    c.DateFormat = dateTimeColumnFormat.GetFormat(c);
                }
                (columns as List<ExportColumnInfo>).Add(c);
            }
        }
        private Type GetFieldType(IDataReader dataReader, int i)
        {
            var type = dataReader.GetFieldType(i);
            if (type == typeof(MySql.Data.Types.MySqlDateTime))
            {
                type = typeof(DateTime);
            }
            return type;
        }
    }
}
