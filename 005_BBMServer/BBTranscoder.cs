/*
 * Holds output settings for a file transcoder and checks which native encoder filter files are
 * installed. Callers set the input, output and encoding values through the setters, and Validate
 * requires both paths to be set before work starts. The native runner and graph pointers are kept
 * for the transcode itself. Static COM state is shared by every instance: the constructors run
 * InitializeBBT, and FinalizeBBT undoes it while the shared flag is set. Disposing with disposing
 * true calls FinalizeTranscode.
 */
#pragma warning disable 1591
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

using Microsoft.Win32;

using Torrora.Media.Videos.Interface;
using bbt;
using bbt.directshow;

namespace Torrora.Media.Videos.Transcoder
{
	public partial class BBTranscoder : IFileTranscoder, IDisposable 
	{
			/// <summary>
			/// Shared by all instances; FinalizeBBT calls CoUninitialize only while this is true
			/// and then clears it, so a second call does nothing.
			/// </summary>
			protected static volatile bool initialized = false;
			/// <summary>
			/// The native pointers are volatile, so each read fetches the current value instead of
			/// a cached one.
			/// </summary>
			protected volatile unsafe GraphRunner* m_pRunner;
		  protected volatile unsafe TranscodeRunner* m_runner;	
			
			
			protected volatile unsafe DirectShowFilterGraph* m_graph;
			protected string m_filterPath;
			
			protected string m_file;
			protected string m_output;
			protected volatile bool m_processing;
			
			// settings
			protected bool m_applyDebugOptions = false;
			protected bool m_useDirectShowFallback = false;
			protected uint m_width = 0;
			protected uint m_height = 0;
			protected double m_fps = 0;
			protected int  m_vbr = 0;
			protected int  m_audioSampleRate = 0;
			protected int  m_abr = 0;
			/// <summary>
			/// Fields without initializers start at enum value 0, which is RESIZE_MODE_SCALE here
			/// and FORMAT_CONTAINER_MP4 for the container format.
			/// </summary>
			protected VideoResizeMode m_resizeMode;
			protected VideoScanMode m_scanMode = VideoScanMode.SCANMODE_AUTO;
			protected VideoProfile m_profile = VideoProfile.MPEG4_SP_LEVEL0;
			protected ContainerFormat m_containerFormat;
			protected VideoEncoder m_videoEncoder;
	
			/// <summary>
			/// Upper-case extensions that UseMainConcept compares against after upper-casing the
			/// file's extension.
			/// </summary>
			private static IList<String> MainConceptExtensions = new List<String>(new String[]
			{
					".3GP",
					".MOV",
					".MP4",
					".M4V"		
			});

			private double m_trackingFps;

			[DllImport("ole32.dll")]
			private static extern void CoUninitialize();
		
		
		
		protected virtual void Validate()
		{
			// Both the input and output paths must be non-empty; a null or empty value raises an
			// ArgumentException with no message.
			if (String.IsNullOrEmpty(m_output) || String.IsNullOrEmpty(m_file))
			{
				throw new ArgumentException();
			}
			
		}
			
		public static void FinalizeBBT()
		{
			if(initialized)
			{
				CoUninitialize();
				initialized = false;
			}
			
		}
		
