// Stand-in face detector. No package served to this build detects faces, so this plain
// stand-in finds no faces in any frame. The program's frame pipeline calls it as it would call a
// real detector, with the search mode and suppression chosen in the sensor settings.
using System.Drawing;

namespace FaceDetection
{
	/// <summary>Single: stop at the first face; NoOverlap: skip faces inside another; Average:
	/// merge overlapping finds, keeping those found at least Suppression times.</summary>
	public enum FaceSearchMode { Single, NoOverlap, Average }

	public static class FaceDetector
	{
		/// <summary>The faces found in the frame, in frame pixels; this stand-in finds none.</summary>
		public static Rectangle[] Detect(Bitmap frame, FaceSearchMode mode, int suppression)
		{
			return new Rectangle[0];
		}
	}
}
