/*
 * Fixes Category to the Entity Framework Core listener name, so subclasses supply only Key and the
 * handler.
 */
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace Allevik.FrameWorkCore.Diagnostics.Process.DbCategory
{
    public abstract class DbLoggerCategoryBase<TData> : DiagnosticEventProcessBase<TData> where TData : EventData
    {
        public override string Category { get; } = "Microsoft.EntityFrameworkCore";
    }
}
