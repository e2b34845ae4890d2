namespace OptL
{
    using System;
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// Gives each enum type a converter that shows FieldDisplayNameAttribute names instead of
    /// member names. Descriptors are built on first request and reused per type.
    /// </summary>
    class EnumTypeDescriptionProvider : TypeDescriptionProvider
    {
        Dictionary<Type, EnumTypeDescriptor> typeConverters = new Dictionary<Type, EnumTypeDescriptor>();

        class EnumTypeDescriptor : CustomTypeDescriptor
        {
            private MyTypeConverter myTypeConverter;
            public EnumTypeDescriptor(MyTypeConverter myTypeConverter)
            {
                this.myTypeConverter = myTypeConverter;
            }

            public override TypeConverter GetConverter()
            {
                return this.myTypeConverter;
            }
        }

        class MyTypeConverter : TypeConverter
        {
            private Type objectType;

            Dictionary<string, object> descr2value = new Dictionary<string, object>();
            Dictionary<object, string> value2descr = new Dictionary<object, string>();
            public MyTypeConverter(Type objectType)
            {
                this.objectType = objectType;
                foreach (var fi in objectType.GetFields())
                    if (fi.FieldType == objectType)
                    {
                        var v = Enum.Parse(objectType, fi.Name);
                        var attrs = fi.GetCustomAttributes(typeof(FieldDisplayNameAttribute), false);
                        // Members without the attribute use their field name. Two members with the
                        // same value or the same display name make Add throw.
                        if (attrs.Length == 0)
                        {
                            value2descr.Add(v, fi.Name);
                            descr2value.Add(fi.Name, v);
                        }
                        else
                        {
                            value2descr.Add(v, ((FieldDisplayNameAttribute)attrs[0]).DisplayName);
                            descr2value.Add(((FieldDisplayNameAttribute)attrs[0]).DisplayName, v);
                        }
                    }

            }

            /// <summary>
            /// Returns whether this converter can convert an object of one type to the type of this converter.
            /// </summary>
            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
            {
                return true;
            }


            /// <summary>
            /// Returns whether this converter can convert the object to the specified type, using the specified context.
            /// </summary>
            public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
            {
                return true;
            }


            /// <summary>
            /// Convert the given object to the type of this converter, using the specified context and culture.
            /// </summary>
            public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
            {
                // Only strings are accepted. Text that is not a known display name throws
                // KeyNotFoundException.
                return descr2value[(string)value];
            }


            /// <summary>
            /// Convert the given value object to the specified type, using the specified context and culture.
            /// </summary>
            public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, 
            Type destinationType)
            {
                // destinationType is ignored. A string comes back as its enum value, and any other
                // value comes back as its display name.
                if (value is string)
                    return this.descr2value[(string)value];
                return this.value2descr[value];
            }

            /// <summary>
            /// Return whether the set of standard values returned from GetStandardValues is a supported set.
            /// </summary>
            public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
            {
                return true;
            }

            /// <summary>
            /// Return the set of standard values of the enum type.
            /// </summary>
            public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
            {
                var l = new List<object>();
                // Standard values are the enum values themselves. ConvertTo turns them into
                // display names.
                foreach (var e in Enum.GetValues(this.objectType))
                    l.Add(e);

                return new StandardValuesCollection(l);
            }
        }

        public override ICustomTypeDescriptor GetTypeDescriptor(Type objectType, object instance)
        {
            if (!typeConverters.ContainsKey(objectType))
                typeConverters.Add(objectType, new EnumTypeDescriptor(new MyTypeConverter(objectType)));
            return typeConverters[objectType];
        }
    }
}
