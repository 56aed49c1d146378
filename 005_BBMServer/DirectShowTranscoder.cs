/*
 * Drives a native DirectShow transcode runner for input described by a TranscodeProfile. The
 * constructors run Initialize and then Init, and Validate rejects a profile without an input file,
 * logging before it throws. Duration and position are read from the runner pointer once it exists.
 * A .GRF graph file name is derived from the input file name and a chosen folder, and disposing
 * calls Destroy.
 */
#pragma warning disable 1591

using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Media.Videos.Interface;
using bbt.directshow;

namespace Torrora.Media.Videos.Transcoder
{
	public partial class DirectShowTranscoder : IVideoTranscoder, IDisposable 
	{
				/// <summary>
				/// Static flag shared by every instance of this class, separate from the one in
				/// BBTranscoder.
				/// </summary>
				protected static volatile bool initialized = false;
				protected volatile unsafe TranscodeRunner* m_runner;
		
				protected volatile unsafe DirectShowFilterGraph* m_graph;		
				protected string m_filterPath;
				protected string m_file;
				protected string m_graphFolderPath;
				protected volatile bool m_processing;
	
				/// <summary>
				/// This list also accepts .3G2, which the list in BBTranscoder does not.
				/// </summary>
				private static IList<String> MainConceptExtensions = new List<String>(new String[]
				{
						".3GP",
						".MOV",
						".MP4",
						".M4V",
						".3G2"
				});

				private double m_trackingFps;
		

		protected virtual void Validate(TranscodeProfile profile)
		{
			if (string.IsNullOrEmpty(profile.InputFile))
			{
							LogManager.BBMSLogger.WriteToLog(LogConstants.Transcoder.ProfileValidationFailed, new string[] {"Profile validation failed"});
							throw new ArgumentException();
			}						
		}			
	
		public virtual void SetGraphFolderPath(string graphFolderPath)
		{
			// Null or empty values are ignored, so the previously set folder is kept.
			if (!string.IsNullOrEmpty(graphFolderPath))
			{		
				m_graphFolderPath = graphFolderPath;
			}	
		}
		public DirectShowTranscoder(bool useDirectShowFallback)
		{
			Initialize();			
			Init();			
		}	
		public DirectShowTranscoder()
		{			
			Initialize();
			Init();			
		}
		
		public virtual unsafe long GetDuration()
		{
			long duration = 0;
			// Before a runner exists this returns 0 instead of dereferencing a null pointer;
			// GetCurrentPosition follows the same rule.
			if (m_runner != (TranscodeRunner*)0)
			{
				duration = m_runner->GetDuration();	
			}
			return duration;
		}
			
		public virtual unsafe long GetCurrentPosition()
		{
			long pos = 0;
			if (m_runner != (TranscodeRunner*)0)
			{
				pos = m_runner->GetCurrentPosition();	
			}
			return pos;
		}
				
		public virtual bool IsAvailable()
		{
			return true;
		}
				
		private static bool IsMainConceptExtension(String fileName)
		{
			String extension = System.IO.Path.GetExtension(fileName);
	
			if (!string.IsNullOrEmpty(extension))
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
			byte[] guidBytes = new Byte[16];	
			Marshal.Copy(new IntPtr(guid), guidBytes, 0, guidBytes.Length);
			return new Guid(guidBytes);
		}
			private string GetGraphFileName()
			{
				string graphFileName = "";
				// Example: input clip.mp4 with folder graphs gives graphs\clip.GRF, while an empty
				// folder returns an empty string.
				if (m_graphFolderPath != "")		
				{
					graphFileName = String.Format("{0}.GRF", Path.GetFileNameWithoutExtension(m_file));
									
					graphFileName = Path.Combine(m_graphFolderPath, graphFileName);
				}
				return graphFileName;
			}
		private void LogAndThrowException(String errorMessage, int errorId, string errorObject)
		{
			LogManager.BBMSLogger.WriteToLog(errorId, new string[] {errorMessage});
			// Logs the message under the given id, then throws with errorObject as the parameter
			// name, so callers never continue past this call.
			throw new ArgumentException(errorMessage, errorObject);
		}
				// IDisposable
				protected virtual void Dispose(bool disposing)
				{
				    if (disposing)
				    {
									Destroy();
				    }
				}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
}
}
