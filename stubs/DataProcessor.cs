// Replacement for Zenrolor.Basic.DataProcessor, the runtime's PLC word and DataTable helpers.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;

namespace Zenrolor.Basic
{
    public static class DataProcessor
    {
        /// <summary>32 bits of two PLC words, the first word the low one.</summary>
        public static int ToInt32(short low, short high)
        {
            return (ushort)high << 16 | (ushort)low;
        }

        /// <summary>32 bits of two PLC words, the first word the high one (S7 PLCs are big-endian).</summary>
        public static int ToSiemensInt32(short high, short low)
        {
            return ToInt32(low, high);
        }

        public static float ToFloat(short low, short high)
        {
            return BitConverter.Int32BitsToSingle(ToInt32(low, high));
        }

        public static float ToSiemensFloat(short high, short low)
        {
            return ToFloat(low, high);
        }

        /// <summary>One character a word up to the first 0 word.</summary>
        public static string ToString(short[] words)
        {
            StringBuilder sb = new StringBuilder();
            foreach (short word in words)
            {
                if (word == 0)
                    break;
                sb.Append((char)word);
            }
            return sb.ToString();
        }

        public static T RowValue<T>(this DataRow row, string column, T defaultValue)
        {
            if (!row.Table.Columns.Contains(column) || row.IsNull(column))
                return defaultValue;
            return (T)Convert.ChangeType(row[column], typeof(T), CultureInfo.InvariantCulture);
        }

        /// <summary>A copy of the table in which every column not in noFormatColumns holds its values as text with that many decimals.</summary>
        public static DataTable FormatDataTable(DataTable table, List<string> noFormatColumns, int decimals)
        {
            DataTable result = new DataTable(table.TableName);
            foreach (DataColumn column in table.Columns)
                result.Columns.Add(column.ColumnName, noFormatColumns.Contains(column.ColumnName) ? column.DataType : typeof(string));
            foreach (DataRow row in table.Rows)
            {
                DataRow newRow = result.NewRow();
                foreach (DataColumn column in table.Columns)
                {
                    object value = row[column];
                    if (result.Columns[column.ColumnName].DataType == typeof(string) && value is IFormattable)
                        value = ((IFormattable)value).ToString("F" + decimals, CultureInfo.InvariantCulture);
                    newRow[column.ColumnName] = value;
                }
                result.Rows.Add(newRow);
            }
            return result;
        }

        public static bool IsSameArrayValue(object[] first, object[] second)
        {
            if (first == null || second == null || first.Length != second.Length)
                return first == second;
            for (int i = 0; i < first.Length; i++)
            {
                if (Equals(first[i], second[i]))
                    continue;
                if (first[i] is string || second[i] is string || !(first[i] is IConvertible && second[i] is IConvertible)
                    || Convert.ToDecimal(first[i]) != Convert.ToDecimal(second[i]))
                    return false;
            }
            return true;
        }

        public static bool IsNullOrEmpty(object value)
        {
            return value == null || value == DBNull.Value || string.IsNullOrWhiteSpace(value.ToString());
        }
    }
}
