namespace Allevik.FrameWorkCore.FileEx.Export.AdditionalProcessor
{
    /// <summary>
    /// 导出文件后额外的处理
    ///</summary>
    public interface ISavingProcessor
    {
        /// <summary>
        /// 额外的处理方法
        /// </summary>
        /// <param name="exporter">导出器</param>
        void Execute(IExporter exporter);
    }
}
