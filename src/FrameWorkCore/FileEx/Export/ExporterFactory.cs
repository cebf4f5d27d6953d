/*
 * Builds a CSV exporter for a data reader using options set through fluent setters: target time
 * zone, per-field value tables, a custom converter and a saving processor. CreateExport resolves
 * the exporter, converters and builder from the work context. It links the converters into one
 * chain in the fixed order time zone, field table, custom, then wires builder, chain and processor
 * into the exporter. Setters must be called before CreateExport, and they apply to every exporter
 * this factory creates afterwards.
 */
using Aspose.Cells;
using Allevik.Framework;
using Allevik.FrameWorkCore.FileEx.Export.AdditionalProcessor;
using Allevik.FrameWorkCore.FileEx.Export.DataBuilder;
using Allevik.FrameWorkCore.FileEx.Export.DataConvert;
using System.Collections.Generic;
using System.Data;

namespace Allevik.FrameWorkCore.FileEx.Export
{
    public class ExporterFactory : IExporterFactory
    {
        private readonly IWorkContext context;
        private Dictionary<string, Dictionary<string, string>> fieldConvertDic;
        private IDataConvert customDataConvert;
        private ISavingProcessor additionalProcessor;
        private string showTimeZone;
        public ExporterFactory(IWorkContext context)
        {
            this.context = context;
        }
        public IExporterFactory SetShowTimeZone(string showTimeZone)
        {
            this.showTimeZone = showTimeZone;
            return this;
        }
        public IExporterFactory SetFieldConvertDic(Dictionary<string, Dictionary<string, string>> fieldConvertDic)
        {
            this.fieldConvertDic = fieldConvertDic;
            return this;
        }
        public IExporterFactory SetCustomDataConvert(IDataConvert dataConvert)
        {
            customDataConvert = dataConvert;
            return this;
        }
        public IExporter CreateExport(SaveFormat saveFormat, IDataReader dataReader)
        {
            if (saveFormat == SaveFormat.CSV)
            {
                var exporter = context.Resolve<ExcelForCsv>();
                IDataConvert chain = null;
                DataConvertChain tail = null;
                //时区转换
                var tz = context.Resolve<TimeZoneConvert>();
                tz.SetShowTimeZone(showTimeZone);
                chain=SetDataConvert(chain, ref tail, tz);
               
                //数据字典
                if (fieldConvertDic != null)
                {
                    var fdc = context.Resolve<FieldDicDataConvert>();
                    fdc.Init(fieldConvertDic);
                    chain = SetDataConvert(chain, ref tail, fdc);
                }

                if (customDataConvert != null)
                {
                    // The custom converter is attached last.
                    chain = SetDataConvert(chain, ref tail, customDataConvert);
                } 

                var builder = context.Resolve<DataReaderBuilder>();                
                // The reader is handed over unread, and Export advances it while the rows are
                // enumerated.
                builder.Init(dataReader);

                exporter.Init(builder);
                exporter.SetDataConvert(chain);
                exporter.SetAdditionalProcessor(additionalProcessor);
                return exporter;
            }
            // Any format other than CSV gives null.
            return null;
        }
        /// <summary>
        /// curr is attached after the last chain node (tail) and becomes the new tail; first stays
        /// the head, or curr becomes the head when there is none.
        /// </summary>
        private IDataConvert SetDataConvert(IDataConvert first, ref DataConvertChain tail, IDataConvert curr)
        {
            tail?.SetNext(curr);
            // "as" gives null for a converter that does not derive from DataConvertChain, so no
            // node could be attached after it. Trace: the first call returns tz with tail = tz,
            // and the next call runs tz.SetNext(fdc), sets tail = fdc and still returns tz.
            tail = curr as DataConvertChain;
            return first ?? curr;
        }

        public IExporterFactory SetAdditionalProcessor(ISavingProcessor additionalProcessor)
        {
            this.additionalProcessor=additionalProcessor;
            return this;
        }

    }
}
