/*
 * Two flags and one I2C definition, with no logic of its own.
 */
namespace ZalreVo
{
	public class I2CInput
	{
		public bool Active;
		public bool Started;
		public I2C I2c;
	}
}
