/*
 * Describes one exported column: source field name, header text, date format, and value type.
 */
using System;

namespace Allevik.FrameWorkCore.FileEx.Export
{
    public class ExportColumnInfo
    {
        public string FieldName { get; set; }
        public string ColumnName { get; set; }
        public string DateFormat { get; set; }
        public Type FieldType { get; set; }
    }
}
