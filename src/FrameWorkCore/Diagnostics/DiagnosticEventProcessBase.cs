/*
 * Base for handlers that get a diagnostic payload as object and pass it on typed; subclasses
 * supply Key, Category and the typed handler.
 */
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace Allevik.FrameWorkCore.Diagnostics
{
    public abstract class DiagnosticEventProcessBase<TData> : IDiagnosticEventProcess where TData : EventData
    {
        public abstract string Key { get; }
        public abstract string Category { get; }
        protected abstract void DiagnosticData(TData data);

        /// <summary>
        /// A payload of another type is ignored.
        /// </summary>
        public void Diagnostic(object data)
        {
            // A null payload also fails this type test.
            if (data is TData typed)
            {
                DiagnosticData(typed);
            }
        }
    }
}
