using System;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CalneVio.AutoUpdate.Model
{
	/// <summary>
	/// Wrapper over msi.dll that runs installs and patches while an external UI callback turns
	/// installer messages into progress events, message boxes, pausing and cancelling.
	/// </summary>
	public class MsiWrapper
	{

		public MsiWrapper()
		{
			_progress = new InstallProgress();
			// The delegate is kept in a field because native code holds only a function pointer to
			// it; if the delegate were collected, later installer callbacks would call into freed
			// memory.
			_progressHandler = new InstallUiHandlerRecord(MsiUiHandler);
			// Parses formatted progress records such as "1: 2 2: 25 3: 0", giving fields 2, 25, 0
			// and 0; fields 3 and 4 are optional.
			_messageFormat = new Regex(@"1: (\d+) 2: (\d+)(?: 3: (\d+))?(?: 4: (\d+))?", RegexOptions.Compiled);
		}


		#region Constants      
				
		public static readonly uint ERROR_SUCCESS = 0;
		public static readonly uint ERROR_INSTALL_USEREXIT = 1602;
		public static readonly uint ERROR_SUCCESS_REBOOT_REQUIRED = 3010;
		internal const uint ERROR_INSTALLER_ALREADY_RUNNING = 1618;
		internal const uint ERROR_ANOTHER_VERSION_INSTALLED = 1638;
		internal const uint ERROR_CANNOT_INSTALL_IT_POLICY = 1625;
		internal const Int32 IDOK = 1;
		internal const Int32 IDCANCEL = 2;
		internal const Int32 IDNO = 7;

		internal const uint INSTALLUILEVEL_NONE = 2;
		internal const uint INSTALLUILEVEL_SOURCERESONLY = 0x100;

		internal const uint INSTALLTYPE_DEFAULT = 0;
		internal const uint INSTALLTYPE_NETWORK_IMAGE = 0;
		internal const uint INSTALLTYPE_SINGLE_INSTANCE = 0;




		internal const uint INSTALLMESSAGE_FATALEXIT = 0x00000000;   // premature termination, possibly fatal OOM
		internal const uint INSTALLMESSAGE_ERROR = 0x01000000;       // formatted error message
		internal const uint INSTALLMESSAGE_WARNING = 0x02000000;     // formatted warning message
		internal const uint INSTALLMESSAGE_USER = 0x03000000;        // user request message
		internal const uint INSTALLMESSAGE_INFO = 0x04000000;        // informative message for log
		internal const uint INSTALLMESSAGE_FILESINUSE = 0x05000000;  // list of files in use that need to be replaced
		internal const uint INSTALLMESSAGE_RESOLVESOURCE = 0x06000000;  // request to determine
		internal const uint INSTALLMESSAGE_OUTOFDISKSPACE = 0x07000000;  // insufficient disk space
		internal const uint INSTALLMESSAGE_ACTIONSTART = 0x08000000;  // message indicating the start of a script action
		internal const uint INSTALLMESSAGE_ACTIONDATA = 0x09000000;  // message indicating the action data for the script action
		internal const uint INSTALLMESSAGE_PROGRESS = 0x0A000000;    // progress gauge info
		internal const uint INSTALLMESSAGE_COMMONDATA = 0x0B000000;  // sent prior to UI initialization, no string data
		internal const uint INSTALLMESSAGE_INITIALIZE = 0x0C000000;  // sent prior to UI initialization, no string data
		internal const uint INSTALLMESSAGE_TERMINATE = 0x0D000000;  // sent after UI termination, no string data
		internal const uint INSTALLMESSAGE_SHOWDIALOG = 0x0E000000;  // sent prior to display or authored dialog or wizard



		// These are the predefined log modes
		internal const uint INSTALLLOGMODE_FATALEXIT = (1 << (int)(INSTALLMESSAGE_FATALEXIT >> 24));
		internal const uint INSTALLLOGMODE_ERROR = (1 << (int)(INSTALLMESSAGE_ERROR >> 24));
		internal const uint INSTALLLOGMODE_WARNING = (1 << (int)(INSTALLMESSAGE_WARNING >> 24));
		internal const uint INSTALLLOGMODE_USER = (1 << (int)(INSTALLMESSAGE_USER >> 24));
		internal const uint INSTALLLOGMODE_INFO = (1 << (int)(INSTALLMESSAGE_INFO >> 24));
		internal const uint INSTALLLOGMODE_RESOLVESOURCE = (1 << (int)(INSTALLMESSAGE_RESOLVESOURCE >> 24));
		internal const uint INSTALLLOGMODE_OUTOFDISKSPACE = (1 << (int)(INSTALLMESSAGE_OUTOFDISKSPACE >> 24));
		internal const uint INSTALLLOGMODE_ACTIONSTART = (1 << (int)(INSTALLMESSAGE_ACTIONSTART >> 24));
		internal const uint INSTALLLOGMODE_ACTIONDATA = (1 << (int)(INSTALLMESSAGE_ACTIONDATA >> 24));
		internal const uint INSTALLLOGMODE_COMMONDATA = (1 << (int)(INSTALLMESSAGE_COMMONDATA >> 24));
		internal const uint INSTALLLOGMODE_PROPERTYDUMP = 1024; // log only
		internal const uint INSTALLLOGMODE_VERBOSE = 4096;
		internal const uint INSTALLLOGMODE_EXTRADEBUG = 8192;

		internal const uint INSTALLLOGMODE_PROGRESS = (1 << (int)(INSTALLMESSAGE_PROGRESS >> 24));
		internal const uint INSTALLLOGMODE_INITIALIZE = (1 << (int)(INSTALLMESSAGE_INITIALIZE >> 24));
		internal const uint INSTALLLOGMODE_TERMINATE = (1 << (int)(INSTALLMESSAGE_TERMINATE >> 24));
		internal const uint INSTALLLOGMODE_SHOWDIALOG = (1 << (int)(INSTALLMESSAGE_SHOWDIALOG >> 24));
		#endregion


		#region Delegates

		internal delegate int InstallUiHandler(
			IntPtr pvContext,          // context, user-defined value specified with MsiSetExternalUI
			uint iMessageType,         // message type and kind of message box for external handler
			[MarshalAs(UnmanagedType.LPWStr)]string szMessage);   // message text (if record is NULL)

		internal delegate int InstallUiHandlerRecord(
			IntPtr pvContext,         // context, user-defined value specified with MsiSetExternalUI
			uint iMessageType,        // message type and kind of message box for external handler
			UIntPtr hRecord);          // handle to record containing message and parameters

		// Forward progress means that the control should progress forward (0 to 100%)
		//  on INSTALLMESSAGE_PROGRESS 3 FIELD 2 messages; otherwise progress backwards (100 to 0%)
		private int _progressTotal;
		private int _totalTicks;
		private int _ticksPerMessage;
		private bool _enableActionData;
		private bool _forwardProgress;
		/// <summary>
		/// Written by Cancel, Wait and Resume on the caller's thread and read by the callback on
		/// the installer's thread.
		/// </summary>
		private volatile bool _cancelled;
		private volatile bool _wait;
		private InstallProgress _progress;
		private InstallUiHandlerRecord _progressHandler;
		private Regex _messageFormat;

		#endregion

		#region Events

		/// <summary>
		/// Raised from inside the installer callback, so handlers run on the installer's thread and
		/// must marshal to the UI themselves.
		/// </summary>
		public event InstallProgressDelegate InstallProgressChanged;
		#endregion

		#region External Definitions

		[DllImport("user32", CharSet = CharSet.Unicode)]
		internal static extern int MessageBoxW(
			IntPtr hWnd,
			[MarshalAs(UnmanagedType.LPWStr)] string pText,
			[MarshalAs(UnmanagedType.LPWStr)] string pCaption,
			uint uType);

		[DllImport("msi.dll", CharSet = CharSet.Unicode)]
		internal static extern uint MsiInstallProductW(
			[MarshalAs(UnmanagedType.LPWStr)] string szPackagePath,
			[MarshalAs(UnmanagedType.LPWStr)] string szCommandLine);

		[DllImport("msi.dll", CharSet = CharSet.Unicode)]
		internal static extern uint MsiApplyPatchW(
			[MarshalAs(UnmanagedType.LPWStr)] string szPatchPackage,
			[MarshalAs(UnmanagedType.LPWStr)] string szInstallPackage,
			uint eInstallType,
			[MarshalAs(UnmanagedType.LPWStr)] string szCommandLine);

		[DllImport("msi.dll", CharSet = CharSet.Unicode)]
		internal static extern uint MsiEnableLogW(uint dwLogMode,
			[MarshalAs(UnmanagedType.LPWStr)] string szLogFile,
			uint dwLogAttributes);

		// <summary>
		// Set installation UI for current session.
		// </summary>
		[DllImport("msi.dll")]
		internal static extern uint MsiSetInternalUI(uint dwUILevel, ref IntPtr phWnd);

		// <summary>
		// Retrieve the integer value of a field in an MSIHANDLE record.
		// </summary>
		[DllImport("msi.dll")]
		internal static extern int MsiRecordGetInteger(UIntPtr hRecord,
			uint field);

		// <summary>
		// Specify UI handler for selected messages for use by all install sessions.
		// Only one external UI handler is allowed per process - the last call supplying
		// a non-NULL value is the active handler.
		// </summary>
		[DllImport("msi.dll", CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.FunctionPtr)]
		internal static extern InstallUiHandler MsiSetExternalUI(
			[MarshalAs(UnmanagedType.FunctionPtr)]  
			InstallUiHandler puiHandler,
			uint dwMessageFilter,
			IntPtr pvContext);

		// <summary>
		// Specify UI handler for selected messages for use by all install sessions.
		// Only one external UI handler is allowed per process - the last call supplying
		// a non-NULL value is the active handler.
		// </summary>
		[DllImport("msi.dll", CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.FunctionPtr)]
		internal static extern InstallUiHandler MsiSetExternalUIRecord(
			[MarshalAs(UnmanagedType.FunctionPtr)]  
			InstallUiHandlerRecord puiHandler,
			uint dwMessageFilter,
			IntPtr pvContext,
			ref IntPtr ppuiPrevHandler);

		// <summary>
		// Format a record as a string.
		// </summary>
		[DllImport("msi.dll", CharSet = CharSet.Unicode)]
		internal static extern uint MsiFormatRecordW(
			UIntPtr hInstall,
			UIntPtr hRecord,
			IntPtr szResultBuf,
			ref uint pcchResultBuf);
		#endregion	

		#region Public Methods

		// <summary>
		// Enable Windows Installer verbose logging to specified path with specified options.
		// </summary>
		public uint EnableLogging(string logFilePath)
		{
			// Verbose mode only, with no log attributes; the installer error code is returned
			// unchanged.
			return MsiEnableLogW(INSTALLLOGMODE_VERBOSE, logFilePath, 0);
		}

		// <summary>
		// Disable verbose logging previously enabled by call to MsiEnableLogW.
		// </summary>
		public uint DisableLogging()
		{
			// Mode 0 with a null path switches installer logging off.
			return MsiEnableLogW(0, null, 0);
		}

		// <summary>
		// Install or uninstall an application based on an MSI file
		// </summary>
		public uint InstallProduct(string path, string parameters)
		{
			// Clears a cancel left from an earlier run, otherwise the first callback would answer
			// IDCANCEL. The call blocks until the install ends, with callbacks arriving meanwhile.
			this._cancelled = false;
			return MsiInstallProductW(path, parameters);
		}

		// <summary>
		// Applies an update to already installed product or product component
		// </summary>
		public uint ApplyPatch(string path, string parameters)
		{
			this._cancelled = false;
			// A null install package with the default install type applies the patch to the
			// installed products it targets.
			return MsiApplyPatchW(path, null, 0, parameters);
		}

		// <summary>
		// Cancels ongoing install operation
		// </summary>
		public void Cancel()
		{
			// _wait is cleared as well, so a paused callback leaves its sleep loop and can answer
			// IDCANCEL.
			this._wait = false;
			this._cancelled = true;
		}

		// <summary>
		// Pauses an installation until Resume() is called
		// </summary>
		public void Wait()
		{
			this._wait = true;
		}

		// <summary>
		// Resumes installation after Wait() was called
		// </summary>
		public void Resume()
		{
			this._wait = false;
		}

		// <summary>
		// Initialize the MsiWrapper and use internal update viewing process
		// </summary>
		public void SetInternalUI()
		{
			var p = new IntPtr();
			p = new IntPtr();
			// Turns the built-in UI down to source resolution only, leaving other messages to the
			// external handler registered next.
			MsiSetInternalUI(INSTALLUILEVEL_SOURCERESONLY | INSTALLUILEVEL_NONE, ref p);
			var installerPreviousUI = new IntPtr();
			// Any previously registered external handler is replaced and not restored.
			MsiSetExternalUIRecord(this._progressHandler, 0x7FDF, new IntPtr(), ref installerPreviousUI);

		}

		private int MsiUiHandler(IntPtr pvContext, uint iMessageType, UIntPtr hRecord)
		{
			// Blocking here stalls the installer itself, so Wait pauses the install by holding
			// this callback, polling every 50 ms.
			while (_wait)
			{
				System.Threading.Thread.Sleep(50);
			}

			if (_cancelled)
			{
				// Stays in effect for every later message until InstallProduct or ApplyPatch
				// clears it.
				return IDCANCEL;
			}

			// The top byte carries the message type and the low 24 bits the MessageBox button and
			// icon flags, which are passed straight to MessageBoxW.
			uint messageType = iMessageType & 0xff000000;
			uint buttons = iMessageType & 0x00ffffff;

			switch (messageType)
			{
				case INSTALLMESSAGE_FATALEXIT:
				case INSTALLMESSAGE_ERROR:
				case INSTALLMESSAGE_WARNING:
				case INSTALLMESSAGE_USER:
					// Field 1 of the record holds the message number checked below.
					int recordType = MsiRecordGetInteger(hRecord, 1);

					// 1703 = error with rollback
					// 1732 = error without rollback
					if (recordType == 1703 || recordType == 1732)
					{
						// Cancel the installation
						return IDNO;
					}

					// 1610 = Windows Installer Admin Install
					if (recordType == 1610)
					{
						// Don't display prompt
						return IDOK;
					}

					string message = "";

					// When formatting fails the switch breaks and the method returns 0, the same
					// as for unlisted message types.
					if (MsiFormatRecordW(new UIntPtr(), hRecord, out message) == ERROR_SUCCESS)
					{
						// The button the user pressed becomes the answer returned to the
						// installer.
						int result =
							MessageBoxW(IntPtr.Zero, message, Application.ProductName, buttons);

						Logger.Log.Info("User received message from Windows Installer: " + message);
						Logger.Log.Info("User responded with: " + result);

						return result;
					}
					break;

				case INSTALLMESSAGE_INFO:
				case INSTALLMESSAGE_FILESINUSE:
					return 0;

				case INSTALLMESSAGE_RESOLVESOURCE:
					return 0;

				case INSTALLMESSAGE_OUTOFDISKSPACE:
					return IDOK;

				case INSTALLMESSAGE_ACTIONSTART:
					return IDOK;

				case INSTALLMESSAGE_ACTIONDATA:
					// Each action-data message moves the gauge by the step set by a type 1
					// progress message. For example 50 of 200 ticks plus a step of 5 gives 55, so
					// Progress is 27 after truncation.
					if (this._enableActionData && this._totalTicks != 0)
					{
						this._progressTotal += this._ticksPerMessage;
						double pct = 100f * ((double)this._progressTotal / this._totalTicks);
						this._progress.Progress = (int)pct;

						if (this.InstallProgressChanged != null)
						{
							this.InstallProgressChanged(this._progress);
						}
					}
					return IDOK;

				case INSTALLMESSAGE_PROGRESS:
					string progressMessage = "";
					if (MsiFormatRecordW(new UIntPtr(), hRecord, out progressMessage) == ERROR_SUCCESS)
					{
						var field = new int[3];
						if (ParseProgressString(progressMessage, out field))
						{
							switch (field[0] /* messageType */)
							{
								case 0:
									// Total number of progress ticks for the progress-bar for the entire installation
									this._progress.Progress = 0;
									// Type 0 restarts the gauge: field[1] is the total, and
									// field[2] of 0 means counting forward, otherwise down from
									// the total.
									this._totalTicks = field[1];
									this._progressTotal = 0;
									if (field[2] == 0)
									{
										this._forwardProgress = true;
									}
									else
									{
										this._forwardProgress = false;
										this._progressTotal = this._totalTicks; // backward progress goes from 100% down
									}
									break;
								case 1:
									// Number of ticks the progress control should move forward for each INSTALLMESSAGE_ACTIONDATA message
									if (field[2] != 0)
									{
										// The step is taken only when field[2] is nonzero; a zero
										// turns action-data progress off.
										this._ticksPerMessage = field[1];
										this._enableActionData = true;
									}
									else
									{
										this._enableActionData = false;
									}
									break;
								case 2:
									// Number of ticks the progress control should move forward or backward
									if (this._totalTicks != 0)
									{
										if (this._forwardProgress)
										{
											this._progressTotal += field[1];
										}
										else
										{
											// Going backward, the total is clamped at 0 rather
											// than going negative.
											if (this._progressTotal - field[1] > 0)
											{
												this._progressTotal -= field[1];
											}
											else
											{
												this._progressTotal = 0;
											}
										}

										// For example, 150 of 600 ticks gives 25.
										double pct = 100f * ((double)this._progressTotal / this._totalTicks);
										this._progress.Progress = (int)pct;
									}
									break;
								case 3:
									// Ignored for progress-bar calculations
									break;
							}
						}
					}

					// Raised even when formatting or parsing failed, carrying the last Progress
					// value.
					if (this.InstallProgressChanged != null)
					{
						this.InstallProgressChanged(this._progress);
					}
					return IDOK;

				case INSTALLMESSAGE_COMMONDATA:
					return IDOK;

				case INSTALLMESSAGE_INITIALIZE:
					return IDOK;

				case INSTALLMESSAGE_TERMINATE:
					return IDOK;

				case INSTALLMESSAGE_SHOWDIALOG:
					return IDOK;
			}

			return 0;
		}


		#endregion
		#region Helper Methods

		/// <summary>
		/// Always yields four fields. The regex has four groups, and an optional group that did not
		/// match has an empty value, so TryParse fails and its field stays 0. Returns false, with
		/// all zeros, when the text does not match.
		/// </summary>
		private bool ParseProgressString(string message, out int[] field)
		{
			field = new int[4] { 0, 0, 0, 0 };

			// Match the expression, then parse out the different parts
			if (this._messageFormat.IsMatch(message))
			{
				// Start at 1 to skip group 0
				Match matches = this._messageFormat.Match(message);
				for (int i = 1; i < matches.Groups.Count; i++)
				{
					int temp;
					if (Int32.TryParse(matches.Groups[i].Value, out temp))
					{
						field[i - 1] = temp;
					}
				}
				return true;
			}

			return false;
		}

		internal static uint MsiFormatRecordW(UIntPtr hInstall, UIntPtr hRecord, out string szValueBuf)
		{
			// The buffer holds 1024 characters; longer text makes the native call return an error,
			// and the result is then null.
			uint pcchValueBuf = 1024;
			var sb = new string(' ', (int)pcchValueBuf);
			IntPtr ptr = Marshal.StringToBSTR(sb);

			uint ret = MsiFormatRecordW(hInstall, hRecord, ptr, ref pcchValueBuf);
			if (ret == ERROR_SUCCESS)
			{
				// Reads up to the terminator the native call wrote, not the whole space-filled
				// buffer.
				szValueBuf = Marshal.PtrToStringUni(ptr);
			}
			else
			{
				szValueBuf = null;
			}

			// The BSTR is freed on both the success and the failure path.
			Marshal.FreeBSTR(ptr); ptr = IntPtr.Zero;
			return ret;
		}

        #endregion
    }
}
