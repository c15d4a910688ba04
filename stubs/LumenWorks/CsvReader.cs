// Stand-in for the LumenWorks CSV reader (not available as a package): reads delimited records with RFC 4180 quoting
// ("..." fields, doubled quotes inside, delimiters and line breaks inside quotes), only the members CsvWorker calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace LumenWorks.Framework.IO.Csv
{
    public class CsvReader : IDisposable
    {
        private readonly TextReader reader;
        private readonly char delimiter;
        private string[] headers;
        private string[] record;
        private string[] firstRecord;

        public CsvReader(TextReader reader, bool hasHeaders, char delimiter)
        {
            this.reader = reader ?? throw new ArgumentNullException(nameof(reader));
            this.delimiter = delimiter;
            firstRecord = ReadRecord();
            if (hasHeaders)
            {
                headers = firstRecord ?? new string[0];
                firstRecord = null;
            }
            else
            {
                headers = new string[0];
            }
            FieldCount = hasHeaders ? headers.Length : (firstRecord?.Length ?? 0);
        }

        /// <summary>Number of fields of the header (or of the first record when there is no header).</summary>
        public int FieldCount { get; }

        public string[] GetFieldHeaders()
        {
            return headers;
        }

        /// <summary>Moves to the next record; false at the end of the data.</summary>
        public bool ReadNextRecord()
        {
            if (firstRecord != null)
            {
                record = firstRecord;
                firstRecord = null;
                return true;
            }
            record = ReadRecord();
            return record != null;
        }

        /// <summary>The field of the current record; a field the record lacks reads as empty.</summary>
        public string this[int field]
        {
            get
            {
                if (record == null)
                    throw new InvalidOperationException("No current record.");
                if (field < 0 || field >= FieldCount)
                    throw new ArgumentOutOfRangeException(nameof(field));
                return field < record.Length ? record[field] : string.Empty;
            }
        }

        // Reads one record; blank lines are skipped. Null at the end of the data.
        private string[] ReadRecord()
        {
            int c = reader.Read();
            while (c == '\r' || c == '\n')
                c = reader.Read();
            if (c == -1)
                return null;

            var fields = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            bool fieldWasQuoted = false;
            while (true)
            {
                if (quoted)
                {
                    if (c == -1)
                        throw new InvalidDataException("Quoted field not closed at the end of the data.");
                    if (c == '"')
                    {
                        if (reader.Peek() == '"')
                        {
                            reader.Read();
                            field.Append('"');
                        }
                        else
                        {
                            quoted = false;
                        }
                    }
                    else
                    {
                        field.Append((char)c);
                    }
                }
                else if (c == '"' && field.Length == 0 && !fieldWasQuoted)
                {
                    quoted = true;
                    fieldWasQuoted = true;
                }
                else if (c == delimiter)
                {
                    fields.Add(field.ToString());
                    field.Clear();
                    fieldWasQuoted = false;
                }
                else if (c == '\r' || c == '\n' || c == -1)
                {
                    if (c == '\r' && reader.Peek() == '\n')
                        reader.Read();
                    fields.Add(field.ToString());
                    return fields.ToArray();
                }
                else
                {
                    field.Append((char)c);
                }
                c = reader.Read();
            }
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }
}
