using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Allevik.FrameWorkCore.Diagnostics
{
    /// <summary>
    /// Observes DiagnosticListener.AllListeners and the events of the listeners it subscribes to.
    /// </summary>
    public interface IDiagnosticServer : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
    }
}
