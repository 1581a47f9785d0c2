// Stand-in for the ExcelDataReader 2.x API (namespace Excel: the reader behind IExcelDataReader),
// which no package registry serves any more. It walks the sheets and rows of an ExcelDataReader
// 3.6.0 reader and fills a DataSet from them. ExcelDataReader 3.x needs the extra code-page
// encodings (System.Text.Encoding.CodePages) only on .NET Core; .NET Framework has them.
using System;
using System.Data;
using System.IO;

namespace Excel
{
    internal class ExcelDataReaderAdapter : IExcelDataReader
    {
        private readonly ExcelDataReader.IExcelDataReader _reader;
        private readonly Stream _stream;

        internal ExcelDataReaderAdapter(ExcelDataReader.IExcelDataReader reader, Stream stream)
        {
            _reader = reader;
            _stream = stream;
        }

        public bool IsFirstRowAsColumnNames { get; set; }

        public DataSet AsDataSet()
        {
            var dataSet = new DataSet();
            _reader.Reset();
            do
            {
                var table = new DataTable(_reader.Name);
                var firstRow = true;
                while (_reader.Read())
                {
                    if (firstRow)
                    {
                        AddColumns(table);
                        firstRow = false;
                        if (IsFirstRowAsColumnNames)
                            continue;
                    }

                    var values = new object[_reader.FieldCount];
                    for (var i = 0; i < values.Length; i++)
                        values[i] = _reader.GetValue(i) ?? DBNull.Value;
                    table.Rows.Add(values);
                }
                dataSet.Tables.Add(table);
            } while (_reader.NextResult());
            return dataSet;
        }

        /// <summary>
        /// Adds one column per field of the current sheet. Named from the current (first) row when
        /// IsFirstRowAsColumnNames is set; a blank or repeated name gets a default "ColumnN" name.
        /// </summary>
        private void AddColumns(DataTable table)
        {
            for (var i = 0; i < _reader.FieldCount; i++)
            {
                var name = IsFirstRowAsColumnNames ? Convert.ToString(_reader.GetValue(i))?.Trim() : null;
                if (string.IsNullOrEmpty(name) || table.Columns.Contains(name))
                    table.Columns.Add(null, typeof(object));
                else
                    table.Columns.Add(name, typeof(object));
            }
        }

        public void Close()
        {
            _reader.Close();
            _stream.Dispose();
        }
    }
}
