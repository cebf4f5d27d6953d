/*
 * Handler for one diagnostic event, named by Category and Key, that receives the event's payload
 * as an untyped object.
 */
namespace Allevik.FrameWorkCore.Diagnostics
{
    public interface IDiagnosticEventProcess
    {
        /// <summary>
        /// 诊断事件种类
        /// </summary>
        string Category { get; }
        /// <summary>
        /// 具体的诊断事件
        /// </summary>
        string Key { get; }

        void Diagnostic(object data);
    }
}
