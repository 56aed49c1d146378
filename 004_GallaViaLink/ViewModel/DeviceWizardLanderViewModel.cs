namespace CalneVio.Shell.ViewModel
{
    using System;
    using CalneVio.Common.ViewModel;

    /// <summary>
    /// A card that blocks a newly connected device's view until its wizard is done.
    /// </summary>
    public abstract class DeviceWizardLanderViewModel : ApplicationContentViewModel
    {
        // A field, so that the derived cards can raise it through Eventer.
        public EventHandler OnFinished;
    }
}
