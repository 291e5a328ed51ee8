using System;
using UnityEngine;

namespace Fox.Helpers
{
    /// <summary>
    /// Shows a string field as a choice of Items in the inspector.
    /// </summary>
    public abstract class SelectableStringAttribute : PropertyAttribute
    {
        protected SelectableStringAttribute(string nullValueText)
        {
            NullValueText = nullValueText;
        }

        public string NullValueText { get; }

        public abstract string[] Items { get; }

        public virtual string[] DisplayedValues => Items;
    }

    /// <summary>
    /// Shows a field without letting the inspector edit it.
    /// </summary>
    public class ReadOnlyAttribute : PropertyAttribute
    {
    }

    /// <summary>
    /// Shows an int field as flags of the enum type.
    /// </summary>
    public class BitMaskAttribute : PropertyAttribute
    {
        public BitMaskAttribute(Type enumType)
        {
            EnumType = enumType;
        }

        public Type EnumType { get; }
    }
}
