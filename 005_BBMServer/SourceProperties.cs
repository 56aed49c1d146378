/*
 * Defines the container format enum and a plain holder for properties read from a source video.
 * These include dimensions, frame rate, bitrates, sample rate, stream counts, duration, a
 * four-character code, audio type GUIDs and a thumbnail. Values go in through Set methods or
 * properties and come back unchanged, with no checks on them.
 */
#pragma warning disable 1591
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Torrora.Media.Videos.Transcoder
{
    public enum ContainerFormat
    {
	        FORMAT_CONTAINER_MP4 = 0,
	        FORMAT_CONTAINER_3GP = 1
    }
    public class SourceProperties
    {
        public SourceProperties()
        {
            m_in_width = 0;
            m_in_height = 0;
            m_in_videoBitrate = 0;
            m_in_fps = 0;
            // The container defaults to 3GP here, unlike a bare ContainerFormat field, which
            // starts at value 0, MP4. The four-character code is not set and stays null.
            m_in_containerFormat = ContainerFormat.FORMAT_CONTAINER_3GP;
            m_in_audioBitrate = 0;
            m_in_audioSampleRate = 0;
            m_in_numberOfStreams = 0;
            m_in_successfulStreams = 0;
            m_in_durationInSeconds = 0;
        }
		
		 /// <summary>
		 /// The GUID properties start as Guid.Empty until set.
		 /// </summary>
		 public System.Guid AudioDecoderClsid
    	{
    			set { this.AudioDecoderClsidField = value; }
    			get { return this.AudioDecoderClsidField; }
		 }

		public System.Guid AudioMajorType
		{
						set { this.AudioMajorTypeField = value; }
						get { return this.AudioMajorTypeField; }
		}

		public System.Guid AudioSubType
		{
						set { this.AudioSubTypeField = value; }
						get { return this.AudioSubTypeField; }
		}

		 /// <summary>
		 /// The bitmap is stored by reference, and this class never disposes it, so whoever sets it
		 /// keeps responsibility for it.
		 /// </summary>
		 public System.Drawing.Bitmap Thumbnail
		 {
			set { this.ThumbnailField = value; }
			get { return this.ThumbnailField; }
		 }
        
        // region Accessors/Mutators
        public uint GetHeight()
        {
            return m_in_height;
        }
        public void SetHeight(uint height)
        {
            m_in_height = height;
        }
        public uint GetWidth()
        {
            return m_in_width;
        }
        public void SetWidth(uint width)
        {
            m_in_width = width;
        }
        public double GetFPS()
        {
            return m_in_fps;
        }
        public void SetFPS(double fps)
        {
            m_in_fps = fps;
        }
        /// <summary>
        /// Bitrates and sample rate are uint here, while the transcoder settings of the same names
        /// are int, so copying between them needs an explicit cast.
        /// </summary>
        public uint GetVideoBitRate()
        {
            return m_in_videoBitrate;
        }
        public void SetVideoBitRate(uint vbr)
        {
            m_in_videoBitrate = vbr;
        }
        public uint GetAudioSampleRate()
        {
            return m_in_audioSampleRate;
        }
        public void SetAudioSampleRate(uint asr)
        {
            m_in_audioSampleRate = asr;
        }
        public uint GetAudioBitRate()
        {
            return m_in_audioBitrate;
        }
        public void SetAudioBitRate(uint abr)
        {
            m_in_audioBitrate = abr;
        }
        /// <summary>
        /// Total streams and successful streams are stored independently; nothing here keeps the
        /// successful count at or below the total.
        /// </summary>
        public uint GetNumberOfStreams()
        {
            return m_in_numberOfStreams;
        }
        public void SetNumberOfStreams(uint numStreams)
        {
            m_in_numberOfStreams = numStreams;
        }
        public uint GetSuccessfulStreams()
        {
            return m_in_successfulStreams;
        }
        public void SetSuccessfulStreams(uint numSuccessfulStreams)
        {
            m_in_successfulStreams = numSuccessfulStreams;
        }
        public ContainerFormat GetContainerFormat()
        {
            return m_in_containerFormat;
        }
        public void SetContainerFormat(ContainerFormat containerFormat)
        {
            m_in_containerFormat = containerFormat;
        }
        public string GetFourCCCode()
        {
            return m_fourcc;
        }
        public void SetFourCCCode(string fourcc)
        {
            m_fourcc = fourcc;
        }
        public long GetDuration()
        {
            return m_in_durationInSeconds;
        }
        /// <summary>
        /// The value is stored as given with no unit conversion.
        /// </summary>
        public void SetDuration(long durationInSeconds)
        {
            m_in_durationInSeconds = durationInSeconds;                
        }
        
        protected uint m_in_width;
        protected uint m_in_height;
        protected double m_in_fps;
        protected uint m_in_videoBitrate;
        protected uint m_in_audioSampleRate;
        protected uint m_in_audioBitrate;
        protected uint m_in_numberOfStreams;
        protected uint m_in_successfulStreams;
        protected ContainerFormat m_in_containerFormat;
		private System.Guid AudioDecoderClsidField;
		private System.Guid AudioMajorTypeField;
		private System.Guid AudioSubTypeField;
		private System.Drawing.Bitmap ThumbnailField;
        protected string m_fourcc;
        protected long m_in_durationInSeconds;
        
        // endregion
    }
}
