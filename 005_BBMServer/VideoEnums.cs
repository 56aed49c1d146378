/*
 * Enumerations for the kind of input source, how video is fitted to the output size, and scan
 * mode; InputType is visible only inside this assembly.
 */
#pragma warning disable 1591

namespace Torrora.Media.Videos.Transcoder
{
	internal enum InputType
	{
		InputTypeFile = 0,
		InputTypeCamera = 1,
		InputTypeTVTuner = 2,
		InputTypeURL = 3
	}

	public enum VideoResizeMode
	{
		RESIZE_MODE_SCALE = 0,
		RESIZE_MODE_STRETCH = 1,
		RESIZE_MODE_STRIPES = 2,
		RESIZE_MODE_CROP = 3
	}

	public enum VideoScanMode
	{
		SCANMODE_AUTO = 0,
		SCANMODE_PROGRESSIVE = 1,
		SCANMODE_INTERLACED = 2
	}
}
