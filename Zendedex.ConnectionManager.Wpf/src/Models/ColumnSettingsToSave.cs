/*
 * Holds the plain column values in a form ready to store: name, width and position, kept in one
 * list for each section.
 */
using System.Collections.Generic;
using Zendedex.ConnectionManager.Common.Constants;

namespace Zendedex.ConnectionManager.Wpf.Models
{
	public class ColumnToSave
	{
		public string UnequalName { get; set; }
		public string DisplayName { get; set; }
		/// <summary>
		/// A column whose width and index are never assigned keeps a width of 150 and an index of
		/// -1.
		/// </summary>
		public int DefaultColumnWidth { get; set; } = 150;
		public int DisplayIndex { get; set; } = -1;
	}

	public class ColumnSettingsToSave
    {
        /// <summary>
        /// Each list is null until it is assigned.
        /// </summary>
        public List<ColumnToSave> LocalStorageColumns { get; set; }
        public List<ColumnToSave> SecretServerColumns { get; set; }
        public List<ColumnToSave> FavoritesColumns { get; set; }
        public List<ColumnToSave> SharedWithMeColumns { get; set; }
        public List<ColumnToSave> RootColumns { get; set; }
    }
}
