// Stand-in for the Extended WPF Toolkit (Xceed.Wpf.Toolkit), which no registry here serves.
// It holds only what MainWindow uses: each control is an editable box whose Value is the text
// the user typed, and empty or unreadable text gives null.
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// A whole number box; Value is kept within Minimum..Maximum.
    /// </summary>
    public class ShortUpDown : TextBox
    {
        public short Minimum { get; set; } = short.MinValue;
        public short Maximum { get; set; } = short.MaxValue;

        public short? Value
        {
            get
            {
                short value;
                if (!short.TryParse(Text, NumberStyles.Integer, CultureInfo.CurrentCulture, out value))
                    return null;
                return Math.Min(Math.Max(value, Minimum), Maximum);
            }
            set { Text = value == null ? string.Empty : Math.Min(Math.Max(value.Value, Minimum), Maximum).ToString(CultureInfo.CurrentCulture); }
        }
    }

    public class SingleUpDown : TextBox
    {
        public float? Value
        {
            get
            {
                float value;
                if (!float.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out value))
                    return null;
                return value;
            }
            set { Text = value == null ? string.Empty : value.Value.ToString(CultureInfo.CurrentCulture); }
        }
    }

    public class DateTimePicker : TextBox
    {
        public DateTime? Value
        {
            get
            {
                DateTime value;
                if (!DateTime.TryParse(Text, CultureInfo.CurrentCulture, DateTimeStyles.None, out value))
                    return null;
                return value;
            }
            set { Text = value == null ? string.Empty : value.Value.ToString(CultureInfo.CurrentCulture); }
        }
    }

    /// <summary>
    /// MainWindow only places one, hidden, and reads nothing from it.
    /// </summary>
    public class DateTimeUpDown : TextBox
    {
    }
}
