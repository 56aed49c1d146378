/*
 * Extends the WinForms WebBrowser so that callers can see and cancel navigations and navigation
 * errors the base control doesn't surface. When the control creates its event sink, it also
 * connects a BrowserEventSink to the browser's DWebBrowserEvents2 connection point. COM events
 * land on the sink, which forwards them to OnBeforeNavigate2 or OnNavigateError. Those methods
 * raise the public events and return the handlers' Cancel to the browser. DetachSink disconnects
 * the sink before the base control removes its own.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Torrora.Common.Utilities.Net;

namespace CalneVio.Common.Controls
{
    /// <summary>
    /// A WinForms WebBrowser that also raises the browser's BeforeNavigate2 (with the URL and the posted data;
    /// cancellable) and NavigateError events. Navigations to a scheme registered with
    /// AsyncPluggableProtocol.ProtocolFactory go to its handler instead.
    /// </summary>
    public class ExtendedWebBrowser : WebBrowser
    {
        /// <summary>
        /// Non-null only while the sink is connected; DetachSink uses it to disconnect.
        /// </summary>
        private AxHost.ConnectionPointCookie _cookie;
        private BrowserEventSink _sink;

        public event EventHandler<BeforeNavigate2EventArgs> BeforeNavigate2;
        public event EventHandler<WebBrowserNavigateErrorEventArgs> NavigateError;

        public class BeforeNavigate2EventArgs : CancelEventArgs
        {
            public BeforeNavigate2EventArgs(Uri uri, string postData)
            {
                Uri = uri;
                PostData = postData;
            }

            public Uri Uri { get; private set; }
            public string PostData { get; private set; }
        }

        public class WebBrowserNavigateErrorEventArgs : CancelEventArgs
        {
            public WebBrowserNavigateErrorEventArgs(string url, int statusCode)
            {
                Url = url;
                StatusCode = statusCode;
            }

            public string Url { get; private set; }
            public int StatusCode { get; private set; }
        }

        /// <summary>
        /// The base sink is created first, then ConnectionPointCookie advises the browser's ActiveX
        /// object with _sink for the DWebBrowserEvents2 interface.
        /// </summary>
        protected override void CreateSink()
        {
            base.CreateSink();
            _sink = new BrowserEventSink(this);
            _cookie = new AxHost.ConnectionPointCookie(ActiveXInstance, _sink, typeof(DWebBrowserEvents2));
        }

        protected override void DetachSink()
        {
            if (_cookie != null)
            {
                // Disconnect stops the events. Nulling the cookie keeps a second DetachSink from
                // disconnecting again.
                _cookie.Disconnect();
                _cookie = null;
            }
            base.DetachSink();
        }

        internal bool OnBeforeNavigate2(string url, object postData)
        {
            Uri uri;
            // A relative or malformed URL leaves uri null. The event then still fires, with a null
            // Uri.
            Uri.TryCreate(url, UriKind.Absolute, out uri);
            // When ProtocolFactory.Handle returns true for the URL, the browser's own navigation
            // is cancelled and no BeforeNavigate2 event is raised.
            if (uri != null && AsyncPluggableProtocol.ProtocolFactory.Handle(url))
            {
                return true;
            }
            // A byte array is decoded as UTF-8 with trailing NUL characters trimmed, so a body
            // "a=1\0" arrives as "a=1". Any other value gives null PostData.
            byte[] bytes = postData as byte[];
            BeforeNavigate2EventArgs args = new BeforeNavigate2EventArgs(uri, bytes == null ? null : Encoding.UTF8.GetString(bytes).TrimEnd('\0'));
            // Copying the delegate before the null check means the call can't hit a handler that
            // was removed in between.
            EventHandler<BeforeNavigate2EventArgs> handler = BeforeNavigate2;
            if (handler != null)
            {
                handler(this, args);
            }
            // Cancel starts false, so with no handler the navigation goes ahead.
            return args.Cancel;
        }

        internal bool OnNavigateError(string url, int statusCode)
        {
            WebBrowserNavigateErrorEventArgs args = new WebBrowserNavigateErrorEventArgs(url, statusCode);
            EventHandler<WebBrowserNavigateErrorEventArgs> handler = NavigateError;
            if (handler != null)
            {
                handler(this, args);
            }
            return args.Cancel;
        }

        /// <summary>
        /// The IID and DispIds must match the browser's own event interface. Calls arrive through
        /// IDispatch by DispId, so parameter order matters here but the method names don't.
        /// </summary>
        [ComImport, Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeLibType(TypeLibTypeFlags.FHidden)]
        private interface DWebBrowserEvents2
        {
            [DispId(250)]
            void BeforeNavigate2([In, MarshalAs(UnmanagedType.IDispatch)] object pDisp, [In] ref object url, [In] ref object flags,
                [In] ref object targetFrameName, [In] ref object postData, [In] ref object headers, [In, Out] ref bool cancel);

            [DispId(271)]
            void NavigateError([In, MarshalAs(UnmanagedType.IDispatch)] object pDisp, [In] ref object url, [In] ref object frame,
                [In] ref object statusCode, [In, Out] ref bool cancel);
        }

        /// <summary>
        /// ClassInterfaceType.None exposes only DWebBrowserEvents2 to COM. StandardOleMarshalObject
        /// makes COM calls reach the sink through the standard OLE marshaler.
        /// </summary>
        [ClassInterface(ClassInterfaceType.None)]
        private class BrowserEventSink : StandardOleMarshalObject, DWebBrowserEvents2
        {
            private readonly ExtendedWebBrowser _browser;

            public BrowserEventSink(ExtendedWebBrowser browser)
            {
                _browser = browser;
            }

            public void BeforeNavigate2(object pDisp, ref object url, ref object flags, ref object targetFrameName, ref object postData, ref object headers, ref bool cancel)
            {
                // Writing through the ref cancel parameter is how the browser learns whether to
                // stop.
                cancel = _browser.OnBeforeNavigate2(url as string, postData);
            }

            public void NavigateError(object pDisp, ref object url, ref object frame, ref object statusCode, ref bool cancel)
            {
                // The status code arrives boxed, and any value that isn't an int is passed on as
                // 0.
                cancel = _browser.OnNavigateError(url as string, statusCode is int ? (int)statusCode : 0);
            }
        }
    }
}
