using System;
using System.Xml.Serialization;

namespace AldeTro
{
    /// <summary>
    /// A struct wrapping a bool; default(Toggle) equals Off.
    /// </summary>
    public struct Toggle
    {
        /// <summary>
        ///     Provides all the properties a toggle should have because it's a
        ///     common enough thing.
        /// </summary>
        public static readonly Toggle On = new Toggle {_value = true};

        public static readonly Toggle Off = new Toggle {_value = false};
        private bool _value;

        /// <summary>
        /// true for On, false for Off.
        /// </summary>
        public bool Value
        {
            get { return _value; }
        }

        /// <summary>
        /// Implicit conversion to allow runtime conversions between 'int'
        /// and 'Toggle.' Keep an eye on these - they're unsafe.
        /// </summary>
        public static implicit operator Toggle(int numberCode)
        {
            // Only 0 and 1 convert; any other int throws even though the conversion is implicit,
            // so a plain assignment can fail at run time.
            switch (numberCode)
            {
                case 0:
                    return Toggle.Off;
                case 1:
                    return Toggle.On;
                default:
                    throw new InvalidCastException(string.Format(
                        "Cannot convert the value {0} to the {1} {2}.",
                        numberCode,
                        "Type",
                        "Toggle"));
            }
        }

        public static implicit operator Toggle(bool value)
        {
            return value
                ? Toggle.On
                : Toggle.Off;
        }

        public static implicit operator int(Toggle toggle)
        {
            return toggle._value ? 1 : 0;
        }

        public static implicit operator bool(Toggle toggle)
        {
            return toggle._value;
        }

        /// <summary>
        /// Equal only to a boxed Toggle with the same value; a bool or int with the same value is
        /// not equal. GetHashCode is not overridden to match.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj != null)
            {
                if (obj is Toggle)
                {
                    var targetObject = (Toggle) obj;
                    return this._value.Equals(targetObject._value);
                }
            }

            return false;
        }

        public override string ToString()
        {
            if (this._value == false)
            {
                return "Off";
            }

            return "On";
        }
    }
}