		public static EncoderStatus ValidateEncoders()
		{
		    // Opens the key read-only. A missing key gives null, which leaves every flag false.
		    using (Microsoft.Win32.RegistryKey transcoderKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Research In Motion\GallaViaTranscoder", false))
		    {
		        string filterpath = null;
		 	
		        if (transcoderKey != null)
		            filterpath = (string)transcoderKey.GetValue("LoadFrom");
		        
		        EncoderStatus encStatus = new EncoderStatus();      
		        		
		        // The stored path is joined to the file names by plain concatenation, so it only
		        // finds the files if it ends with a backslash.
		        if (filterpath != null)
		        {
		        	// The MPEG-4 flag needs its encoder file plus both shared filter files, the
		        	// AAC flag needs two files of its own, and the multiplexer flag needs one
		        	// file.
		        	bool commonFilesAvailable = (File.Exists(String.Concat(filterpath, "mciscaler.ax"))
													&& File.Exists(String.Concat(filterpath, "mcfrc.ax")));
		            encStatus.Mpeg4Encoder 		= (File.Exists(String.Concat(filterpath, "mcm4ve.ax"))
									&& commonFilesAvailable);
		            encStatus.AacEncoder 		= (File.Exists(String.Concat(filterpath, "mcar.ax"))
									&& File.Exists(String.Concat(filterpath, "mceaac.ax")));
		            encStatus.Mp4Multiplexer = File.Exists(String.Concat(filterpath, "mcmp4mux.ax"));
		        }
		        return encStatus;
		    }
		}
		
		/// <summary>
		/// Runs shared initialization and instance Init first, then records whether fallback is
		/// allowed; the parameterless form sets fallback to true.
		/// </summary>
		public BBTranscoder(bool useDirectShowFallback)
		{			
			InitializeBBT();			
			Init();			
			m_useDirectShowFallback = useDirectShowFallback;			
			
		}	
		public BBTranscoder()
		{			
			InitializeBBT();			
			Init();					
			m_useDirectShowFallback = true;
		}
		
		
		public virtual void SetFileInput(string filepath)
		{
			this.m_file = filepath;
		}
		public  bool GetApplyDebugOptions()
		{
			return m_applyDebugOptions;
		}
		public  void SetApplyDebugOptions( bool applyDebugOptions)
		{
			this.m_applyDebugOptions = applyDebugOptions;
		}
		public virtual uint GetWidth()
		{		
			return m_width;
		}
		
		public virtual void SetWidth(uint width)
		{
			this.m_width = width;
		}
		public virtual uint GetHeight()
		{
			return m_height;
		}
		
		public virtual void SetHeight(uint height)
		{
			this.m_height = height;
		}
		
		public virtual double GetFPS()
		{
			return m_fps;
		}
		
		public virtual void SetFPS(double fps)
		{
			this.m_fps = fps;
		}
		
		public virtual int GetVideoBitRate()
		{
			return m_vbr;
		}
		public virtual void SetVideoBitRate(int vbr)
		{
			this.m_vbr = vbr;
		}
		public virtual int GetAudioSampleRate()
		{
			return m_audioSampleRate;
		}
		
		public virtual void SetAudioSampleRate(int audioSampleRate)
		{
			this.m_audioSampleRate = audioSampleRate;
		}
		public virtual int GetAudioBitRate()
		{
			return m_abr;
		}
		
		public virtual void SetAudioBitRate(int abr)
		{
			this.m_abr = abr;
		}
		public virtual VideoResizeMode GetResizeMode()
		{
			return m_resizeMode;
		}
		
		public virtual void SetResizeMode(VideoResizeMode resizeMode)
		{
			this.m_resizeMode = resizeMode;
		}
		public virtual VideoScanMode GetScanMode()
		{
			return m_scanMode;
		}
		
		public virtual void SetScanMode(VideoScanMode scanMode)
		{
			this.m_scanMode = scanMode;
		}
		public virtual VideoProfile GetMPEG4Profile()
		{
			return m_profile;
		}
		
		public virtual void SetMPEG4Profile( VideoProfile mpeg4Profile)
		{
			this.m_profile = mpeg4Profile;
		}
		public virtual ContainerFormat GetContainerFormat()
		{
			return m_containerFormat;
		}
		
		public virtual void SetContainerFormat(ContainerFormat containerFormat)
		{
			this.m_containerFormat = containerFormat;
		}
		public virtual string GetOutput()
		{
			return m_output;
		}
		
		public virtual void SetOutput(string output)
		{
			this.m_output = output;
		}
		public virtual void SetVideoEncoder(VideoEncoder encoder)
		{
			this.m_videoEncoder = encoder;
		}
				
		private static bool UseMainConcept(String fileName)
		{
			// GetExtension returns only the last extension with its dot, so movie.final.mp4 gives
			// .mp4, which is upper-cased to .MP4 and matched. A name with no extension gives an
			// empty string and returns false.
			String extension = System.IO.Path.GetExtension(fileName);
	
			if (!String.IsNullOrEmpty(extension))
			{
				if (MainConceptExtensions.Contains(extension.ToUpperInvariant()))
				{
					return true;
				}
			}
	
			return false;
		}
		private unsafe Guid UnmanagedGUIDToGuid(_GUID* guid)
		{
			// Copies the 16 raw bytes of the native GUID. The Guid(byte[]) constructor reads them
			// in the same field and byte order a GUID has in memory on little-endian Windows.
			byte[] guidBytes = new Byte[16];	
			Marshal.Copy(new IntPtr(guid), guidBytes, 0, guidBytes.Length);
			return new Guid(guidBytes);
		}
		
		// IDisposable
		protected virtual void Dispose(bool disposing)
		{
			// FinalizeTranscode runs only when disposing is true.
			if (disposing)
			{
      			FinalizeTranscode();
			}
		}
		
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		
	}
}
