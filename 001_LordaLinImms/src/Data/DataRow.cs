/*
 * Holds one table row as named cells. Lookups take the first cell whose column matches ignoring
 * case, and SetValue throws KeyNotFoundException rather than adding a cell.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LordaLin.Imms.Data
{
    public sealed class DataRow
    {
        public required string Table { get; init; }
        public IList<DataCell> Cells { get; set; }

        public DataCell? GetCell(string column) => Cells?.FirstOrDefault(it => string.Equals(it.Column, column, StringComparison.OrdinalIgnoreCase));

        public void SetValue(string column, object? value) => (GetCell(column) ?? throw new KeyNotFoundException(column)).Value = value;

        /// <summary>
        /// Returns true whenever the cell exists, even if its Value is null.
        /// </summary>
        public bool TryGetValue(string column, out object? value)
        {
            var cell = GetCell(column);
            value = cell?.Value;
            return cell != null;
        }
    }
}
