/*
 * Base class whose Dispose runs the overridable DisposeCore at most once, then suppresses
 * finalization; subclasses put their cleanup in DisposeCore.
 */
using System;

namespace Allevik.FrameWorkCore.EFEx
{
    public class Disposable : IDisposable
    {
        private bool _isDisposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!_isDisposed && disposing)
            {
                DisposeCore();
            }

            _isDisposed = true;
        }

        protected virtual void DisposeCore()
        {
        }
    }

}
