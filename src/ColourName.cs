/*
 * Pairs a translatable colour name with the hue number that GetColourName compares against.
 */
namespace ZalreVo
{
    public class ColourName
    {
        public Translation Translation = null;
        public double Hue = 0;

        public ColourName(Translation translation, double hue)
        {
            this.Translation = translation;
            Hue = hue;
        }
    }
}
