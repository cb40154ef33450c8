namespace ZalreVo
{
	public class Prosody
	{
		public string Pitch;
		public string Rate;
		public string Volume;
		public string MappedProsodyPitch() => "medium";
		public string MappedProsodyRate() => "1";
		public string MappedProsodyVolume() => "100";
	}
}
