/*
 * Static helpers that find a named variable in a list, ignoring case, and turn loosely typed
 * values (double or string) into a double or a display string, falling back to 0 or empty for
 * anything else.
 */
using System.Collections.Generic;

namespace ZalreVo
{
    public class VariableHelper
    {
        public static Variable GetVariable(List<Variable> variables, string key)
        {
            try
            {
                // Yields the first match, or null when none matches; a null list, key or Name
                // throws and is caught, also giving null.
                return variables.Find(x => x.Name.ToUpper() == key.ToUpper());
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the variable value as a double - or 0
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public static double GetValue(object o)
        {
            if (o != null)
            {
                if (o.GetType() == typeof(double))
                    return (double)o;
                if (o.GetType() == typeof(string))
                {
                    double x;
                    // Unparsable strings and other types, such as int, fall through to 0.
                    if (double.TryParse((string)o, out x))
                        return x;
                }
            }
            return 0;
        }


        /// <summary>
        /// Returns the variable as a string - trimming .0
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public static string GetString(object o)
        {
            if (o != null)
            {
                if (o.GetType() == typeof(double))
                {
                    var s = ((double)o).ToString("0.0");
                    // One-decimal rounding decides the form: 3.04 gives "3.0", so it is
                    // reformatted as "3"; 2.5 stays "2.5".
                    if (s.EndsWith("0")) return ((double)o).ToString("0");
                    return s;
                }
                if (o.GetType() == typeof(string))
                    return (string)o;
            }
            return string.Empty;
        }
    }
}
