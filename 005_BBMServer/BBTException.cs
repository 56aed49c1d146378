/*
 * Exception for transcoder errors that carries an integer error code alongside the message. The
 * two constructors taking an hresult store it, and the message-only constructors leave the field's
 * default in place.
 */
#pragma warning disable 1591

using System;

namespace Torrora.Media.Videos.Transcoder
{
	public class BBTException:Exception, IDisposable
	{
		public BBTException(int hresult, String message, Exception innerException): base(message, innerException)
		{
			m_hresult = hresult;
		}
		
		public BBTException(int hresult, String message): base(message)
		{
			m_hresult = hresult;
		}
		
		private int m_hresult = 1359;
	
		public  BBTException(String message, Exception innerException):base(message, innerException)
		{
		}
		public  BBTException(String message):base(message)
		{
		}
		public int  getErrorCode()
		{
		    return m_hresult;
		}
		// IDisposable
		protected virtual void Dispose(bool disposing)  
		{
		}
		/// <summary>
		/// Dispose(bool) is empty, so disposing only suppresses finalization.
		/// </summary>
		public void  Dispose()
		{
		    Dispose(true);
		    GC.SuppressFinalize(this);	    
		} 
 
	}
}
