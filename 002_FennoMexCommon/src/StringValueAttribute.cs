using System;

namespace FennoMex.Common
{
    /// <summary>
    /// Attaches a string value to the element it decorates.
    /// </summary>
    public class StringValueAttribute : Attribute
    {
        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="value">String value to attach.</param>
        public StringValueAttribute(string value)
        {
            // Value is set only here and stays fixed afterwards; a null argument is kept as null.
            Value = value;
        }

        /// <summary>
        /// Gets the <see cref="string"/> value defined on the implementing program.
        /// </summary>
        public string Value { get; private set; }
    }
}
