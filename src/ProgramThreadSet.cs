using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Media;
using System.Speech.Synthesis;
using System.Windows;
using System.Windows.Controls;

namespace ZalreVo
{
	/// <summary>
	/// The scripts started from the canvas. Threads are added and cleaned on the UI thread; a
	/// finished thread is only marked Deleted by its runner and removed by CleanThreads.
	/// </summary>
	public class ProgramThreadSet
	{
		public List<ProgramThread> ProgramThreadList = new List<ProgramThread>();

		public void CleanThreads()
		{
			ProgramThreadList.RemoveAll(t => t.Deleted);
		}

		public bool IsEdited(Canvas canvas)
		{
			foreach (UIElement child in canvas.Children)
			{
				Block block = BlockHelper.GetBlock(child);
				if (block != null && block.Edited) return true;
			}
			return false;
		}

		public void ClearEdited(Canvas canvas)
		{
			foreach (UIElement child in canvas.Children)
			{
				Block block = BlockHelper.GetBlock(child);
				if (block != null) block.Edited = false;
			}
		}

		private IEnumerable<ProgramThread> LiveThreads => ProgramThreadList.Where(t => !t.Deleted && t.IsRunning);

		/// <summary>
		/// The timer of the newest running script, or a stopped one when none runs.
		/// </summary>
		public Stopwatch GetStopwatch() => LiveThreads.LastOrDefault()?.Stopwatch ?? new Stopwatch();

		/// <summary>
		/// The widest mouth and lips of the running scripts, or the rest values when none runs.
		/// </summary>
		public double MouthOpen() => LiveThreads.Select(t => t.MouthOpen).DefaultIfEmpty(0).Max();
		public double TopLipOpen() => LiveThreads.Select(t => t.TopLipOpen).DefaultIfEmpty(5).Max();
		public double BottomLipOpen() => LiveThreads.Select(t => t.BottomLipOpen).DefaultIfEmpty(5).Max();

		/// <summary>
		/// Signals every script to stop and cuts off speech and sound. The "stop all" block calls
		/// this from a script's own thread, so it never waits for the threads to end and works on a
		/// copy of the list.
		/// </summary>
		public void StopProgramThreadSet(SpeechSynthesizer speechSynthesizer, SoundPlayer soundPlayer)
		{
			foreach (ProgramThread thread in ProgramThreadList.ToArray())
				thread.StopProgram();
			speechSynthesizer.SpeakAsyncCancelAll();
			soundPlayer.Stop();
		}
	}
}
