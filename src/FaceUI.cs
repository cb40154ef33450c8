using System.Collections.Generic;

namespace ZalreVo
{
	/// <summary>
	/// What one camera frame shows: the picture (owned by SensorReadings, disposed once the frame
	/// event returns) and the marks to draw over it, all in displayed pixels.
	/// </summary>
	public class FaceUI
	{
		public System.Drawing.Bitmap CameraFrame;
		public List<HandyRect> Faces = new List<HandyRect>();
		/// <summary>The centre patch whose colour the camera colour block reads.</summary>
		public HandyRect ColourSampleRect;
		/// <summary>Null when movement and saturation processing is off or nothing is saturated.</summary>
		public HSLCentresInfo HSLCentresInfo;
		/// <summary>Null when processing is off or nothing moved.</summary>
		public MovementInfo MovementInfo;
	}

	/// <summary>The centre of the hue band with the most strongly saturated pixels.</summary>
	public class HSLCentresInfo
	{
		public System.Windows.Point BiggestSaturationScaledPixels;
	}

	/// <summary>The centre of the pixels that changed since the last frame.</summary>
	public class MovementInfo
	{
		public System.Windows.Point CentreScaledPixels;
	}
}
