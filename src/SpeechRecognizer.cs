using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Speech.Recognition;

namespace ZalreVo
{
	/// <summary>
	/// Listens on the default microphone with the in-process recogniser and queues the phrases
	/// heard. Problems go into ErrorMessage; the recogniser then stays silent.
	/// </summary>
	public class SpeechRecognizer
	{
		private SpeechRecognitionEngine engine;
		private readonly ConcurrentQueue<string> heard = new ConcurrentQueue<string>();
		private volatile bool restarting;

		public SpeechRecognizer(Config config)
		{
			try
			{
				RecognizerInfo info = SpeechRecognitionEngine.InstalledRecognizers().FirstOrDefault(r => r.Culture.Name == config.SpeechLocale);
				if (info == null)
				{
					info = SpeechRecognitionEngine.InstalledRecognizers().FirstOrDefault();
					if (info == null)
					{
						ErrorMessage = Translator.GetText("No speech recogniser is installed");
						return;
					}
					ErrorMessage = Translator.GetFormat2Text("No speech recogniser for {0}, using {1}", config.SpeechLocale, info.Culture.Name);
				}
				engine = new SpeechRecognitionEngine(info);
				engine.SpeechRecognized += (s, e) => heard.Enqueue(e.Result.Text);
				engine.AudioLevelUpdated += (s, e) => AudioLevel = e.AudioLevel;
				engine.RecognizerUpdateReached += Engine_RecognizerUpdateReached;
				engine.RecognizeCompleted += Engine_RecognizeCompleted;
				engine.SetInputToDefaultAudioDevice();
				SetGrammar(config);
				engine.RecognizeAsync(RecognizeMode.Multiple);
			}
			catch (Exception ex)
			{
				ErrorMessage = ex.Message;
				ShutDown();
			}
		}

		public string ErrorMessage = "";

		/// <summary>The loudness of the microphone, 0-100.</summary>
		public int AudioLevel { get; private set; }

		/// <summary>The oldest phrase heard and not yet read, or "".</summary>
		public string ReadSpeech()
		{
			string phrase;
			return heard.TryDequeue(out phrase) ? phrase : "";
		}

		/// <summary>Forgets what was heard and starts listening afresh, so a phrase begun earlier
		/// is not taken as the answer.</summary>
		public void Restart()
		{
			string phrase;
			while (heard.TryDequeue(out phrase)) { }
			SpeechRecognitionEngine current = engine;
			if (current == null) return;
			try
			{
				restarting = true;
				current.RecognizeAsyncCancel();
			}
			catch (Exception ex)
			{
				LogHelper.LogError("speechrecognizer", ex.Message, ex.StackTrace);
			}
		}

		/// <summary>The small vocabulary words when chosen and given, else dictation.</summary>
		public void SetGrammar(Config config)
		{
			SpeechRecognitionEngine current = engine;
			if (current == null) return;
			string[] words = (config.SmallVocabWords ?? "").Split(',').Select(w => w.Trim()).Where(w => w.Length > 0).ToArray();
			Grammar grammar = config.SmallVocabulary && words.Length > 0
				? new Grammar(new GrammarBuilder(new Choices(words)) { Culture = current.RecognizerInfo.Culture })
				: new DictationGrammar();
			// The grammar can only be swapped while recognition is paused for an update.
			if (current.Grammars.Count > 0)
				current.RequestRecognizerUpdate(grammar);
			else
				current.LoadGrammar(grammar);
		}

		public void ShutDown()
		{
			SpeechRecognitionEngine current = engine;
			engine = null;
			if (current == null) return;
			try
			{
				current.RecognizeAsyncCancel();
				current.Dispose();
			}
			catch (Exception ex)
			{
				LogHelper.LogError("speechrecognizer", ex.Message, ex.StackTrace);
			}
		}

		private void Engine_RecognizerUpdateReached(object sender, RecognizerUpdateReachedEventArgs e)
		{
			try
			{
				SpeechRecognitionEngine current = (SpeechRecognitionEngine)sender;
				current.UnloadAllGrammars();
				current.LoadGrammar((Grammar)e.UserToken);
			}
			catch (Exception ex)
			{
				LogHelper.LogError("speechrecognizer", ex.Message, ex.StackTrace);
			}
		}

		private void Engine_RecognizeCompleted(object sender, RecognizeCompletedEventArgs e)
		{
			if (!restarting || engine == null) return;
			restarting = false;
			try
			{
				((SpeechRecognitionEngine)sender).RecognizeAsync(RecognizeMode.Multiple);
			}
			catch (Exception ex)
			{
				LogHelper.LogError("speechrecognizer", ex.Message, ex.StackTrace);
			}
		}
	}
}
