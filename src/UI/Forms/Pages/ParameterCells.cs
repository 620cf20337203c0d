/*
 * Defines list cells that each show a report parameter's prompt beside one editing control, with
 * the edited value read and written through a shared object-typed Value property. Each subclass
 * constructor stores the parameter and its Visible flag, builds a horizontal stack of the prompt
 * and the control, and makes that stack the cell's view. Value setters accept loosely typed input
 * such as strings, bools, dates or list items and convert it into the control's own state. Getters
 * return the control's native value: text, bool, DateTime or the selected item's key.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace AldeTro.UI.Forms.Pages
{
    public abstract class ParameterCell : ViewCell
    {
        protected Label Prompt;
        public StackLayout Layout;

        public AdHocReportParameter Parameter;
        /// <summary>
        /// Copied from the parameter once, in the constructor, so later changes to the parameter's
        /// flag do not reach the cell.
        /// </summary>
        public bool Visible;

        /// <summary>
        /// The base version is a plain stored value. Every subclass shown overrides it to read and
        /// write its control instead.
        /// </summary>
        public virtual object Value { get; set; }
    }

    public class VarcharCell : ParameterCell
    {
        Entry Entry;

        /// <summary>
        /// Exposes the private entry so callers can handle its events or style it.
        /// </summary>
        public Entry Control
        {
            get
            {
                return Entry;
            }
        }

        public override object Value
        {
            get
            {
                return Entry.Text;
            }
            set
            {
                // A null value clears the entry.
                Entry.Text = value?.ToString();
            }
        }

        public VarcharCell(AdHocReportParameter parameter)
        {
            Parameter = parameter;
            Visible = parameter.Visible;
            Prompt = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                Text = parameter.Prompt,
                TextColor = Color.Black
            };
            Entry = new Entry
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                TextColor = Color.Black,
                WidthRequest = 250
            };
            Layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(10, 10),
                Children = { Prompt, Entry }
            };
            View = Layout;
        }
    }

    public class BitCell : ParameterCell
    {
        Switch Switch;

        public Switch Control
        {
            get
            {
                return Switch;
            }
        }

        public override object Value
        {
            get
            {
                return Switch.IsToggled;
            }
            set
            {
                // A bool is applied as is and null as false; any other type falls into the string
                // path below.
                try
                {
                    // Unboxing to bool throws InvalidCastException for any boxed value that is not
                    // a bool, for example the string "1" or the int 1. That sends the value to the
                    // catch block.
                    bool b = (bool)(value ?? false);
                    Switch.IsToggled = b;
                }
                catch (InvalidCastException)
                {
                    // The switch is reset before the string check, so an unrecognised string
                    // leaves it off rather than in its previous state. For example, "TRUE" turns
                    // it on, and "yes" or "0" leaves it off.
                    Switch.IsToggled = false;
                    var s = (string)value;
                    if (string.Equals(s, "1") || string.Equals(s, "true", StringComparison.OrdinalIgnoreCase))
                        Switch.IsToggled = true;
                }
            }
        }

        public BitCell(AdHocReportParameter parameter)
        {
            Parameter = parameter;
            Visible = parameter.Visible;
            Prompt = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                Text = parameter.Prompt,
                TextColor = Color.Black
            };
            Switch = new Switch
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                
            };
            Layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(10, 10),
                Children = { Prompt, Switch }
            };
            View = Layout;
        }
    }


    public class DateCell : ParameterCell
    {
        DatePicker DatePicker;

        public DatePicker Control
        {
            get
            {
                return DatePicker;
            }
        }

        public override object Value
        {
            get
            {
                // Returns a boxed DateTime, not a string, so callers must format it themselves.
                return DatePicker.Date;
            }
            set
            {
                DateTime d;
                // A null value becomes a null string, and TryParse then fails. TryParse uses the
                // current culture, so an ambiguous day-month string may be read differently on
                // different devices.
                bool success = DateTime.TryParse(value?.ToString(), out d);
                if (success)
                {
                    DatePicker.Date = d;
                }
                else
                {
                    // Any value that does not parse falls back to today, so the picker never keeps
                    // the date from an earlier assignment.
                    DatePicker.Date = DateTime.Today;
                }
            }
        }


        public DateCell(AdHocReportParameter parameter)
        {
            Parameter = parameter;
            Visible = parameter.Visible;
            Prompt = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                Text = parameter.Prompt,
                TextColor = Color.Black
            };

            DatePicker = new DatePicker
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                TextColor = Color.Gray,
                Format = "yyyy-MM-dd"
            };
            
            Layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(10, 10),
                Children = { Prompt, DatePicker }
            };
            View = Layout;
        }
    }

    public class PickerCell : ParameterCell
    {
        Label ValueLabel;

        public Label Control
        {
            get
            {
                return ValueLabel;
            }
        }

        /// <summary>
        /// Holds the chosen list item. It stays null until Value is assigned.
        /// </summary>
        private Composites.AdHocValueListValue SelectedItem;
        /// <summary>
        /// Must be assigned before a string key is given to Value, because the string path searches
        /// this array.
        /// </summary>
        public Composites.AdHocValueListValue[] ItemSource;

        public override object Value
        {
            get
            {
                // Returns the key, not the whole item, so reading Value and then assigning it back
                // goes through the string lookup in ItemSource.
                return SelectedItem?.Key;
            }
            set
            {
                try
                {
                    // The cast succeeds for a list item or for null. Null clears both the label
                    // and the selection.
                    var v = (Composites.AdHocValueListValue)value;
                    ValueLabel.Text = v?.Value;
                    SelectedItem = v;
                }
                catch (InvalidCastException)
                {
                    var k = (string)value;
                    // Keys must match exactly, including case. An unknown key leaves the previous
                    // label and selection unchanged.
                    var item = ItemSource.Where(i => i.Key == k).FirstOrDefault();
                    if (item != null)
                    {
                        ValueLabel.Text = item.Value;
                        SelectedItem = item;
                    }
                }
            }
        }
        
        public PickerCell(AdHocReportParameter parameter)
        {
            Parameter = parameter;
            Visible = parameter.Visible;
            Prompt = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                Text = parameter.Prompt,
                TextColor = Color.Black
            };
            // Starts empty. Only the Value setter fills it.
            ValueLabel = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                TextColor = Color.Gray,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
            Layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(10, 10),
                Children = { Prompt, ValueLabel }
            };
            View = Layout;
        }
    }
}
