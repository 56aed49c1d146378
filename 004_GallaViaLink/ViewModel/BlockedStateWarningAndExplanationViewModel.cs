/*
 * Holds a warning text and an explanation text, both set once at construction, for display as
 * application content.
 */
using CalneVio.Common.ViewModel;

namespace CalneVio.Shell.ViewModel
{
    public class BlockedStateWarningAndExplanationViewModel: ApplicationContentViewModel
    {
        public BlockedStateWarningAndExplanationViewModel(string warningText, string explanationText)
        {
            WarningText = warningText;
            ExplanationText = explanationText;
        }

        public string WarningText { get; private set; }
        public string ExplanationText { get; private set; }
    }
}
