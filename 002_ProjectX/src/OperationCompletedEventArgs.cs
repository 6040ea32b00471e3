/*
 * Event data that hands the IAsyncResult of a finished asynchronous operation to event handlers.
 */
using System;

namespace ProjectX.ScreenManagment.Screens
{
    public class OperationCompletedEventArgs : EventArgs
    {
        public IAsyncResult AsyncResult { get; set; }

        public OperationCompletedEventArgs(IAsyncResult asyncResult)
        {
            this.AsyncResult = asyncResult;
        }
    }
}
