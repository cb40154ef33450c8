using System.Collections.Generic;
using System.Diagnostics;
using System.Media;
using System.Speech.Synthesis;
using System.Windows.Controls;

namespace ZalreVo
{
	public class ProgramThreadSet
	{
		public List<ProgramThread> ProgramThreadList = new List<ProgramThread>();
		public void CleanThreads() { }
		public bool IsEdited(Canvas canvas) => false;
		public void ClearEdited(Canvas canvas) { }
		public Stopwatch GetStopwatch() => new Stopwatch();
		public double MouthOpen() => 0;
		public double TopLipOpen() => 5;
		public double BottomLipOpen() => 5;
		public void StopProgramThreadSet(SpeechSynthesizer speechSynthesizer, SoundPlayer soundPlayer) { }
	}
}
