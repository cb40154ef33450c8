namespace ZalreVo
{
	public class SpeechRecognizer
	{
		public SpeechRecognizer(Config config) { }
		public string ErrorMessage = "";
		public string ReadSpeech() => "";
		public void Restart() { }
		public void SetGrammar(Config config) { }
		public void ShutDown() { }
	}
}
