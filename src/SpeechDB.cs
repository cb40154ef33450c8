#region Using directives
using System.Windows.Forms;
using System.Data.OleDb;

#if __MonoCS__
using System.Data.SqlClient ;
#else
using System.Data.SqlClient;
#endif
#endregion
namespace ZalreVo
{
    public class SpeechDB
    {
        public string Set = string.Empty;
        public string Parameter = string.Empty;
        public string Phrase = string.Empty;
        public SpeechDB(string set, string parameter, string phrase)
        {
            Set = set;
            Parameter = parameter;
            Phrase = phrase;
        }
        public double SetVal(double dflt)
        {
            if (string.IsNullOrEmpty(Set)) return dflt; else
            {
                double newDbl;
                if (double.TryParse(Set, out newDbl)) return newDbl; else return 0.0;
            }
        }
        public double ParameterVal(double dflt)
        {
            if (string.IsNullOrEmpty(Parameter)) return dflt; else
            {
                double newDbl;
                if (double.TryParse(Parameter, out newDbl)) return newDbl; else return 0.0;
            }
        }
    }
}
