/*
 * Base for embedded dialogs that end with an answer of type T: Complete records the answer, passes
 * it to the callback given at construction, then raises OnFinished; Abort completes with null.
 */
namespace CalneVio.Common.Dialogs
{
    /// <summary>
    /// An embedded dialog that completes with an answer (null when aborted), handed to its callback.
    /// </summary>
    public abstract class DesktopEmbeddedResultViewModelBase<T> : DesktopEmbeddedViewModelBase where T : struct
    {
        public delegate void OnCompleteDelegate(DesktopEmbeddedResultViewModelBase<T> sender, T? result);

        private readonly OnCompleteDelegate _onComplete;
        private bool _completed;

        protected DesktopEmbeddedResultViewModelBase(OnCompleteDelegate onComplete, string uniqueId)
        {
            _onComplete = onComplete;
            UniqueId = uniqueId;
        }

        public T? Result { get; private set; }

        /// <summary>
        /// Only the first call has any effect, so a later button press or Abort can't change Result
        /// or fire the callback a second time. A null callback is skipped.
        /// </summary>
        public void Complete(T? result)
        {
            if (_completed)
            {
                return;
            }
            _completed = true;
            Result = result;
            if (_onComplete != null)
            {
                _onComplete(this, result);
            }
            RaiseOnFinishedEvent();
        }

        public override void Abort()
        {
            Complete(null);
        }
    }
}
