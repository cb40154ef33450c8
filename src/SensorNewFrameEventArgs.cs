/*
 * Event data carrying a FaceUI, whose Frame returns that object's CameraFrame bitmap, or null
 * without one.
 */
using System;

namespace ZalreVo
{
	public class SensorNewFrameEventArgs : EventArgs
	{
		FaceUI faceUI;
		public SensorNewFrameEventArgs(FaceUI faceUI)
		{
			this.FaceUI = faceUI;
		}

		public FaceUI FaceUI
		{
			get { return faceUI; }
			set { faceUI = value; }
		}

		public System.Drawing.Bitmap Frame
		{
			get { return faceUI?.CameraFrame; }
		}
	}
}
