using System.Collections.Generic;

namespace ZalreVo
{
	public class FaceUI
	{
		public System.Drawing.Bitmap CameraFrame;
		public List<HandyRect> Faces = new List<HandyRect>();
		public HandyRect ColourSampleRect;
		public HSLCentresInfo HSLCentresInfo;
		public MovementInfo MovementInfo;
	}

	public class HSLCentresInfo
	{
		public System.Windows.Point BiggestSaturationScaledPixels;
	}

	public class MovementInfo
	{
		public System.Windows.Point CentreScaledPixels;
	}
}
