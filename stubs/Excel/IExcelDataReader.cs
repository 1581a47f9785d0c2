// Stand-in for the ExcelDataReader 2.x API (namespace Excel: IExcelDataReader), which no package
// registry serves any more. Only the members Helpers/ExcelManager calls.
using System.Data;

namespace Excel
{
    public interface IExcelDataReader
    {
        /// <summary>
        /// When true, AsDataSet takes each sheet's first row as the column names.
        /// </summary>
        bool IsFirstRowAsColumnNames { get; set; }

        /// <summary>
        /// One table per sheet, named after the sheet.
        /// </summary>
        DataSet AsDataSet();

        void Close();
    }
}
