/*
 * CSV exporter that hands each step of ExporterBase.Export to an AsposeCellsComponent. The
 * component is set up with the CSV save format, then gets the header cells, then the data cells,
 * and finally saves. Data values go through the converter chain first when one is set.
 */
using Aspose.Cells;
using Allevik.FrameWorkCore.FileEx.Export.Component;
using System;
using System.Text;

namespace Allevik.FrameWorkCore.FileEx.Export
{
    public class ExcelForCsv : ExporterBase, IHasAsposeCellsComponent
    {
        private AsposeCellsComponent component;
        public AsposeCellsComponent Component => component;
        public ExcelForCsv(AsposeCellsComponent component)
        {
            this.component = component;
        }
        protected override void PrepareExport(string name)
        {
            var format = SaveFormat.CSV;
            component.Init(name, format);
        }
        protected override void BuildHeader(ExportColumnInfo c, int rIdx, int cIdx)
        {
            component.SetHeadValue(rIdx, cIdx, c);
        }
        protected override void BuildData(ExportColumnInfo c, object data, int rIdx, int cIdx)
        {
            // Convert is null when no chain was set, and then the raw builder value is written.
            if (Convert != null)
            {
                data = Convert.Convert(c, data, rIdx, cIdx);
            }
            // Data rows start at row index 1 because the header occupies row 0.
            component.SetDataValue(rIdx, cIdx, c, data);
        }
        protected override void Save(string filePath)
        {
            component.Save(filePath);
        }
        /// <summary>
        /// Disposing the exporter disposes the component it was given.
        /// </summary>
        public override void Dispose()
        {
            component.Dispose();
        }
    }
}
