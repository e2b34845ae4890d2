using System;

namespace OptL
{
    /// <summary>
    /// The name that EnumTypeDescriptionProvider shows for an enum member.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class FieldDisplayNameAttribute : Attribute
    {
        public FieldDisplayNameAttribute(string displayName)
        {
            DisplayName = displayName;
        }

        public string DisplayName { get; private set; }
    }
}
