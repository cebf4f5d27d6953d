using Aspose.Cells;
using Allevik.Framework;
using Allevik.FrameWorkCore.FileEx.Export.AdditionalProcessor;
using Allevik.FrameWorkCore.FileEx.Export.DataBuilder;
using Allevik.FrameWorkCore.FileEx.Export.DataConvert;
using System.Collections.Generic;
using System.Data;

namespace Allevik.FrameWorkCore.FileEx.Export
{
    /// <summary>
    /// Builds a configured CSV exporter. The setters return this so calls can be chained before
    /// CreateExport.
    /// </summary>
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
        /// <summary>
        /// Only SaveFormat.CSV is supported. Every other format returns null, so callers must check
        /// for it.
        /// </summary>
        public IExporter CreateExport(SaveFormat saveFormat, IDataReader dataReader)
        {
            if (saveFormat == SaveFormat.CSV)
            {
                var exporter = context.Resolve<ExcelForCsv>();
                IDataConvert chain = null;
                //时区转换
                var tz = context.Resolve<TimeZoneConvert>();
                tz.SetShowTimeZone(showTimeZone);
                chain=SetDataConvert(chain as DataConvertChain,tz);
               
                //数据字典
                if (fieldConvertDic != null)
                {
                    var fdc = context.Resolve<FieldDicDataConvert>();
                    fdc.Init(fieldConvertDic);
                    chain = SetDataConvert(chain as DataConvertChain, fdc);
                }

                if (customDataConvert != null)
                {
                    chain = SetDataConvert(chain as DataConvertChain, customDataConvert);
                } 

                // The reader is only stored here. Columns and rows are read later, during Export.
                var builder = context.Resolve<DataReaderBuilder>();                
                builder.Init(dataReader);

                exporter.Init(builder);
                exporter.SetDataConvert(chain);
                exporter.SetAdditionalProcessor(additionalProcessor);
                return exporter;
            }
            return null;
        }
        /// <summary>
        /// When first is a chain node, curr is attached as its next and first stays the head.
        /// Otherwise curr becomes the head.
        /// </summary>
        private IDataConvert SetDataConvert(DataConvertChain first,IDataConvert curr)
        {
            if (first != null)
            {
                first.SetNext(curr);
                return first;
            }
            return curr;
        }

        public IExporterFactory SetAdditionalProcessor(ISavingProcessor additionalProcessor)
        {
            this.additionalProcessor=additionalProcessor;
            return this;
        }

    }
}
