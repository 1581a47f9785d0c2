// Stand-in for the ExcelDataReader 2.x API (namespace Excel: ExcelReaderFactory), which no package
// registry serves any more. Reading is handed on to the ExcelDataReader 3.6.0 package.
using System.IO;

namespace Excel
{
    public static class ExcelReaderFactory
    {
        /// <summary>
        /// Reader for an .xlsx stream. The stream is closed with the reader.
        /// </summary>
        public static IExcelDataReader CreateOpenXmlReader(Stream fileStream)
        {
            return new ExcelDataReaderAdapter(ExcelDataReader.ExcelReaderFactory.CreateOpenXmlReader(fileStream), fileStream);
        }
    }
}
