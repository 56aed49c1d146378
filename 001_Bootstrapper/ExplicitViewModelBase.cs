/*
 * Adds an abstract View object that each view model must expose.
 */
namespace Bootstrapper
{
    public abstract class ExplicitViewModelBase : ViewModelBase
    {
        public abstract object View { get; }
    }
}
