/*
 * Contract for a file transcoder. It covers probing a source for its properties or a thumbnail,
 * getter and setter pairs for each output setting, and the input and output paths. It also covers
 * progress through duration and position, and running control through Transcode, Stop and Commit.
 */
#pragma warning disable 1591
using System.Drawing;

using Torrora.Media.Videos.Interface;

namespace Torrora.Media.Videos.Transcoder
{
	public interface IFileTranscoder
	{
		SourceProperties GetVideoSettings(string filePath);
		SourceProperties GetVideoSettingsAndThumbnail(string filePath, int offsetInSeconds, int desiredHeight);
		void SetFileInput(string filepath);
		uint GetWidth();
		void SetWidth(uint width);
		uint GetHeight();
		void SetHeight(uint height);
		double GetFPS();
		void SetFPS(double fps);
		int GetVideoBitRate();
		void SetVideoBitRate(int vbr);
		int GetAudioSampleRate();
		void SetAudioSampleRate(int audioSampleRate);
		int GetAudioBitRate();
		void SetAudioBitRate(int abr);
		VideoResizeMode GetResizeMode();
		void SetResizeMode(VideoResizeMode resizeMode);
		VideoScanMode GetScanMode();
		void SetScanMode(VideoScanMode scanMode);
		VideoProfile GetMPEG4Profile();
		void SetMPEG4Profile(VideoProfile mpeg4Profile);
		ContainerFormat GetContainerFormat();
		void SetContainerFormat(ContainerFormat containerFormat);
		string GetOutput();
		void SetOutput(string output);
		long GetDuration();
		long GetCurrentPos();
		Bitmap GetVideoThumbnail(string filePath, int width, int height, int offsetInSeconds, int desiredHeight);
		void Transcode();
		void Stop();
		bool Commit();
		void SetVideoEncoder(VideoEncoder encoder);
	}
}
