/*
 * Converts HSV colours to RGB, builds a list of named colours with hue numbers, and picks the
 * closest name for a given hue. ColorFromHSV returns black on failure. It records the failure in
 * the static ErrorString and logs it.
 */
namespace ZalreVo {
    using System;
    using System.Collections.Generic;

    public class ColourHelper
    {
        public static System.Drawing.Color ColorFromHSV(double hue, double saturation, double value)
        {

            try
            {
                // Hue is in degrees, split into six 60-degree sectors with f as the position
                // inside the sector. For example, hue 90 with saturation 1 and value 1 gives hi 1,
                // f 0.5, v 255, p 0 and q = t = 128 (127.5 rounds to even), which returns (128,
                // 255, 0). A negative hue gives a negative hi and falls to the last branch.
                int hi = Convert.ToInt32(Math.Floor(hue / 60)) % 6;
                double f = hue / 60 - Math.Floor(hue / 60);

                value = value * 255;
                int v = Convert.ToInt32(value);
                int p = Convert.ToInt32(value * (1 - saturation));
                int q = Convert.ToInt32(value * (1 - f * saturation));
                int t = Convert.ToInt32(value * (1 - (1 - f) * saturation));

                // FromArgb throws when a component is outside 0–255, for example when saturation
                // or value exceeds 1. The catch below then returns Black.
                if (hi == 0)
                    return System.Drawing.Color.FromArgb(255, v, t, p);
                else if (hi == 1)
                    return System.Drawing.Color.FromArgb(255, q, v, p);
                else if (hi == 2)
                    return System.Drawing.Color.FromArgb(255, p, v, t);
                else if (hi == 3)
                    return System.Drawing.Color.FromArgb(255, p, q, v);
                else if (hi == 4)
                    return System.Drawing.Color.FromArgb(255, t, p, v);
                else
                    return System.Drawing.Color.FromArgb(255, v, p, q);
            }
            catch (Exception Ex)
            {
                HandleError(Ex);
                return System.Drawing.Color.Black;
            }
        }
        public static List<ColourName> FillColourList()
        {
            List<ColourName> mainColours = new List<ColourName>();
            // These hue numbers run from 0 to 10 and are compared directly with the hueVal given
            // to GetColourName. They are not degrees.
            mainColours.Add(new ColourName(new Translation("red"), 0));
            mainColours.Add(new ColourName(new Translation("orange"), 0.69));
            mainColours.Add(new ColourName(new Translation("yellow"), 1.53));
            mainColours.Add(new ColourName(new Translation("apple"), 2));
            mainColours.Add(new ColourName(new Translation("lime"), 2.25));
            mainColours.Add(new ColourName(new Translation("green"), 3.06));
            mainColours.Add(new ColourName(new Translation("turquoise"), 4.58));
            mainColours.Add(new ColourName(new Translation("light blue"), 5.06));
            mainColours.Add(new ColourName(new Translation("blue"), 5.81));
            mainColours.Add(new ColourName(new Translation("royal blue"), 6.67));
            mainColours.Add(new ColourName(new Translation("purple"), 7.81));
            mainColours.Add(new ColourName(new Translation("pink"), 8.33));
            mainColours.Add(new ColourName(new Translation("crimson"), 9.14));
            mainColours.Add(new ColourName(new Translation("scarlet"), 9.97));
            mainColours.Add(new ColourName(new Translation("white"), 10));
            foreach (ColourName cn in mainColours)
                cn.Translation.Alt = Translator.GetText(cn.Translation.Key);
            return mainColours;
        }

        public static string GetColourName(List<ColourName> colourList, double hueVal)
        {
            // NaN, zero or a negative hue returns "black". Red, at 0, is reached only for small
            // positive values.
            if (colourList != null && !double.IsNaN(hueVal) && hueVal > 0)
            {
                double closest = double.MaxValue;
                foreach (ColourName ci in colourList)
                {
                    // The first pass finds the smallest distance; the second returns the first
                    // entry at that distance, so ties go to the earlier entry. For example, hue
                    // 1.0 is 0.31 from orange and 0.53 from yellow, so it gives orange.
                    double i = Math.Abs(hueVal - ci.Hue);
                    if (i < closest)
                        closest = i;
                }
                foreach (ColourName ci in colourList)
                {
                    double i = Math.Abs(hueVal - ci.Hue);
                    if (i == closest)
                        return ci.Translation.Alt;
                }
            }
            return Translator.GetText("black");
        }
        static void HandleError(Exception ex)
        {
            ErrorString = "Error is: " + ex.Message + ":" + ex.StackTrace;
            LogHelper.LogError("colorhelper", ex.Message, ex.StackTrace);
        }
        /// <summary>
        /// Static and shared by all callers. It holds only the latest error, since each failure
        /// overwrites it.
        /// </summary>
        public static string ErrorString = string.Empty;
    }
}
