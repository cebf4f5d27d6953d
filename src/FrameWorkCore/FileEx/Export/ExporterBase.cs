/*
 * Template for exporters. Export runs a fixed sequence: prepare, write the header at row 0, write
 * data rows from row 1, check the row limit, run the optional saving processor, then save.
 * Subclasses supply the format-specific steps. Init must provide a builder before Export or
 * ExportCount is used.
 */
using Allevik.FrameWorkCore.FileEx.Export.AdditionalProcessor;
using Allevik.FrameWorkCore.FileEx.Export.DataConvert;
using System;

namespace Allevik.FrameWorkCore.FileEx.Export
{
    public abstract class ExporterBase : IExporter, IDisposable
    {
        protected IDataConvert Convert { get; private set; }
        private ISavingProcessor additionalProcessor;

        protected IExportDataBuilder Builder { get; set; }
        /// <summary>
        /// Reads the builder's running count, so it is final only after Export has enumerated all
        /// rows.
        /// </summary>
        public int ExportCount => Builder.RowCount;
        protected decimal ExportMaxCount { get; private set; }
        protected abstract void PrepareExport(string name);
        protected abstract void BuildHeader(ExportColumnInfo c, int rIdx, int cIdx);
        protected abstract void BuildData(ExportColumnInfo c, object data, int rIdx, int cIdx);
        protected abstract void Save(string filePath);
        public void Init(IExportDataBuilder builder)
        {
            Builder = builder;
        }
        public void SetDataConvert(IDataConvert convert)
        {
            Convert = convert;
        }
        public void SetAdditionalProcessor(ISavingProcessor additionalProcessor)
        {
            this.additionalProcessor = additionalProcessor;
        }
        public void SetExportMaxCount(decimal maxCount)
        {
            ExportMaxCount = maxCount;
        }
        public void Export(string name, string filePath)
        {
            PrepareExport(name);
            int rIdx = 0, cIdx = 0;
            foreach (var c in Builder.Columns)
            {
                // cIdx advances after each header cell, giving columns 0, 1, 2 and so on.
                BuildHeader(c, rIdx, cIdx++);
            }

            foreach (var row in Builder.Rows)
            {
                rIdx += 1;
                cIdx = 0;
                foreach (var c in Builder.Columns)
                {
                    // The column position is also the index GetData reads from. With
                    // DataReaderBuilder this is the reader ordinal, so column order must match
                    // field order.
                    var d = Builder.GetData(row, c, cIdx);
                    BuildData(c, d, rIdx, cIdx++);
                }
            }
            // The limit is checked only after every row is built. Example: with a maximum of 1000
            // and 1001 rows, a BusinessException is thrown and neither the processor nor Save
            // runs.
            CheckExportMaxCount();
            additionalProcessor?.Execute(this);
            Save(filePath);
        }
        private void CheckExportMaxCount()
        {
            // A maximum of zero or less disables the check.
            if (ExportMaxCount > 0M && ExportCount > ExportMaxCount)
            {
                throw new ExceptionEx.BusinessException(WebUI.C.R("导出的数据不能大于") + ExportMaxCount.ToString());

            }
        }
        public abstract void Dispose();
    }
}
