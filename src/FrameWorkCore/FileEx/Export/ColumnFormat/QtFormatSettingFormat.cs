/*
 * A chain link that ignores the column and returns the date format from the cached
 * QtFormatSetting. The setting is fetched once on first use and then reused for the instance's
 * lifetime.
 */
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.ExceptionEx;
using Allevik.FrameWorkCore.Log;

namespace Allevik.FrameWorkCore.FileEx.Export.ColumnFormat
{
    public class QtFormatSettingFormat : DateTimeColumnFormatChain
    {

        private QtFormatSetting setting;
        private QtFormatSetting Setting
        {
            get
            {
                // If the cache lookup returns null, the field stays null, so the lookup is
                // attempted again on the next read.
                if (setting == null)
                {
                    setting = QtFormatSetting.GetQtFormatSettingByCache();
                }
                return setting;
            }
        }

        protected override string InnerGetFormat(ExportColumnInfo c)
        {
            return Setting.DateFormatString;
        }
    }
}
