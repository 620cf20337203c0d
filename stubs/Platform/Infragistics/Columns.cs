// Stand-in for the Infragistics Xamarin.Forms data grid columns (Infragistics.XamarinForms.Controls.Grids).
using System;
using System.Collections;

namespace Infragistics.XamarinForms.Controls.Grids
{
    /// <summary>
    /// A grid column: shows the value at <see cref="PropertyPath"/> of each row item.
    /// </summary>
    public abstract class DataGridColumn : Xamarin.Forms.BindableObject
    {
        /// <summary>
        /// The text of the column header.
        /// </summary>
        public string HeaderText { get; set; }

        /// <summary>
        /// The path of the value in a row item: property names joined by dots, each with an optional [index].
        /// </summary>
        public string PropertyPath { get; set; }

        /// <summary>
        /// The width of the column.
        /// </summary>
        public ColumnWidth Width { get; set; }

        /// <summary>
        /// Whether the column is left out of the grid.
        /// </summary>
        public bool IsHidden { get; set; }

        /// <summary>
        /// The text of this column's cell in the row item.
        /// </summary>
        internal string GetText(object item)
        {
            return Format(ReadValue(item));
        }

        /// <summary>
        /// The text of a cell value.
        /// </summary>
        internal virtual string Format(object value)
        {
            return Convert.ToString(value);
        }

        /// <summary>
        /// The text of a cell value in the format given, where the value takes one.
        /// </summary>
        internal static string FormatWith(object value, string formatString)
        {
            return formatString != null && value is IFormattable formattable ? formattable.ToString(formatString, null) : Convert.ToString(value);
        }

        private object ReadValue(object item)
        {
            var value = item;
            foreach (var part in PropertyPath.Split('.'))
            {
                if (value == null)
                {
                    break;
                }

                var open = part.IndexOf('[');
                var name = open < 0 ? part : part.Substring(0, open);
                if (name.Length > 0)
                {
                    value = value.GetType().GetProperty(name)?.GetValue(value);
                }

                if (open >= 0 && value != null)
                {
                    value = ((IList)value)[int.Parse(part.Substring(open + 1, part.Length - open - 2))];
                }
            }

            return value;
        }
    }

    /// <summary>
    /// A column of text.
    /// </summary>
    public class TextColumn : DataGridColumn
    {
        /// <summary>
        /// The format of the values that take one.
        /// </summary>
        public string FormatString { get; set; }

        internal override string Format(object value)
        {
            return FormatWith(value, FormatString);
        }
    }

    /// <summary>
    /// A column of dates and times; text values are read as dates.
    /// </summary>
    public class DateTimeColumn : DataGridColumn
    {
        /// <summary>
        /// The date format.
        /// </summary>
        public string FormatString { get; set; }

        internal override string Format(object value)
        {
            return FormatWith(value is string text && DateTime.TryParse(text, out var date) ? date : value, FormatString);
        }
    }

    /// <summary>
    /// A column of numbers; text values are read as numbers.
    /// </summary>
    public class NumericColumn : DataGridColumn
    {
        /// <summary>
        /// The number format.
        /// </summary>
        public string FormatString { get; set; }

        internal override string Format(object value)
        {
            return FormatWith(value is string text && decimal.TryParse(text, out var number) ? number : value, FormatString);
        }
    }

    /// <summary>
    /// A column of images.
    /// </summary>
    public class ImageColumn : DataGridColumn
    {
    }

    /// <summary>
    /// The width of a column.
    /// </summary>
    public class ColumnWidth
    {
        /// <summary>
        /// The least width of the column.
        /// </summary>
        public double MinimumWidth { get; set; }
    }
}
