#if __MonoCS__
using System.Data.SqlClient ;
#else
using System.Data.SqlClient;
#endif
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Linq;
namespace ZalreVo
{
    public class SpeechDBHelper
    {
        public static string ErrorString = string.Empty;
        private const string SetCol = "Set";
        private const string ParameterCol = "Parameter";
        private const string PhraseCol = "Phrase";

        public static List<SpeechDB> GetSpeechSet(string name)
        {
            List<SpeechDB> speechSet = new List<SpeechDB>();
            try
            {
                string filePath = Path.Combine(UtilsHelper.GetSpeechPath(), name);
                if (!filePath.EndsWith(".csv")) filePath += ".csv";
                if (File.Exists(filePath))
                {
                    DataTable tbl = ImportExcelCSV(filePath);
                    foreach (DataRow row in tbl.Rows)
                    {
                        SpeechDB newRec = new SpeechDB(NotNullString(row, SetCol, string.Empty), NotNullString(row, ParameterCol, string.Empty), NotNullString(row, PhraseCol, string.Empty));
                        if (!string.IsNullOrEmpty(newRec.Phrase)) speechSet.Add(newRec);
                    }
                }
            }
            catch (Exception Ex)
            {
                HandleError(Ex);
            }
            return speechSet;
        }
        #region Private methods
        /// <summary>
        /// Creates a dataTable from CSV file
        /// </summary>
        /// <param name="filePath">path of CSV file</param>
        /// <returns>Datatable</returns>
        private static DataTable ImportExcelCSV(string filePath)
        {
            DataTable dataTable = new DataTable();
            try
            {
                //Read csv file and split the content based on delimiter  
                string[] csvData = File.ReadAllLines(filePath);

                string[] arrStrColumns;
                int firstRow = 1;
                //first line of a .csv must start with a character A to Z and only be a header line. This way it
                //will cope with any file that starts with other than a character but be valid csv
                if (!string.IsNullOrEmpty(csvData[0]) && !char.IsDigit(csvData[0][0])) arrStrColumns = csvData[0].Split(',');
                else
                {
                    arrStrColumns = new string[]{SetCol, ParameterCol, PhraseCol};
                    firstRow = 0;
                }
                int columnCount = arrStrColumns.GetLength(0);
                //creating columns   
                for (int i = 0; i < columnCount; i++) dataTable.Columns.Add(arrStrColumns[i], typeof(string));
                //Looping thru record and adding to data table excluding the first record when it holds headings 
                for (int i = firstRow; i < csvData.GetLength(0); i++)
                {
                    arrStrColumns = FieldSplit(csvData[i]);
                    //Creating a new record with no of fields we have
                    DataRow dataRow = dataTable.NewRow();
                    for (int j = 0; j < columnCount && j < arrStrColumns.Length; j++) dataRow[j] = arrStrColumns[j];
                    //Each record is added to data table
                    dataTable.Rows.Add(dataRow);
                }
            }
            catch (Exception Ex)
            {
                HandleError(Ex);
            }
            return dataTable;
        }
        /// <summary>
        /// Splits everything by comma but leaves any double quoted elements whole e.g. leaves "Side   Notes, Live   Show   " as one entry   
        /// </summary>
        /// <param name="line">.csv line to split</param>
        /// <returns>fields from a .csv file</returns>
        private static string[] FieldSplit(string line)
        {
            List<string> collection = new List<string>();
            try
            {
                Boolean inquotes = true;
                string multitext = string.Empty;
                foreach (char c in line)
                {
                    if (c == '\"') inquotes = !inquotes;
                    else if (c == ',' && inquotes)
                    {
                        collection.Add(multitext);
                        multitext = string.Empty;
                    }
                    else
                        multitext = multitext + c;
                }
                collection.Add(multitext);
            }
            catch (Exception Ex)
            {
                HandleError(Ex);
            }
            return collection.ToArray();
        }

        private static object GetField(DataRow dr, string field)
        {
            try
            {
                if (dr.Table.Columns.Contains(field)) return dr[field];
            }
            catch (Exception Ex)
            {
                HandleError(Ex);
            }
            return null;
        }
        private static string NotNullString(DataRow dr, string field, string dflt)
        {
            try
            {
                object sObj = GetField(dr, field);
                if (sObj != null)
                {
                    string sVal = sObj.ToString();
                    if (!string.IsNullOrEmpty(sVal)) return sVal;
                }
            }
            catch (Exception Ex)
            {
                HandleError(Ex);
            }
            return dflt;
        }

        private static int IntString(DataRow dr, string field, int dflt)
        {
            try
            {
                object sObj = GetField(dr, field);
                if (sObj != null)
                {
                    string sVal = sObj.ToString();
                    if (!string.IsNullOrEmpty(sVal))
                    {
                        int newInt;
                        if (Int32.TryParse(sVal, out newInt)) return newInt;
                    }
                }
            }
            catch (Exception Ex)
            {
                HandleError(Ex);
            }
            return dflt;
        }
        private static bool BoolString(DataRow dr, string field, bool dflt)
        {
            try
            {
                object sObj = GetField(dr, field);
                if (sObj != null)
                {
                    string sVal = sObj.ToString();
                    if (!string.IsNullOrEmpty(sVal))
                    {
                        bool newBool;
                        if (bool.TryParse(sVal, out newBool)) return newBool;
                    }
                }
            }
            catch (Exception Ex)
            {
                HandleError(Ex);
            }
            return dflt;
        }

        private static void HandleError(Exception ex)
        {
            ErrorString = "Error is: " + ex.Message + ":" + ex.StackTrace;
            LogHelper.LogError("HeadSensor", ex.Message, ex.StackTrace);
        }
        #endregion
    }
}
