/*
 * Loads an .xlsx workbook and turns its employee sheet into anonymous objects. ReadExcel must run
 * first: it reads each sheet with its first row as column names, then fills three lookup tables
 * from the first sheet that map sheet names to numbers, yes/no words to booleans, and role names
 * to ids. ReadEmployees finds the sheet mapped to number 1 and converts its rows, and CloseExcel
 * drops the data and closes the reader.
 */
using Excel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using RenvoVel.Model;
using System.IO;


namespace RenvoVel.Helpers
{
    public class ExcelManager
    {
        /// <summary>
        /// Sheet numbers as listed in the translation sheet; GetSheetData looks up the name that
        /// carries each number.
        /// </summary>
        class ImportSheets{
            public static int Employees = 1;
            public static int Workplans = 2;
        }

        private IExcelDataReader _excelReader;
        private DataSet _ds;

        /// <summary>
        /// Empty until ReadExcel runs SetDictionaries, which fills them from columns 0–1, 3–4 and
        /// 6–7 of the first sheet.
        /// </summary>
        Dictionary<String, Int32> SheetsDict;
        Dictionary<String, Boolean> YesNoDict;
        Dictionary<String, Int32> RolesDict;

        private IEnumerable<DataRow> GetSheetData(Int32 index)
        {
            var key = SheetsDict.Where(x => x.Value == index).Select(x => x.Key)
                .FirstOrDefault();

            // A sheet name with no matching table gives no rows.
            if (_ds.Tables[key] == null) return new List<DataRow>();
           
            return _ds.Tables[key].Rows.Cast<DataRow>()
                    .Where(row => row.ItemArray.Any(x => x != null && !string.IsNullOrWhiteSpace(x as String)));
        }

        internal void ReadExcel(String path)
        {
            // The file opens read-only and is released through CloseExcel, or here when no
            // reader can be made of it.
            FileStream stream = File.Open(path, FileMode.Open, FileAccess.Read);
            try
            {
                _excelReader = ExcelReaderFactory.CreateOpenXmlReader(stream);
            }
            catch
            {
                stream.Dispose();
                throw;
            }

            // Must be set before AsDataSet, or the header row would be read as data.
            _excelReader.IsFirstRowAsColumnNames = true;
            _ds = _excelReader.AsDataSet();

            SetDictionaries();
        }

        private void SetDictionaries()
        {
            //first, fill dictionaries from translation sheet
            SheetsDict = new Dictionary<string, int>();
            YesNoDict = new Dictionary<string, bool>();
            RolesDict = new Dictionary<string, int>();
            
            var rows = _ds.Tables[0].Rows.Cast<DataRow>()
                    .Where(row => row.ItemArray.Any(x => x != null && !string.IsNullOrWhiteSpace(x as String)));

            // Each of the three pairs is read independently, so one row may fill any of the
            // tables. A duplicate name makes Add throw, and a value that will not parse makes
            // Parse throw, both out of ReadExcel.
            foreach (DataRow row in rows)
            {
                if (row[0] != DBNull.Value && row[1] != DBNull.Value) SheetsDict.Add(row[0].ToString(), int.Parse(row[1].ToString()));
                if (row[3] != DBNull.Value && row[4] != DBNull.Value) YesNoDict.Add(row[3].ToString(), bool.Parse(row[4].ToString()));
                if (row[6] != DBNull.Value && row[7] != DBNull.Value) RolesDict.Add(row[6].ToString(), int.Parse(row[7].ToString())); 
            }
        }

        internal Object ReadEmployees()
        {
            var rows = GetSheetData(ImportSheets.Employees);

            // Columns are code, phone, name, role name and yes/no word. An unknown role gives 0,
            // and an unknown yes/no word gives null because of the nullable cast before
            // FirstOrDefault.
            return rows.Select(x =>
                new {
                    Code = CastToString(x[0]),
                    Phone = CastToPhoneNumber(x[1]),
                    Name = CastToString(x[2]),
                    RoleId = RolesDict.Where(r => r.Key == CastToString(x[3]))
                            .Select(r => r.Value).FirstOrDefault(),
                    IsActive = YesNoDict.Where(r => r.Key == CastToString(x[4]))
                            .Select(r => ((Nullable<Boolean>)r.Value)).FirstOrDefault()
                }
            ).ToList();
        }

        internal void CloseExcel()
        {
            // Failures, for example when no reader was ever opened, are swallowed.
            try
            {
                _ds = null;
                _excelReader.Close();
            }
            catch { }
        }

        private string CastToString(object obj)
        {
            // Null or blank cells give null; otherwise the text is returned trimmed.
            if (obj == null || string.IsNullOrWhiteSpace(obj.ToString())) return null;

            var result = obj.ToString();
            try
            {
                if(obj is Double && result.Contains("."))
                    result = int.Parse(result).ToString();
            }
            catch
            {
                result = result.ToString();
            }
            return result.Trim();
        }

        private int? CastToInt(object obj)
        {
            int result;
            return obj != null && int.TryParse(obj.ToString(), out result) ? result : (int?)null;
        }

        private bool? CastToBool(object obj)
        {
            bool result;
            var resultStr = CastToString(obj);
            return resultStr != null && bool.TryParse(resultStr, out result) ? result : (bool?)null;
        }

        private TimeSpan? CastToTimeSpan(object obj)
        {
            TimeSpan result;
            return obj != null && TimeSpan.TryParse(obj.ToString(), out result) ? result : (TimeSpan?)null;
        }

        private String CastToPhoneNumber(object obj)
        {
            if (obj == null) return null;

            // Keeps digits only, so "(01) 23-45" becomes "012345". Text without digits gives null.
            var result = new string(obj.ToString().Where(x => Char.IsDigit(x)).ToArray());
            if (result.Count() > 0) return result;
            return null;
        }
    }
}
