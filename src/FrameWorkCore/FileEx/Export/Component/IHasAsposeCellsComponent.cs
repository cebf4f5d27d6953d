namespace Allevik.FrameWorkCore.FileEx.Export.Component
{
    /// <summary>
    /// 持有<see cref="AsposeCellsComponent" />组件的接口
    /// </summary>
    public interface IHasAsposeCellsComponent
    {
        /// <summary>
        /// Aspose.Cells组件
        /// </summary>
        AsposeCellsComponent Component { get; }
    }
}
