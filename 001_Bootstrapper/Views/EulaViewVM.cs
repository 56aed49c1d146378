/*
 * Lets the user pick and read a license agreement before installing. On construction a background
 * task parses an XML index from embedded resources into one EulaItem per Country element and wraps
 * the embedded cabinet bytes in a memory stream. On the dispatcher thread it then sorts the items
 * and preselects the one with ID "US_English". Selecting an item extracts its file from the
 * cabinet in the background and loads it as RTF into the view's rich text box on the dispatcher
 * thread. Only one extraction runs at a time, and a result for a stale selection is dropped in
 * favour of the current one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Windows.Input;
using Microsoft.Deployment.Compression;
using Microsoft.Deployment.Compression.Cab;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Bootstrapper.Resources;
using System.Windows;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Bootstrapper.Views
{
    public class EulaViewVM : ExplicitViewModelBase, IView
    {
        private EulaViewV m_view;
        /// <summary>
        /// Shared by every extraction, which locks it and rewinds it before unpacking.
        /// </summary>
        private MemoryStream m_cabStream;
        private MainWindowVM m_owner;
        private BootstrapperApplication m_bootstrapper;
        /// <summary>
        /// Thread that all UI updates and property notifications are marshalled to.
        /// </summary>
        private Dispatcher m_dispatcher; 
        /// <summary>
        /// Non-null while an extraction is in flight; it serves as the guard against starting a
        /// second one.
        /// </summary>
        private Task m_loadEulaTask;
        private EulaItem m_selectedEula;
        /// <summary>
        /// True only after the selected file's RTF was loaded; it gates CanAcceptEula.
        /// </summary>
        private bool m_eulaLoaded = false;

        public override object View
        {
            get
            {
                return this.m_view;
            }
        }

        public List<EulaItem> EulaItems { get; private set; }

        /// <summary>
        /// The loaded flag is reset and announced before the busy check, so Accept is disabled at
        /// once even when this call returns early because another extraction is running.
        /// </summary>
        private void BeginLoadEula(string fileName)
        {
            this.m_eulaLoaded = false;
            this.RaisePropertyChanged("CurrentEulaText"); 
            this.RaisePropertyChanged("CanAcceptEula");

            if (this.m_loadEulaTask != null)
                return;
            this.m_loadEulaTask = new Task(() => 
            {
                // Serializes the seek and unpack, because the stream's position is shared state.
                lock (this.m_cabStream)
                {
                    this.m_cabStream.Seek(0, SeekOrigin.Begin);
                    MemoryStream ms = null; 
                    try
                    {
                        var cab = new CabEngine();
                        // Any failure here leaves ms null, and the completion handler then loads
                        // nothing.
                        using (var stm = cab.Unpack(this.m_cabStream, fileName))
                        {
                            ms = new MemoryStream();
                            stm.CopyTo(ms);
                            ms.Seek(0, SeekOrigin.Begin);
                        }
                    }
                    catch (Exception)
                    {
                        /* Don't worry if this fails, just show no EULA */
                    }

                    /* Hand off to 'main' thread to populate UI */
                    this.m_dispatcher.BeginInvoke(new ThreadStart(() => 
                    {
                        // Cleared on the dispatcher thread before a possible restart below, so the
                        // restart is not blocked by the busy guard.
                        this.m_loadEulaTask = null;

                        // Suppose item A is being extracted and the user picks B: the call for B
                        // returned early, so A's completion finds a different file name and
                        // restarts for B. If the extraction failed for the still-selected file,
                        // nothing loads and Accept stays disabled.
                        if (this.m_selectedEula != null && (ms != null || this.m_selectedEula.FileName != fileName))
                        {
                            if (this.m_selectedEula.FileName == fileName)
                            {
                                this.m_eulaLoaded = true;
                                var rtf = (this.View as EulaViewV).rtfLicense;
                                var range = new TextRange(rtf.Document.ContentStart, rtf.Document.ContentEnd);
                                // Replaces the whole document content with the extracted RTF.
                                range.Load(ms, DataFormats.Rtf);
                            }
                            else
                            {
                                this.BeginLoadEula(this.m_selectedEula.FileName);
                            }
                        }
                        // Raised in every branch so the text and the Accept state always reflect
                        // the final flag.
                        this.RaisePropertyChanged("CurrentEulaText");
                        this.RaisePropertyChanged("CanAcceptEula");
                    }));
                }
            });
            this.m_loadEulaTask.Start();
        }

        public EulaItem SelectedEula
        {
            get
            {
                return m_selectedEula;
            }
            set
            {
                // Reference comparison; re-selecting the same item does not restart extraction.
                if (m_selectedEula == value) return;
                this.m_selectedEula = value;
                this.RaisePropertyChanged("SelectedEula");
                if (this.m_selectedEula != null)
                    this.BeginLoadEula(this.m_selectedEula.FileName);
            }
        }

        public bool CanAcceptEula
        {
            get
            {
                return (this.SelectedEula != null && this.m_eulaLoaded);
            }
        }

        public ICommand AcceptCommand { get; private set; }
        public ICommand DeclineCommand { get; private set; }

        private void InitializeCommands()
        {
            this.AcceptCommand = new CommandBase((p) =>
            {
                this.m_owner.SetView(this.m_owner.InstallView);
            });
            this.DeclineCommand = new CommandBase((p) =>
            {
                // The error view is filled before switching to it, with an empty internal message
                // and code 0.
                this.m_owner.ErrorView.SetError(Strings.Error_Cancelled, "", 0);
                this.m_owner.SetView(this.m_owner.ErrorView);
            });
        }

        #region IView Members

        public void ActivateView()
        {

        }

        public void DeactivateView()
        {
        }

        #endregion


        /// <summary>
        /// Runs on the dispatcher because it raises notifications and setting SelectedEula starts a
        /// load that later touches the view.
        /// </summary>
        private void EndLoadSLAs(IEnumerable<EulaItem> eulas)
        {
            this.m_dispatcher.BeginInvoke(new Action(() =>
            {
                this.EulaItems = eulas.OrderBy(x => x.DisplayName).ToList();
                this.RaisePropertyChanged("EulaItems");
                // If no item has ID "US_English", nothing is selected, no text loads and Accept
                // stays disabled until the user picks one.
                this.SelectedEula = this.EulaItems.FirstOrDefault(x => x.Id == "US_English"); 
            }));
        }

        private void BeginLoadSlas()
        {
            var t = new Task(() =>
            {
                // The index has a LicenseAgreements root with Country elements, each carrying an
                // ID attribute, an InstallSLA element naming the file inside the cabinet, and
                // DisplayName/Name elements keyed by a locale attribute.
                var document = XDocument.Parse(Resources.Resources.SLAIndex);
                var list = new List<EulaItem>();

                var head = document.Element("LicenseAgreements");
                foreach (var country in head.Elements("Country"))
                {
                    var eula = new EulaItem();
                    eula.Id = (string)country.Attribute("ID");
                    eula.FileName = country.Element("InstallSLA").Value;
                    // Prefers the Name whose locale equals App.LanguageCodeIso. For example, with
                    // "de" and no "de" entry, the "Default" name is used instead.
                    var locName = country.Element("DisplayName").Elements("Name").Where(x => x.Attribute("locale").Value == App.LanguageCodeIso).FirstOrDefault();
                    var defName = country.Element("DisplayName").Elements("Name").Where(x => x.Attribute("locale").Value == "Default").FirstOrDefault();

                    if (locName == null)
                        eula.DisplayName = defName.Value;
                    else
                        eula.DisplayName = locName.Value;

                    list.Add(eula);
                }
                // Created before EndLoadSLAs is called, so the stream exists before the first
                // selection starts an extraction.
                this.m_cabStream = new MemoryStream(Resources.Resources.SLA);
                EndLoadSLAs(list);
            });
            t.Start();
        }

        public EulaViewVM(MainWindowVM owner, BootstrapperApplication ba)
        {
            this.m_owner = owner;
            this.m_bootstrapper = ba;
            // With a bootstrapper it uses the dispatcher of the constructing thread, otherwise the
            // WPF application's dispatcher.
            if (ba != null)
                this.m_dispatcher = Dispatcher.CurrentDispatcher;
            else
                this.m_dispatcher = Application.Current.Dispatcher;
            this.InitializeCommands();
            // Items arrive later through the dispatcher, so EulaItems is null until EndLoadSLAs
            // has run.
            this.BeginLoadSlas();
            this.m_view = new EulaViewV() { DataContext = this };
        }
    }

    /// <summary>
    /// One agreement: its index ID, its file name inside the cabinet and its localized display
    /// name.
    /// </summary>
    public class EulaItem
    {
        public string Id { get; set; }
        public string FileName { get; set; }
        public string DisplayName { get; set; }
    }
}
