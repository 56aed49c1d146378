/*
 * Wraps two COM objects, a BBID manager and a peer manager, to track one logged-in principal and
 * that principal's list of peer devices, and publishes changes through two events. Most calls into
 * those COM objects run on a single work-queue thread: public methods wrap an Internal counterpart
 * in a Task, queue its RunSynchronously, block on Wait and unwrap the AggregateException, while
 * COM callbacks and device refreshes queue work without waiting. The constructor starts the queue,
 * creates both COM objects, registers itself as the peer manager's client and restores a principal
 * that already has its peer-to-peer link enabled. Login is CreateLoginSession followed by
 * VerifyLoginSession with the server response, which sets CurrentPrincipal and queues link setup
 * and a device reload; logout clears both principal and device list. The current principal and the
 * device list share one lock, and changes to either raise the matching event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Threading;
using CalneVio.Common;
using Unity;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using log4net;
using CalneVio.Shell;
using CalneVio.Shell.Views;
using ApplicationCommands = CalneVio.Common.Commands.ApplicationCommands;

namespace CalneVio.Services.GalraTro
{
    /// <summary>
    /// Implements the service interface for callers and the peer manager client interface for
    /// callbacks; the peer manager receives this instance through Advise in the constructor.
    /// </summary>
    internal class GalraTroService : IGalraTroService, Interop.PeerManagerLib.IPeerManagerClient4
    {
        /// <summary>
        /// Counts background operations in progress; the queued device refresh and the COM login
        /// and logout handlers raise it with Interlocked.Increment and lower it in finally, so
        /// IsBusy is true while any of them runs.
        /// </summary>
        private int m_busyCount;

        #region events
        /// <summary>
        /// Raised by the CurrentPrincipal setter on every assignment, including to null, and again
        /// when the peer manager reports a principal update.
        /// </summary>
        public event EventHandler OnCurrentPrincipalChanged;
        /// <summary>
        /// Raised after the device list is rebuilt, cleared for a refresh, or dropped on logout;
        /// handlers read PrincipalPeerDevices for the new contents.
        /// </summary>
        public event EventHandler OnPrincipalPeerDevicesChanged;
        #endregion //events

        #region members
        // Using an object with a lock on it, because we can't really take out a lock within
        // a method call on a returned object. A user could be using CurrentPrincipal.EmailAddress, 
        // and it switches principals in the middle. So holding onto the reference directly 
        // isn't maintaining consistency, instead we lock on individual access 
        private object _lockCurrentPrincipal = new object();
        /// <summary>
        /// Read and written through the CurrentPrincipal property, except in
        /// RequestPeerDeviceUpdate, which reads it directly while already holding the lock.
        /// </summary>
        private IGalraTroPrincipal _currentPrincipal;
        /// <summary>
        /// Token returned by Advise; the finalizer passes it to Unadvise and then sets it to null.
        /// </summary>
        private int? _adviseCookie = 0;
        #endregion //members

        /// <summary>
        /// Does not count the blocking create, verify, cancel and logout calls, which hold their
        /// caller instead.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return m_busyCount > 0;
            }
        }

        // principal peer devices
        private List<PrincipalPeerDevice> _principalPeerDevices = null;

        // peermanager members
        private Interop.PeerManagerLib.IBBIDManager3 _bbidManager;
        private Interop.PeerManagerLib.IPeerManager _peerManager;

        // work queue - because bbidmanager isn't thread safe, need to have calling coms access it from
        // a single thread.
        private QueueWorkThread<Action> _workQueue = 
            new QueueWorkThread<Action>("galratroservicethread", handleWorkQueueItem);

                
        /// <summary>
        /// Constructor.  Creates the communication to the bbidmanager via COM.
        /// </summary>
        public GalraTroService()
        {

            //initialize the workqueue
            _workQueue.Start();
            // Stopping the work-queue thread is tied to the application's exit and dispose
            // commands, with the finalizer making a last call to Stop.
            ApplicationCommands.ApplicationExiting.RegisterCommand(new CommandBase(delegate(object args)
            {
                _workQueue.SignalToStop();
            }));
            ApplicationCommands.ApplicationDispose.RegisterCommand(new CommandBase(delegate(object args)
            {
                //If the closing procedure has already started, this has no effect.
                _workQueue.Stop();
            }));

            LogService.Logger.InfoFormat("Creating BBID Service");

            // create the BBIDManager COM object
            try
            {
                // A COM object that lacks IBBIDManager3 yields null here rather than an exception,
                // and the later null checks then treat the service as not available.
                _bbidManager = new Interop.PeerManagerLib.BBIDManager() as Interop.PeerManagerLib.IBBIDManager3;
            }
            catch(Exception ex)
            {
                LogService.Logger.ErrorFormat("Error occurred creating BBID Manager. Error: {0}", ex.ToString());
                // Without the BBID manager the service stays constructed but inert: no peer
                // manager, no client registration, and the login, cancel, verify and logout paths
                // fail with NotAvailable.
                return;
            }

            // create the PeerManager COM object
            try
            {
                _peerManager = new Interop.PeerManagerLib.PeerManager()
                    as Interop.PeerManagerLib.IPeerManager;
            }
            catch (Exception ex)
            {
                LogService.Logger.ErrorFormat("Error occurred creating Peer Manager. Error: {0}", ex.ToString());
                // Returning here leaves _bbidManager set but no peer manager, so nothing is
                // registered and no existing principal is restored.
                return;
            }

            // Register peer manager client
            try
            {
                // Passes this object to the peer manager as its client; a failure is logged and
                // construction goes on to the principal search.
                _adviseCookie = _peerManager.Advise(this);
            }
            catch (Exception e)
            {
                LogService.Logger.Error("[InitializeBbidP2PLink] Advise failed.", e);
            }

            // get all enabled / available BBIDs
            try
            {
                // Hashes of principals whose peer-to-peer link is already enabled, in the order
                // the peer manager returns them.
                string[] bbidP2PLinkHashes = _peerManager.EnabledPeerToPeerLinkBBIDs();
                Interop.PeerManagerLib.IBBIDPrincipals principals = _bbidManager.BBIDPrincipals;

                uint numEnabled = (uint)bbidP2PLinkHashes.Length;
                
                LogService.Logger.ErrorFormat("Logged in users: {0} Enabled users: {1}", principals.Count, numEnabled);

                //find the principal that is the primary and enabled
                for(uint i = 0; i < numEnabled && CurrentPrincipal == null; i++)
                {
                    // The outer loop stops once CurrentPrincipal is set and the break below leaves
                    // this inner loop, so the first enabled hash with a logged-in match wins.
                    // Example: enabled [A, B] and principals [B, A]: i=0 checks j=0 (B, no) and
                    // j=1 (A, match), sets A and stops; B is never looked up.
                    for (uint j = 0; j < principals.Count; j++)
                    {
                        Interop.PeerManagerLib.IBBIDPrincipal ricBBIDPrincipal = principals.Item(j);

                        if (ricBBIDPrincipal.EcoIDHash == bbidP2PLinkHashes[i])
                        {
                            // Setting the property raises OnCurrentPrincipalChanged during
                            // construction, before any caller can have subscribed.
                            CurrentPrincipal = new GalraTroPrincipal(ricBBIDPrincipal);
                            LogService.Logger.InfoFormat("Found valid active p2p principal. {0}", CurrentPrincipal.EmailAddress);
                            // The link for this hash is already enabled, so the queued setup
                            // passes false and only refreshes and reloads the peer devices on the
                            // work thread.
                            _workQueue.QueueWork(() => InitializeBbidP2PLink(false));
                            break;
                        }
                    }
                }

                // Logged only when links exist but none matches a logged-in principal; with no
                // enabled links the service simply starts logged out.
                if (numEnabled > 0 && CurrentPrincipal == null)
                {
                    LogService.Logger.ErrorFormat("Unable to locate valid principal");
                }
            }
            catch (Exception ex)
            {
                LogService.Logger.ErrorFormat("Error occurred accessing valid bbidprincipals. Error: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Runs on the finalizer thread, so after stopping the queue it calls the peer manager
        /// directly instead of queueing the unregister.
        /// </summary>
        ~GalraTroService()
        {
            //Just in case the application commands haven't stopped it, signal the workqueue thread to stop running.
            _workQueue.Stop();
            // cleanup peermanager client
            try
            {
                if (_peerManager != null)
                {
                    if (_adviseCookie != null)
                    {
                        _peerManager.Unadvise((int)_adviseCookie);
                        _adviseCookie = null;
                    }
                    _peerManager = null;
                }
            }
            catch (Exception ex)
            {
                LogService.Logger.ErrorFormat("Error occured during peermanager unadvise.  {0}", ex);
            }
        }

        /// <summary>
        /// Dispatcher delegate to handle queue work
        /// </summary>
        /// <param name="action"></param>
        private static void handleWorkQueueItem(Action action)
        {
            // Called on the queue thread for each queued Action. Queued Task.RunSynchronously
            // calls keep their exceptions inside the Task, so those never reach this call.
            action();
        }

        /// <summary>
        /// Runs InternalCreateLoginSession on the work-queue thread and blocks until it finishes,
        /// keeping the COM call on the same thread as the other queued BBID manager calls.
        /// </summary>
        public IGalraTroLoginSession CreateLoginSession()
        {
            Task<IGalraTroLoginSession> t = new Task<IGalraTroLoginSession>(() =>
            {
                return InternalCreateLoginSession();
            });

            try
            {
                // RunSynchronously executes the task inline on whichever thread dequeues it, and
                // any exception it throws is stored in the task rather than thrown there.
                _workQueue.QueueWork(t.RunSynchronously);
                // Wait blocks this caller until the queue thread has run the task, and throws
                // AggregateException if the task faulted.
                t.Wait();
            }
            catch (AggregateException ex)
            {
                // Rethrowing the inner exception lets callers catch the GalraTroException itself,
                // with its error code, instead of an AggregateException.
                throw ex.InnerException;
            }

            // Result is already available here, because Wait returned without throwing.
            return t.Result;
        }

        /// <summary>
        /// CreateLoginSession runs this on the work-queue thread. It refuses to start while a
        /// principal is current, then asks the BBID manager for a new login session and packages
        /// its outputs.
        /// </summary>
        public IGalraTroLoginSession InternalCreateLoginSession()
        {
            if (_bbidManager == null)
            {
                LogService.Logger.ErrorFormat("[InitializeLoginSession] invalid bbid manager");
                throw new GalraTroException("GalraTroService not available", GalraTroError.NotAvailable);
            }

            // A login session can only be started from the logged-out state; callers must log out
            // first or get AlreadyLoggedIn.
            if (CurrentPrincipal != null)
            {
                LogService.Logger.ErrorFormat("[InitializeLoginSession] There is already an active bbid login.");
                throw new GalraTroException("There is already an active bbid login", GalraTroError.AlreadyLoggedIn);
            }

            string pbszBrandingUrl = null;           // pointer to null-terminated branding URL, if any
            string pbszLoginUrl = null;              // pointer to null-terminated HTML-consumable login UR
            string pbszAppIdParam = null;            // pointer to the null-terminated AppId parameter name
            string pbszLoginPostData = null;         // pointer to the null-terminated HTTP POST login body
            string pbszLoginHeader = null;           // pointer to the null-terminated HTTP POST login header
            int pnLoginToken = 0;                    // login token/handle

            // OAuth is the default; only the exact, case-sensitive value OPENID in
            // LINK_BBID_LOGINTYPE selects OpenID, so unset, empty or lowercase values keep OAuth.
            BbidLoginType bbidLoginType = BbidLoginType.LT_OAUTH;

            try
            {
                string loginTypeEnv = Environment.GetEnvironmentVariable("LINK_BBID_LOGINTYPE");
                if (loginTypeEnv == "OPENID")
                    bbidLoginType = BbidLoginType.LT_OPENID;

                switch (bbidLoginType)
                {
                    case BbidLoginType.LT_OPENID:
                        _bbidManager.CreateBBIDLoginSession("bblink-win", GetServerLocale(), out pbszBrandingUrl, out pbszLoginUrl, out pbszLoginPostData, out pbszAppIdParam, out pnLoginToken);
                        // The OpenID call returns no header, so one is built from the app id
                        // parameter: an Authorization line followed by a form content type and
                        // no-cache directives, each ended with CRLF.
                        pbszLoginHeader = "Authorization: " + pbszAppIdParam + "\r\nContent-Type:application/x-www-form-urlencoded\r\nPragma: no-cache\r\nCache-Control: no-cache, no-store, no-transform, max-age=0\r\n";
                        break;
                    case BbidLoginType.LT_OAUTH:
                        var bbidManager = _bbidManager as Interop.PeerManagerLib.IBBIDManager3;
                        if (bbidManager == null)
                            throw new Exception("Unable to access interface for OAuth authentication");
                        // OAuth hands back the header directly; the two COM calls take their out
                        // parameters in different orders, and each is matched here by name.
                        bbidManager.CreateOAuthBBIDLoginSession("bblink-win", GetServerLocale(), out pbszBrandingUrl, out pbszLoginUrl, out pbszLoginHeader, out pbszLoginPostData, out pbszAppIdParam, out pnLoginToken);
                        break;
                }
            }
            catch (Exception ex)
            {
                LogService.Logger.ErrorFormat("Error occurred creating BBID Login Session. Error: {0}", ex.ToString());
                // Every failure in this block, including the missing-interface exception above,
                // reaches the caller as GalraTroError.Failed; the details go only to the log.
                throw new GalraTroException("CreateBBIDLoginSession failed.", GalraTroError.Failed);
            }

            LogService.Logger.InfoFormat("New BBID Login Session[{0}]: {1}", bbidLoginType.ToString(), pnLoginToken);

            // The branding URL is stored as the session's ReturnUrl; the login token is what
            // cancel and verify later hand back to the BBID manager.
            return new GalraTroLoginSession(bbidLoginType, pbszLoginUrl, pbszBrandingUrl, pbszLoginPostData, pbszLoginHeader, pbszAppIdParam, pnLoginToken);
        }

        /// <summary>
        /// Same blocking pattern as CreateLoginSession: the cancel runs on the work-queue thread
        /// and its GalraTroException reaches this caller unwrapped.
        /// </summary>
        public void CancelLoginSession(IGalraTroLoginSession session)
        {
            // make it synchronous
            Task t = new Task(() =>
            {
                InternalCancelLoginSession(session);
            });

            try
            {
                _workQueue.QueueWork(t.RunSynchronously);
                t.Wait();
            }
            catch (AggregateException ex)
            {
                throw ex.InnerException;
            }
        }


        /// <summary>
        /// Checks run in order: null session, missing BBID manager, then a session not created by
        /// this service; a COM failure while cancelling becomes GalraTroError.Failed.
        /// </summary>
        public void InternalCancelLoginSession(IGalraTroLoginSession session)
        {
            if (session == null)
            {
                throw new GalraTroException("Invalid input.", GalraTroError.InvalidArgument);
            }

            if (_bbidManager == null)
            {
                LogService.Logger.ErrorFormat("[CancelLoginSession] invalid bbid manager");
                throw new GalraTroException("GalraTroService not available", GalraTroError.NotAvailable);
            }

            // Only GalraTroLoginSession carries the token, so any other IGalraTroLoginSession
            // implementation is rejected as InvalidArgument.
            GalraTroLoginSession bbidLoginSession = session as GalraTroLoginSession;
            if (bbidLoginSession == null)
            {
                LogService.Logger.ErrorFormat("[CancelLoginSession] invalid bbid login session");
                throw new GalraTroException("Invalid session", GalraTroError.InvalidArgument);
            }
            LogService.Logger.InfoFormat("Cancelling BBID Login Session: {0}", bbidLoginSession.LoginSessionToken);
            try
            {
                _bbidManager.CancelBBIDLoginSession(bbidLoginSession.LoginSessionToken);
            }
            catch (Exception ex)
            {
                LogService.Logger.ErrorFormat("[CancelBBIDLoginSession] Error cancelling login session.  Error: {0}", ex.ToString());
                throw new GalraTroException("CancelBBIDLoginSession failed.", GalraTroError.Failed);
            }
        }

        /// <summary>
        /// Blocking wrapper; on success the returned principal is also the new CurrentPrincipal.
        /// </summary>
        public IGalraTroPrincipal VerifyLoginSession(IGalraTroLoginSession session, string response)
        {
            Task<IGalraTroPrincipal> t = new Task<IGalraTroPrincipal>(() =>
            {
                return InternalVerifyLoginSession(session, response);
            });

            try
            {
                _workQueue.QueueWork(t.RunSynchronously);
                t.Wait();
            }
            catch (AggregateException ex)
            {
                throw ex.InnerException;
            }

            return t.Result;
        }

        /// <summary>
        /// Checks run in order: manager, null session or response, an existing login, session type;
        /// only then is the response sent to the BBID manager with the session's token.
        /// </summary>
        public IGalraTroPrincipal InternalVerifyLoginSession(IGalraTroLoginSession session, string response)
        {
            if (_bbidManager == null)
            {
                LogService.Logger.ErrorFormat("[VerifyLoginSession] invalid bbid manager");
                throw new GalraTroException("GalraTroService not available", GalraTroError.NotAvailable);
            }

            if (session == null || response == null)
            {
                throw new GalraTroException("Invalid input.", GalraTroError.InvalidArgument);
            }

            if (CurrentPrincipal != null)
            {
                LogService.Logger.ErrorFormat("[VerifyLoginSession] There is already an active bbid login.");
                throw new GalraTroException("There is already an active bbid login", GalraTroError.AlreadyLoggedIn);
            }

            GalraTroLoginSession bbidLoginSession = session as GalraTroLoginSession;
            if (bbidLoginSession == null)
            {
                LogService.Logger.ErrorFormat("[VerifyLoginSession] invalid bbid login session");
                throw new GalraTroException("Invalid session", GalraTroError.InvalidArgument);
            }

            try 
            {
                Interop.PeerManagerLib.IBBIDPrincipal principal = _bbidManager.VerifyBBIDLoginSessionResponse(bbidLoginSession.LoginSessionToken, response);
                if (principal == null)
                {
                    LogService.Logger.ErrorFormat("[VerifyLoginSession] Invalid principal returned.");
                    // Thrown inside the try, so the general catch below logs it and throws an
                    // equivalent Failed exception.
                    throw new GalraTroException("VerifyBBIDLoginSessionResponse failed.", GalraTroError.Failed);
                }

                // Setting the property raises OnCurrentPrincipalChanged on the work-queue thread
                // before this method returns.
                CurrentPrincipal = new GalraTroPrincipal(principal);
                // Queued behind the current task on the same thread, so enabling the link and
                // reloading devices start only after this verification has returned; true enables
                // the peer-to-peer link for the new hash.
                _workQueue.QueueWork(() => InitializeBbidP2PLink(true));
                return CurrentPrincipal;
            }
            catch (COMException cex)
            {
                // ErrorCode holds the HRESULT as an int; unchecked lets this hex literal, which
                // exceeds int.MaxValue, be compared as its negative int value. This one code
                // becomes AccountLocked without logging; other COM errors become Failed.
                if (cex.ErrorCode == unchecked((int)0x88440500))
                {
                    throw new GalraTroException("BBID account is locked", GalraTroError.AccountLocked);
                }

                LogService.Logger.ErrorFormat("[VerifyLoginSession] VerifyBBIDLoginSessionResponse failed.  Error: {0}", cex.ToString());
                throw new GalraTroException("VerifyBBIDLoginSessionResponse failed.", GalraTroError.Failed);
            }
            catch (Exception ex)
            {
                LogService.Logger.ErrorFormat("[VerifyLoginSession] VerifyBBIDLoginSessionResponse failed.  Error: {0}", ex.ToString());
                throw new GalraTroException("VerifyBBIDLoginSessionResponse failed.", GalraTroError.Failed);
            }
        }

        /// <summary>
        /// Blocking wrapper around InternalLogoutCurrentPrincipal, with the same exception
        /// unwrapping as the other wrappers.
        /// </summary>
        public void LogoutCurrentPrincipal()
        {
            Task t = new Task(() =>
            {
                InternalLogoutCurrentPrincipal();
            });

            try
            {
                _workQueue.QueueWork(t.RunSynchronously);
                t.Wait();
            }
            catch (AggregateException ex)
            {
                throw ex.InnerException;
            }
        }
        /// <summary>
        /// Reads the principal under the lock, calls LogoutPrincipal outside it so the COM call
        /// runs without the lock held, then clears principal and device list under the lock.
        /// </summary>
        public void InternalLogoutCurrentPrincipal()
        {
            LogService.Logger.InfoFormat("[LogoutCurrentPrincipal] logout requested");

            if (_bbidManager == null)
            {
                LogService.Logger.ErrorFormat("[LogoutCurrentPrincipal] invalid bbid manager");
                throw new GalraTroException("GalraTroService not available", GalraTroError.NotAvailable);
            }

            GalraTroPrincipal principal = null;

            lock (_lockCurrentPrincipal)
            {
                if (CurrentPrincipal == null)
                {
                    LogService.Logger.ErrorFormat("[LogoutCurrentPrincipal] Current principal null");
                    throw new GalraTroException("GalraTroService not available", GalraTroError.NotLoggedIn);
                }

                principal = CurrentPrincipal as GalraTroPrincipal;

                LogService.Logger.InfoFormat("[LogoutCurrentPrincipal] logout: {0}", principal.EmailAddress);
            }

            try
            {
                // A failing COM logout is only logged; local state is cleared below regardless, so
                // the service reports logged out even when this call throws.
                _bbidManager.LogoutPrincipal(principal.EcoIdHash);
            }
            catch (Exception ex)
            {
                LogService.Logger.ErrorFormat("[LogoutCurrentPrincipal] LogoutPrincipal failed. Exception: {0}", ex.ToString());
            }

            LogService.Logger.InfoFormat("[LogoutCurrentPrincipal] Complete.");

            // Clearing both inside one lock keeps readers from seeing a null principal next to an
            // old device list. The setter re-enters the same lock, which Monitor allows on one
            // thread, so OnCurrentPrincipalChanged is raised while this lock is still held.
            lock (_lockCurrentPrincipal)
            {
                // set the principal back to null
                CurrentPrincipal = null;
                _principalPeerDevices = null;
            }

            // Raised after the lock is released, and after OnCurrentPrincipalChanged from the
            // setter.
            Eventer.Raise(this, OnPrincipalPeerDevicesChanged);
        }
        
        /// <summary>
        /// Called only from queued work. True enables the peer-to-peer link for the current hash,
        /// after a fresh login; false asks the peer manager to refresh devices for a link already
        /// enabled, at startup. Either way errors are logged and the device list is reloaded
        /// afterwards.
        /// </summary>
        private void InitializeBbidP2PLink(bool enableLink)
        {
            // Read once so the whole method works with one principal.
            IGalraTroPrincipal currentPrincipal = CurrentPrincipal;
            if (currentPrincipal == null)
            {
                // The principal is not valid.
                LogService.Logger.Error("[InitializeBbidP2PLink] Get Principal Peer Devices failed. The current BBID principal is not available.");
                return;
            }
            if (enableLink)
            {
                try
                {
                    _peerManager.EnableBBIDPeerToPeerLink(currentPrincipal.EcoIdHash, true);
                }
                catch (Exception e)
                {
                    LogService.Logger.Error("[InitializeBbidP2PLink] EnableBBIDPeerToPeerLink failed.", e);
                }
            }
            else
            {
                try
                {
                    Interop.PeerManagerLib.IPeerDevices peerDevices = null;
                    // The devices returned by this refresh are not used; ReloadPeerDevices below
                    // queries them again.
                    _peerManager.RefreshPeerDevices(currentPrincipal.EcoIdHash, out peerDevices);
                }
                catch (Exception e)
                {
                    LogService.Logger.Error("[InitializeBbidP2PLink] RefreshPeerDevices failed.", e);
                }
            }

            // get the updated peer devices
            ReloadPeerDevices();
        }

        /// <summary>
        /// Fetches the current principal's peer devices from the peer manager and passes them to
        /// UpdatePeerDevices; it runs on the work queue after link setup and on device-update
        /// callbacks.
        /// </summary>
        private void ReloadPeerDevices()
        {
            IGalraTroPrincipal currentPrincipal = CurrentPrincipal;

            if (currentPrincipal == null)
            {
                // The principal is not valid.
                LogService.Logger.Error("[InitializeBbidP2PLink] Get Principal Peer Devices failed. The current BBID principal is not available.");
                return;
            }

            Interop.PeerManagerLib.IPeerDevices peerDevices = null;

            // Get the peer devices from the peer manager
            try
            {
                _peerManager.BBIDPrincipalPeerDevices(currentPrincipal.EcoIdHash, out peerDevices);
                UpdatePeerDevices(currentPrincipal, peerDevices);
            }
            catch (Exception e)
            {
                LogService.Logger.Error("[GetPrincipalPeerDevices] Get the peer devices from the PeerManager is failed.", e);
            }
        }

        /// <summary>
        /// Rebuilds the shared device list from a COM collection for the principal that requested
        /// it. The result is dropped when that principal is no longer current, compared by hash, so
        /// devices fetched before a logout or account switch never attach to the wrong user.
        /// </summary>
        private void UpdatePeerDevices(
            IGalraTroPrincipal principal,
            Interop.PeerManagerLib.IPeerDevices peerDevices)
        {
            lock (_lockCurrentPrincipal)
            {
                if (CurrentPrincipal == null || principal.EcoIdHash != CurrentPrincipal.EcoIdHash)
                {
                    LogService.Logger.Error("[GetPrincipalPeerDevices] Principal that initiated the request is no longer valid.");
                    return;
                }
                // The list object is reused when present; PrincipalPeerDevices hands out copies,
                // so clearing it does not alter lists callers already hold.
                if (_principalPeerDevices == null)
                {
                    _principalPeerDevices = new List<PrincipalPeerDevice>();
                }
                else
                {
                    _principalPeerDevices.Clear();
                }
                // A null or empty collection leaves an empty list, not null: empty means loaded
                // with no devices, while null means not loaded or logged out.
                if (peerDevices == null || peerDevices.Count == 0)
                {
                    LogService.Logger.InfoFormat("[GetPrincipalPeerDevices] The Peer Devices is not available. R: {0}", peerDevices == null ? "<NULL>" : "0");
                }
                else
                {
                    for (uint i = 0; i < peerDevices.Count; i++)
                    {
                        Interop.PeerManagerLib.IPeerDevice peerDevice = peerDevices.Item(i);
                        // Null entries are skipped, so the list can be shorter than Count; a Count
                        // of 3 with item 1 null gives two devices.
                        if (peerDevice == null)
                        {
                            LogService.Logger.Error("[GetPrincipalPeerDevices] The Peer Device is not available.");
                            continue;
                        }
                        _principalPeerDevices.Add(new PrincipalPeerDevice(peerDevice));
                    }
                }
            }

            // Raised outside the lock, and not on the stale-principal return above.
            Eventer.Raise(this, OnPrincipalPeerDevicesChanged);
        }

        /// <summary>
        /// Set only by HandleBbidLogoutEvent; InternalLogoutCurrentPrincipal leaves it unchanged,
        /// so it keeps whatever the last logout callback recorded.
        /// </summary>
        public BBIDLogoutReason LastLogoutReason
        {
            get
            {
                return _lastLogoutReason;
            }
        }

        private BBIDLogoutReason _lastLogoutReason;

        /// <summary>
        /// Current GalraTroPrincipal.  If the user is currently logged in (uses state of underlying IBBIDPrincipal), 
        /// this property returns the IGalraTroPrincipal that can be used to access information about the
        /// logged in user and their devices. 
        /// 
        /// If nobody is logged in, this property will be null.
        /// </summary>
        /// 
        public IGalraTroPrincipal CurrentPrincipal
        {
            get
            {
                lock (_lockCurrentPrincipal)
                {
                    return _currentPrincipal;
                }
            }

            // Raises OnCurrentPrincipalChanged on every assignment, even for the same value or
            // null, after its own lock section ends.
            private set
            {
                lock (_lockCurrentPrincipal)
                {
                    _currentPrincipal = value;

                    if (_currentPrincipal != null)
                    {
                        // Logging reads EmailAddress and EcoIdHash, which call into the COM
                        // principal while the lock is held.
                        LogService.Logger.InfoFormat("Setting new BBIDPrincipal Email: \"{0}\" EcoidHash: \"{1}\"", _currentPrincipal.EmailAddress, _currentPrincipal.EcoIdHash);
                    }
                    else
                    {
                        LogService.Logger.InfoFormat("Clearing bbid principal");
                    }
                }

                Eventer.Raise(this, OnCurrentPrincipalChanged);
            }
        }

        /// <summary>
        /// Returns a copy, or null when devices are not loaded, so callers can enumerate it while
        /// the queue thread rebuilds the shared list.
        /// </summary>
        public List<PrincipalPeerDevice> PrincipalPeerDevices
        {
            get
            {
                lock (_lockCurrentPrincipal)
                {
                    return _principalPeerDevices == null ? null : new List<PrincipalPeerDevice>(_principalPeerDevices);
                }
            }
        }

        /// <summary>
        /// Compares pins case-insensitively after removing leading zeros from both sides. Example:
        /// a device pin 00A1B2 and the query a1b2 become A1B2 and a1b2 and match. A null query
        /// matches only a device whose pin is null, and all-zero pins trim to empty and match each
        /// other.
        /// </summary>
        public bool IsPeerDevice(string devicePin)
        {
            lock (_lockCurrentPrincipal)
            {
                // Answers false before devices are loaded and after logout.
                if (_principalPeerDevices == null)
                    return false;

                foreach (PrincipalPeerDevice device in _principalPeerDevices)
                {
                    if (string.Equals(device.Pin?.TrimStart('0'), devicePin?.TrimStart('0'), StringComparison.OrdinalIgnoreCase))
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Returns false at once, without calling onComplete, when nobody is logged in. Otherwise
        /// it clears the device list, queues a refresh and returns true before that runs;
        /// onComplete later gets true when the refresh finished or the principal had gone, and
        /// false when the peer manager threw.
        /// </summary>
        public bool RequestPeerDeviceUpdate(Action<bool> onComplete)
        {
            lock (_lockCurrentPrincipal)
            {
                if (_currentPrincipal == null)
                {
                    return false;
                }
                else
                {
                    _principalPeerDevices = null;
                    // Raised while the lock is held, unlike the other raises of this event in this
                    // class.
                    Eventer.Raise(this, OnPrincipalPeerDevicesChanged);
                }
            }

            var task = new Task<bool>(
                delegate()
                {
                    Interlocked.Increment(ref m_busyCount);
                    try
                    {
                        // Read again on the queue thread, because a logout queued ahead of this
                        // refresh may already have cleared the principal.
                        IGalraTroPrincipal principal = CurrentPrincipal;
                        if (principal == null)
                        {
                            //there is no principal
                            LogService.Logger.Error("[refreshPeerDevicesDelegate] No bbid principal available.");
                            return true;
                        }

                        Interop.PeerManagerLib.IPeerDevices peerDevices;
                        _peerManager.RefreshPeerDevices(
                            principal.EcoIdHash,
                            out peerDevices);

                        // UpdatePeerDevices drops this result if the principal changed while the
                        // refresh ran.
                        UpdatePeerDevices(principal, peerDevices);

                        return true;
                    }
                    catch (Exception ex)
                    {
                        LogService.Logger.Error("An error occured refreshing your bbid devices.", ex);
                    }
                    finally
                    {
                        Interlocked.Decrement(ref m_busyCount);
                    }

                    return false;
                });
            // Attached before the task is queued; the continuation is scheduled separately from
            // the queue thread, so onComplete is not guaranteed to run on the caller's thread.
            task.ContinueWith(t => onComplete(t.Result));

            _workQueue.QueueWork(task.RunSynchronously);
            return true;
        }

        /// <summary>
        /// Maps the value from RegistryManager.GetInstallerPrimaryLanguageID to the locale code
        /// passed when creating a login session; 2057 gives en-GB and 1046 gives pt-BR, while any
        /// ID not listed, such as 9999, falls back to en.
        /// </summary>
        private static string GetServerLocale()
        {
            switch (RegistryManager.GetInstallerPrimaryLanguageID())
            {
                case 1025: return "ar";
                case 1069: return "eu";
                case 1046: return "pt-BR";
                case 1027: return "ca";
                case 2052: return "zh-CN";
                case 1028: return "zh-TW";
                case 1050: return "hr";
                case 1029: return "cs";
                case 1030: return "da";
                case 1043: return "nl";
                case 2057: return "en-GB";
                case 1035: return "fi";
                case 1036: return "fr";
                case 1110: return "gl";
                case 1031: return "de";
                case 1032: return "el";
                case 1037: return "iw";
                case 1081: return "hi";
                case 1038: return "hu";
                case 1057: return "in";
                case 1040: return "it";
                case 1041: return "ja";
                case 1042: return "ko";
                case 1044: return "no";
                case 1045: return "pl";
                case 2070: return "pt";
                case 1048: return "ro";
                case 1049: return "ru";
                case 1034: return "es";
                case 1053: return "sv";
                case 1054: return "th";
                case 1055: return "tr";
                case 1066: return "vi";
                case 1078: return "af";
                case 1086: return "ms";
                default: return "en";
            }
        }

        #region IPeerManagerClient Members

        /// <summary>
        /// Called by the peer manager on whatever thread it uses; device reloads are queued rather
        /// than run here, while other events are handled inline.
        /// </summary>
        public void HandlePeerManagerUpdate(Interop.PeerManagerLib.PeerManagerEvent evt)
        {
            LogService.Logger.InfoFormat("[HandlePeerManagerUpdate] - Event: {0}", evt);

            switch (evt)
            {
                case Interop.PeerManagerLib.PeerManagerEvent.PeerManagerEvent_PeerDeviceUpdate:
                    _workQueue.QueueWork(() => ReloadPeerDevices());
                    break;

                // The wrapper reads its fields live from the COM principal, so listeners that read
                // CurrentPrincipal again see the update without a new object being created.
                case Interop.PeerManagerLib.PeerManagerEvent.PeerManagerEvent_PrincipalUpdate:
                    // A principal update has happened, possibly an rename.  Notify listeners
                    // that the current principal has changed.
                    Eventer.Raise(this, OnCurrentPrincipalChanged);
                    break;


                case Interop.PeerManagerLib.PeerManagerEvent.PeerManagerEvent_PrincipalLogout:
                case Interop.PeerManagerLib.PeerManagerEvent.PeerManagerEvent_PrincipalLogout_Timeout:
                case Interop.PeerManagerLib.PeerManagerEvent.PeerManagerEvent_PrincipalLogout_PeerRegistrationDenied:
                case Interop.PeerManagerLib.PeerManagerEvent.PeerManagerEvent_PrincipalLogout_PeerDeviceCountExceeded:
                    // All four logout variants are reported as Unknown, which
                    // HandleBbidLogoutEvent records as BBIDLogoutReason.UNKNOWN.
                    HandleBbidLogoutEvent(null, Interop.PeerManagerLib.BbidLogoutReason.BbidLogout_Reason_Unknown);      // bbid hash isn't known for generic PM interface event
                    break;

                // Any other event is logged above and otherwise ignored.
                default:
                    break;
            }         
        }

        /// <summary>
        /// Hands the peer manager the main window's handle, resolved from the application
        /// container, as a 32-bit int.
        /// </summary>
        public void HandleHwndRequest(out int hwnd)
        {
            hwnd = DesktopApplication.Resolver.Resolve<MainWindow>().HWnd.ToInt32();
        }

        /// <summary>
        /// Queued without waiting, so the callback returns at once. A login event for the hash
        /// already current is ignored; otherwise the principal is fetched from the BBID manager,
        /// made current, and its device list filled from the peer manager's PeerDevices collection.
        /// </summary>
        public void HandleBbidLoginEvent(string bbidEcoidHash)
        {
            Task t = new Task(() =>
            {
                try
                {
                    // Incremented inside the try, so the finally below decrements it on the early
                    // returns as well.
                    Interlocked.Increment(ref m_busyCount);

                    if (CurrentPrincipal != null && CurrentPrincipal.EcoIdHash == bbidEcoidHash)
                    {
                        return;
                    }

                    Interop.PeerManagerLib.IBBIDPrincipal principal = _bbidManager.GetPrincipal(bbidEcoidHash);
                    if (principal == null)
                    {
                        LogService.Logger.Error("[HandleBbidLoginEvent] No bbid principal available.");
                        return;
                    }
                    // Replaces any different current principal directly, without a logout step.
                    CurrentPrincipal = new GalraTroPrincipal(principal);

                    // Uses the peer manager's general PeerDevices collection rather than the
                    // per-hash query used by ReloadPeerDevices.
                    UpdatePeerDevices(CurrentPrincipal, _peerManager.PeerDevices);
                }
                catch (Exception ex)
                {
                    LogService.Logger.Error("An error occured refreshing your bbid devices.", ex);
                }
                finally
                {
                    Interlocked.Decrement(ref m_busyCount);
                }
            });

            _workQueue.QueueWork(t.RunSynchronously);
        }

        /// <summary>
        /// Queued without waiting. The hash argument is not compared, so any logout event clears
        /// whichever principal is current; when nobody is logged in nothing happens and
        /// LastLogoutReason keeps its old value.
        /// </summary>
        public void HandleBbidLogoutEvent(string bbidEcoidHash, Interop.PeerManagerLib.BbidLogoutReason reason)
        {
            Task t = new Task(() =>
            {
                Interlocked.Increment(ref m_busyCount);
                try
                {
                    if (CurrentPrincipal == null)
                    {
                        return;
                    }

                    // Only UserRequested is kept distinct; every other reason is recorded as
                    // UNKNOWN.
                    if (reason == Interop.PeerManagerLib.BbidLogoutReason.BbidLogout_Reason_UserRequested)
                    {
                        _lastLogoutReason = BBIDLogoutReason.USER_REQUESTED;
                    }
                    else
                    {
                        _lastLogoutReason = BBIDLogoutReason.UNKNOWN;
                    }

                    CurrentPrincipal = null;
                    _principalPeerDevices = null;
                    // Raised after the setter's OnCurrentPrincipalChanged, the same order
                    // InternalLogoutCurrentPrincipal uses.
                    Eventer.Raise(this, OnPrincipalPeerDevicesChanged);
                }
                finally
                {
                    Interlocked.Decrement(ref m_busyCount);
                }
            });

            _workQueue.QueueWork(t.RunSynchronously);
        }

        /// <summary>
        /// Required by the client interface; service announcements are ignored.
        /// </summary>
        public void HandleServiceAvailable(string service, string protocol, short port, byte[] txt_record, Interop.PeerManagerLib.IPeerDevice device, int flags)
        {
        }

        #endregion //IPeerManagerClient Members

        /// <summary>
        /// Wrapper over a COM principal that reads each field live on every access and turns any
        /// exception into a logged empty string, so these getters return empty values instead of
        /// throwing.
        /// </summary>
        private class GalraTroPrincipal : IGalraTroPrincipal
        {
            private Interop.PeerManagerLib.IBBIDPrincipal _principal;

            public GalraTroPrincipal(Interop.PeerManagerLib.IBBIDPrincipal principal)
            {
                _principal = principal;
                // The log line reads EmailAddress and EcoIdHash, so construction already calls
                // into the COM object.
                LogService.Logger.InfoFormat("Creating new BBIDPrincipal.  Email: \"{0}\" EcoidHash: \"{1}\"", EmailAddress, EcoIdHash);
            }

            internal Interop.PeerManagerLib.IBBIDPrincipal Principal
            {
                get
                {
                    return _principal;
                }
            }

            public string EmailAddress
            {
                get
                {
                    try
                    {
                        return _principal.EmailAddress;
                    }
                    catch (Exception ex)
                    {
                        LogService.Logger.ErrorFormat("Error accessing email address. Error: {0}", ex.ToString());
                    }
                    return "";
                }
            }

            /// <summary>
            /// Returning empty on failure means two principals whose hash reads both fail compare
            /// equal in UpdatePeerDevices and HandleBbidLoginEvent.
            /// </summary>
            public string EcoIdHash
            {
                get
                {
                    try
                    {
                        return _principal.EcoIDHash;
                    }
                    catch (Exception ex)
                    {
                        LogService.Logger.ErrorFormat("Error accessing EcoIdHash. Error: {0}", ex.ToString());
                    }
                    return "";
                }
            }

            public string FirstName
            {
                get
                {
                    try
                    {
                        return _principal.FirstName;
                    }
                    catch (Exception ex)
                    {
                        LogService.Logger.ErrorFormat("Error accessing FirstName. Error: {0}", ex.ToString());
                    }
                    return "";
                }
            }

            public string LastName
            {
                get
                {
                    try
                    {
                        return _principal.LastName;
                    }
                    catch (Exception ex)
                    {
                        LogService.Logger.ErrorFormat("Error accessing LastName. Error: {0}", ex.ToString());
                    }
                    return "";
                }
            }

            public string FullName
            {
                get
                {
                    try
                    {
                        // Concatenation treats null as empty, so a FirstName of Ann with a null
                        // LastName gives "Ann ", and both null give a single space.
                        return _principal.FirstName + " " + _principal.LastName;
                    }
                    catch (Exception ex)
                    {
                        LogService.Logger.ErrorFormat("Error accessing FullName. Error: {0}", ex.ToString());
                    }
                    return "";
                }
            }
        }

        /// <summary>
        /// Immutable holder for one login session: what to load, the post body and header to send,
        /// and the token that identifies the session to the BBID manager.
        /// </summary>
        private class GalraTroLoginSession : IGalraTroLoginSession
        {
            public GalraTroLoginSession(BbidLoginType loginType, string loginUrl, string returnUrl, string loginPostData, string loginHeader, string appidToken, int loginToken)
            {
                LoginType = loginType;
                LoginUrl = loginUrl;
                ReturnUrl = returnUrl;
                LoginPostData = loginPostData;
                AppIdToken = appidToken;
                LoginSessionToken = loginToken;
                LoginHeader = loginHeader;
            }

            public BbidLoginType LoginType { get; private set; }

            public string LoginHeader { get; private set; }

            public string LoginUrl { get; private set; }

            public string ReturnUrl { get; private set; }

            public string LoginPostData { get; private set; }

            public string AppIdToken { get; private set; }

            /// <summary>
            /// Passed to CancelBBIDLoginSession and VerifyBBIDLoginSessionResponse; the service
            /// reaches it by casting the interface back to this class.
            /// </summary>
            public int LoginSessionToken { get; private set; }
        }
    }
}
