/*
 * Collects row lists keyed by their element type, then exports them all through the framework's
 * Excel exporter to a temporary xlsx file and copies that file's bytes into the caller's stream.
 * Call AddSheetData for each type before Save.
 */
namespace Aspose.Cells;

using System.Collections.Generic;
using System.IO;
using System.Linq;

using Allevik.Framework;
using Allevik.Framework.Core.StandardLib.FileEx;
using Allevik.Framework.Core.StandardLib.InternalIOC;

/// <summary>
/// 这个没啥用处了，只是做了一个兼容,以后别用这个
/// </summary>
[System.Obsolete("这个没啥用处了，只是做了一个兼容,以后别用这个")]
public class Workbook
{
    /// <summary>
    /// One list per element type; Dictionary.Add throws if the same T is added twice.
    /// </summary>
    private Dictionary<System.Type, IEnumerable<object>> _dictList = new Dictionary<System.Type, IEnumerable<object>>();

    public void AddSheetData<T>(IEnumerable<T> list)
    {
        // Cast is deferred, so the source list is enumerated only when Save exports it.
        _dictList.Add(typeof(T), list.Cast<object>());
    }

    /// <summary>
    /// 这个没啥用处了，只是做了一个兼容,以后别用这个
    /// </summary>
    [System.Obsolete("这个没啥用处了，只是做了一个兼容,以后别用这个")]
    public List<string> Worksheets = new List<string>();

    public void Save(MemoryStream stm, SaveFormat saveFormat)
    {
        var context = AllevikContexts.Context.CurrentWorkContext as IWorkContext;
        string sysId = StandardToolFactory.ToolInstanst.GetAppSetting("SysID");
        var filepath = Allevik.Framework.Core.StandardLib.FileEx.FileHelper.GetRandomFullFilePath_xlsx();
        // The exporter receives the whole type-to-rows dictionary, the SysID app setting and the
        // random xlsx path.
        var opt = new Allevik.Framework.Core.StandardLib.FileEx.ExportExcel<KeyValuePair<System.Type, IEnumerable<object>>>(new ExportExcelOptions<KeyValuePair<System.Type, IEnumerable<object>>>
        {
            List = _dictList,
            SysId = sysId,
            FilePath = filepath
        }, context);

        // The file must be written here before it is read back below.
        opt.WriteMiniExceByType();

        using (var stream = Allevik.Framework.Core.StandardLib.FileEx.FileHelper.NewFileStream_DeleteOnClose(filepath))
        {
            var bit = new byte[stream.Length];
            stream.Read(bit, 0, bit.Length);
            // Bytes are written at stm's current position, and stm is not rewound, so callers must
            // reset Position before reading.
            stm.Write(bit, 0, bit.Length);
        }
    }
}
/// <summary>
/// 这个没啥用处了，只是做了一个兼容,以后别用这个
/// </summary>
[System.Obsolete("这个没啥用处了，只是做了一个兼容,以后别用这个")]
public enum SaveFormat
{
    Excel97To2003
}
