/*
 * Links the two providers with the UDF system format first and the Qt format setting as its
 * fallback, then answers every column through that head.
 */
using Allevik.FrameWorkCore.ExceptionEx;
using Allevik.FrameWorkCore.WebUI.UDF;

namespace Allevik.FrameWorkCore.FileEx.Export.ColumnFormat
{
    public class DefaultDateTimeColumnFormat : IDateTimeColumnFormat
    {
        IDateTimeColumnFormat setting;

        public DefaultDateTimeColumnFormat(QtFormatSettingFormat settingFormat, UdfSysFormat udfFormat)
        {
            // Mutates the injected udfFormat instance, so it now falls back to settingFormat
            // wherever else it is used.
            udfFormat.SetNext(settingFormat);
            setting = udfFormat;
        }

        public string GetFormat(ExportColumnInfo c)
        {
            return setting.GetFormat(c);
        }
    }
}
