// Part of the DevExpress stand-in (stubs/DevExpress), written from WelroRex's callers: the error event of
// LinqServerModeSource, which the invoice list (InvoiceListForm) handles. No DevExpress code is used.
using System;

namespace DevExpress.Data.Linq
{
    public class LinqServerModeExceptionThrownEventArgs : EventArgs
    {
        public LinqServerModeExceptionThrownEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }

    public delegate void LinqServerModeExceptionThrownEventHandler(object sender, LinqServerModeExceptionThrownEventArgs e);

    public partial class LinqServerModeSource
    {
        /// <summary>Raised when running the query fails; without a handler the error goes to the caller.</summary>
        public event LinqServerModeExceptionThrownEventHandler ExceptionThrown;

        private bool OnExceptionThrown(Exception exception)
        {
            var handler = ExceptionThrown;
            if (handler == null) return false;
            handler(this, new LinqServerModeExceptionThrownEventArgs(exception));
            return true;
        }
    }
}
