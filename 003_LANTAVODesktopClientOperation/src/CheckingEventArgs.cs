/*
 * Immutable progress report for a check: percent done, a message, a result text, and flags for
 * completion, error and cancellation. All values are fixed at construction through private
 * setters.
 */
namespace LANTAVO.Desktop.Client.Operation
{
    using System;

    public class CheckingEventArgs : EventArgs
    {
        /// <summary>
        /// HasError and Canceled start false; the five-argument form reports an error.
        /// </summary>
        public CheckingEventArgs(int percent, string message, string checkResult, bool compeleted)
        {
            this.Percent = percent;
            this.Message = message;
            this.CheckResult = checkResult;
            this.Compeleted = compeleted;
            this.HasError = false;
            this.Canceled = false;
        }

        public CheckingEventArgs(int percent, string message, string checkResult, bool compeleted, bool hasError)
        {
            this.Percent = percent;
            this.Message = message;
            this.CheckResult = checkResult;
            this.Compeleted = compeleted;
            this.HasError = hasError;
            this.Canceled = false;
        }

        /// <summary>
        /// Cancellation form: Compeleted copies canceled, so a canceled report also reads as
        /// completed, while CheckResult is empty and HasError is false.
        /// </summary>
        public CheckingEventArgs(int percent, string message, bool canceled)
        {
            this.Percent = percent;
            this.Message = message;
            this.CheckResult = "";
            this.Compeleted = canceled;
            this.HasError = false;
            this.Canceled = canceled;
        }

        public int Percent { get; private set; }

        public string Message { get; private set; }

        public string CheckResult { get; private set; }

        public bool Compeleted { get; private set; }

        public bool HasError { get; private set; }

        public bool Canceled { get; private set; }
    }
}
