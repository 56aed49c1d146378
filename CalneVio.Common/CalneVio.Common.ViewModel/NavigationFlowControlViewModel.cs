/*
 * Drives a wizard over an ordered list of pages and keeps a stack of the pages left by going
 * forward, so that back can return to them. Every public navigation call is wrapped in OnUiThread,
 * so the work runs on the dispatcher thread that created the view model: at once when already
 * there, queued otherwise. A forward move asks NextForward for the target, which first lets the
 * current page redirect and then scans the list. Show follows the target's own redirects, pushes
 * and leaves the old page, sets the new one, numbers it and announces it. Finish acts at most
 * once, and Cancel only raises events, leaving the active page and history as they are.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Threading;
using CalneVio.Common.Resources;

namespace CalneVio.Common.ViewModel
{
    /// <summary>
    /// Runs a wizard's pages in order: next and back pass over the pages marked to be skipped, a page's
    /// handlers may redirect, going next from the last page finishes, and cancel ends the wizard.
    /// Calls from a worker thread move to the UI thread.
    /// </summary>
    public class NavigationFlowControlViewModel : ViewModelBase
    {
        private readonly List<NavigationContentViewModel> _pages = new List<NavigationContentViewModel>();
        private readonly Stack<NavigationContentViewModel> _history = new Stack<NavigationContentViewModel>();
        private NavigationContentViewModel _activeContent;

        public NavigationFlowControlViewModel()
        {
            // Next stays disabled until a page is shown; since its action is NavigateNextOrFinish,
            // Next on the last page finishes the wizard.
            NextCommand = new CommandBase(p => NavigateNextOrFinish(), p => _activeContent != null && _activeContent.CanNavigateForward && _activeContent.IsManualForwardNavigationAllowed);
            // Back also needs a remembered page; NavigateFirst clears the stack, so right after it
            // back is disabled.
            BackCommand = new CommandBase(p => NavigateBack(p), p => _activeContent != null && _activeContent.CanNavigateBackward && _history.Count > 0);
            CancelCommand = new CommandBase(p => Cancel(), p => _activeContent != null && _activeContent.CanCancel);
            FinishCommand = new CommandBase(p => OnUiThread(Finish), p => _activeContent != null && _activeContent.CanFinish);
        }

        public event EventHandler OnFinished;
        public event EventHandler OnCancelled;

        public ICommand NextCommand { get; private set; }
        public ICommand BackCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }
        public ICommand FinishCommand { get; private set; }

        public bool IsFinished { get; private set; }

        public NavigationContentViewModel ActiveContent
        {
            get { return _activeContent; }
        }

        public IList<NavigationContentViewModel> Pages
        {
            get { return _pages; }
        }

        public string NextText
        {
            // Looks ahead without running the active page's forward handler, so the text reads
            // Finish only when no later page in list order is left unskipped, even if that handler
            // would redirect.
            get { return NextForward(_activeContent, false) == null ? Language.Finish : Language.Next; }
        }

        public void AddNavigationContent(NavigationContentViewModel content)
        {
            _pages.Add(content);
        }

        public void NavigateFirst()
        {
            OnUiThread(() =>
            {
                _history.Clear();
                // Takes the first page not marked to skip going forward; if every page is skipped,
                // or none was added, nothing is shown and the active page stays as it was.
                NavigationContentViewModel first = _pages.Find(p => !p.ShouldSkipForward);
                if (first != null)
                {
                    Show(first, false);
                }
            });
        }

        public void NavigateNext()
        {
            NavigateNext(null);
        }

        /// <summary>Moves to the next page; nothing happens at the last one.</summary>
        public void NavigateNext(object sender)
        {
            OnUiThread(() =>
            {
                NavigationContentViewModel next = NextForward(_activeContent, true);
                if (next != null)
                {
                    Show(next, true);
                }
            });
        }

        /// <summary>Moves to the next page, or finishes at the last one.</summary>
        public void NavigateNextOrFinish()
        {
            OnUiThread(() =>
            {
                NavigationContentViewModel next = NextForward(_activeContent, true);
                if (next != null)
                {
                    Show(next, true);
                }
                else
                {
                    Finish();
                }
            });
        }

        /// <summary>Moves back to the last page shown that is not skipped going back.</summary>
        public void NavigateBack(object sender)
        {
            OnUiThread(() =>
            {
                // Popped pages that are skipped going back are dropped from the history for good;
                // if all of them are skipped, the stack ends empty and the active page does not
                // change.
                while (_history.Count > 0)
                {
                    NavigationContentViewModel previous = _history.Pop();
                    if (!previous.ShouldSkipBackward)
                    {
                        // Passes false so the page being left is not pushed, which lets repeated
                        // back moves keep walking down the stack.
                        Show(previous, false);
                        return;
                    }
                }
            });
        }

        public void Cancel()
        {
            OnUiThread(() =>
            {
                // The page hears of the cancel before the wizard's subscribers do.
                NavigationContentViewModel active = _activeContent;
                if (active != null)
                {
                    active.RaiseCancelled();
                }
                EventHandler handler = OnCancelled;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            });
        }

        private void Finish()
        {
            // Stops a second finish coming from the command or from NavigateNextOrFinish, so
            // OnFinished fires once per instance.
            if (IsFinished)
            {
                return;
            }
            IsFinished = true;
            if (_activeContent != null)
            {
                // The active page is told that it is left, but it remains ActiveContent.
                _activeContent.RaiseNavigatedAway();
            }
            EventHandler handler = OnFinished;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        // The page after the given one: its forward handler's choice, else the next page in order not skipped.
        private NavigationContentViewModel NextForward(NavigationContentViewModel from, bool runHandlers)
        {
            if (from != null && runHandlers)
            {
                // A non-null result from the page's own handler wins and may be any page, even one
                // not in the list.
                NavigationContentViewModel redirect = from.NavigateForward();
                if (redirect != null)
                {
                    return redirect;
                }
            }
            // A page not in the list gives index -1, so the scan restarts from the first page.
            // Example: pages A, B (skipped) and C, moving from A at index 0: i = 1 passes over B,
            // and C is returned.
            int index = from == null ? -1 : _pages.IndexOf(from);
            for (int i = index + 1; i < _pages.Count; i++)
            {
                if (!_pages[i].ShouldSkipForward)
                {
                    return _pages[i];
                }
            }
            return null;
        }

        private void Show(NavigationContentViewModel page, bool remember)
        {
            // A page may send the flow on to another one as it is entered.
            for (int hops = 0; hops < _pages.Count; hops++)
            {
                // Hops are capped at the number of pages, so a cycle of redirects stops on
                // whichever page it has reached instead of looping; a page that names itself or
                // nothing ends the chain.
                NavigationContentViewModel redirect = page.NavigateOnto();
                if (redirect == null || redirect == page)
                {
                    break;
                }
                page = redirect;
            }
            // The redirect chain is resolved before the old page is touched, so only the final
            // target becomes active and is announced.
            NavigationContentViewModel previous = _activeContent;
            if (previous != null)
            {
                if (remember)
                {
                    // Only forward moves push, so the history holds the pages left going forward,
                    // newest on top.
                    _history.Push(previous);
                }
                previous.RaiseNavigatedAway();
            }
            _activeContent = page;
            // Numbering and change notifications come before RaiseNavigatedOnto, so the page's
            // handlers see it already active with its number set.
            UpdatePageNumbers();
            OnPropertyChanged("ActiveContent");
            OnPropertyChanged("NextText");
            page.RaiseNavigatedOnto();
        }

        private void UpdatePageNumbers()
        {
            int start = 0;
            // Looks back from the active page for the nearest CustomStart page. Index 0 is not
            // checked because start already defaults to 0, and an active page that is not in the
            // list leaves the loop empty.
            for (int i = _pages.IndexOf(_activeContent); i > 0; i--)
            {
                if (_pages[i].PageNumberingMode == NavigationContentViewModel.NumberingMode.CustomStart)
                {
                    start = i;
                    break;
                }
            }
            // The first CustomTotal page at or after start closes the counted range and is itself
            // included; without one, the range runs to the last page.
            int end = _pages.FindIndex(start, p => p.PageNumberingMode == NavigationContentViewModel.NumberingMode.CustomTotal);
            // Custom pages and pages skipped going forward are left out of the count. Example:
            // five pages, the third CustomStart and the fourth active, none CustomTotal: the range
            // is pages 3 to 5, all counted, so the fourth page is number 2 of 3.
            List<NavigationContentViewModel> counted = _pages.GetRange(start, (end < 0 ? _pages.Count : end + 1) - start)
                .FindAll(p => p.PageNumberingMode != NavigationContentViewModel.NumberingMode.Custom && !p.ShouldSkipForward);
            int number = counted.IndexOf(_activeContent) + 1;
            // An active page outside the counted list, such as a Custom page, gets IndexOf -1, so
            // number 0 and a null text.
            _activeContent.PageNumberText = number > 0 ? string.Format(Language.PageNumbering, number, counted.Count) : null;
        }

        private void OnUiThread(Action action)
        {
            // Dispatcher is the one captured when the view model was created; from another thread
            // the action is queued, and the caller returns before the navigation happens.
            if (Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, action);
            }
        }
    }
}
