using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CsvHelper;
using CsvHelper.Configuration;

namespace Zendedex.ConnectionManager.Core.Utils
{
    /// <summary>
    /// Provides the ability to read CSV records and move back and forwards through the records read so far
    /// </summary>
    public sealed class CsvCachedReader : IDisposable
    {
        /// <summary>
        /// Cache position
        /// </summary>
        private int _cachePos;
        /// <summary>
        /// Reference to CSV Reader 
        /// </summary>
        private CsvParser _parser;
        /// <summary>
        /// Header record
        /// </summary>
        private string[] _header;
        /// <summary>
        /// Number of columns
        /// </summary>
        private int _colCount;
        /// <summary>
        /// Current position
        /// </summary>
        private string[] _currentPosition;
        /// <summary>
        /// Collection of lines
        /// </summary>
        private readonly List<string[]> _linesCollection = new List<string[]>();
        /// <summary>
        /// Check for end of file
        /// </summary>
        private bool _hasMoreRows = true;

        /// <summary>
        /// Constructor
        /// </summary>
        public CsvCachedReader(StreamReader reader, string delimiter, bool hasHeader)
        {
            if (reader == null)
            {
                throw new ArgumentException("reader");
            }
            if (string.IsNullOrEmpty(delimiter))
            {
                throw new ArgumentException("delimiter");
            }
            var configuration = new CsvConfiguration(CultureInfo.InvariantCulture);
            configuration.Delimiter = delimiter;
            configuration.HasHeaderRecord = hasHeader;
            HasHeader = hasHeader;
            _parser = new CsvParser(reader,configuration);
        }
        /// <summary>
        /// Gets or sets if the CSV has headers
        /// </summary>
        public bool HasHeader { get; internal set; }
        /// <summary>
        /// Gets the header data set
        /// </summary>
        public string[] Header { get { return _header; } }
        /// <summary>
        /// Gets the current CSV record
        /// </summary>
        public string[] CurrentRecord { get { return _currentPosition; } }
        /// <summary>
        /// Gets the number of columns
        /// </summary>
        public int ColumnCount { get { return _colCount; } }
        /// <summary>
        /// Dispose of resources used
        /// </summary>
        public void Dispose()
        {
            if (_parser != null)
            {
                // Nulling the parser makes a second Dispose call do nothing.
                _parser.Dispose();
                _parser = null;
            }
        }

        /// <summary>
        /// Method to read a column's value out based on column position
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        public string GetColumnValue(int column)
        {
            // Positions past the end of the current record and -1 yield null rather than throwing,
            // so short rows read as missing values.
            if (_currentPosition == null || _currentPosition.Length <= column || column == -1)
            {
                return null;
            }

            return _currentPosition[column];
        }

        /// <summary>
        /// Method to read a column's value out based on name or column Number if the file doesn't have headers
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        public string GetColumnValue(string column)
        {
            if (String.IsNullOrEmpty(column))
                throw new ArgumentException("column");
            if (!HasHeader)
            {
                // Without a header, columns are addressed by generated names such as "Column3",
                // which are one-based.
                if (!column.StartsWith("Column"))
                {
                    throw new ArgumentException("column");
                }

                // Splitting on "Column" leaves just the number part, so "Column3" gives a single
                // entry "3".
                var m = column.Split(new string[] {"Column"}, StringSplitOptions.RemoveEmptyEntries);
                if (m != null && m.Length != 1 || !int.TryParse(m[0], out int res))
                {
                    throw new ArgumentException("column");
                }

                // Converts the one-based name to a zero-based index, so "Column3" reads index 2.
                return GetColumnValue(res-1);

            }

            // Header matching is exact and case-sensitive; with duplicate names, the first match
            // wins.
            int pos = Array.IndexOf(_header, column);
            if (pos == -1)
            {
                throw new ArgumentException("column");
            }
            // A name that exists in the header but lies beyond the current record's length returns
            // null, while an unknown name throws.
            if (_currentPosition == null || _currentPosition.Length <= pos)
            {
                return null;
            }
            return _currentPosition[pos];
        }

        /// <summary>
        /// Method to read to the next CSV line, doing caching as needed
        /// </summary>
        /// <returns></returns>
        public async Task<bool> ReadNext()
        {
            bool res = false;
            // The new position is only committed once a record has actually been obtained, so a
            // failed read leaves the position unchanged.
            int newPos = _cachePos + 1;
            //need to read the header first if we start out at position 0 and the file has a header
            if (_cachePos == 0 && HasHeader && _header == null)
            {
                // The header row is consumed once, before any data row, so it never enters the
                // record cache.
                await ReadHeader();

            }
            //read from the parser if we are at the end of the cached data set
            if (newPos > _linesCollection.Count)
            {
                //Check if we have more data and advance the position
                if (_hasMoreRows)
                {
                    // Reading from the parser appends the record to the cache, so stepping back
                    // later can revisit it without rereading the stream.
                    res = await SeekNext();
                }
                else
                {
                    //no more data
                    return false;
                }

            }
            else //we have more data in the cache
            {
                //advance the position
                _currentPosition = _linesCollection[newPos - 1];
                // This replays an already cached record, and the parser is not touched.
                res = true;
            }

            //increment cache position if the read was successful
            if (res)
            {
                _cachePos = newPos;
            }

            //return result
            return res;
        }
        /// <summary>
        /// Advances the position and writes the new position to the cache
        /// </summary>
        private async Task<bool> SeekNext()
        {
            //do a read via the parser which will in turn advance the internal stream
            var record = await _parser.ReadAsync();
            //flag whether the parser returned more data
            _hasMoreRows = record != null;
            if (_hasMoreRows)
            {
                // Without a header, the first data row fixes the column count, and later rows of a
                // different length do not change it.
                if (!HasHeader && _colCount == 0)
                {
                    _colCount = record.Length;
                }

                //advance the position and add it to the cache
                _currentPosition = record;
                // Every record read is kept for the reader's lifetime, so memory grows with the
                // number of rows read.
                _linesCollection.Add(record);
            }

            return _hasMoreRows;
        }
        /// <summary>
        /// Reads the header record and sets the number of columns
        /// </summary>
        private async Task<bool> ReadHeader()
        {
            // A null result means the stream held no rows at all, and the header and column count
            // are left unset.
            _header = await _parser.ReadAsync();
            if (_header == null)
            {
                return false;
            }
            _colCount = _header.Length;
            return true;
        }
        /// <summary>
        /// Move back and retrieves from cache
        /// </summary>
        public bool ReadPrevious()
        {
            //if we are the front of the file return false
            if (_cachePos <= 1) return false;
            //Move back in our cache position
            _currentPosition = _linesCollection[--_cachePos - 1];
            // Stepping back never reaches the parser, only records already cached.
            return true;
        }
    }
}
