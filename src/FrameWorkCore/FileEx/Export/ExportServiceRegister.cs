/*
 * Registers the export services with the container: one shared ILocalizer plus transient export
 * components, so each resolve of a component yields a new instance.
 */
using Allevik.Framework;
using Allevik.Framework.Localization;
using Allevik.FrameWorkCore.FileEx.Export.ColumnFormat;
using Allevik.FrameWorkCore.FileEx.Export.Component;
using Allevik.FrameWorkCore.FileEx.Export.DataBuilder;
using Allevik.FrameWorkCore.FileEx.Export.DataConvert;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;

namespace Allevik.FrameWorkCore.FileEx.Export
{
    /// <summary>
    /// 导出器及其部件（每次取新实例）与 ILocalizer 的注册
    /// </summary>
    public class ExportServiceRegister : IAllevikCoreServiceRegister
    {
        public int Order => int.MaxValue;

        public void ConfigureServices(IServiceCollection services, IConfiguration configuration, IHostEnvironment hostEnvironment)
        {
            // TryAdd keeps any registration already present for the same service type, so a
            // registration made before this method runs is the one used.
            services.TryAddSingleton<ILocalizer, Localizer>();
            services.TryAddTransient<ExcelForCsv>();
            services.TryAddTransient<AsposeCellsComponent>();
            services.TryAddTransient<TimeZoneConvert>();
            services.TryAddTransient<FieldDicDataConvert>();
            services.TryAddTransient<DataReaderBuilder>();
            services.TryAddTransient<DefaultDateTimeColumnFormat>();
            services.TryAddTransient<QtFormatSettingFormat>();
            services.TryAddTransient<UdfSysFormat>();
            // The components are registered as their concrete types; only the factory is
            // resolvable through its interface IExporterFactory.
            services.TryAddTransient<IExporterFactory, ExporterFactory>();
        }
    }
}
