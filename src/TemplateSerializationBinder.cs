using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;

namespace Welvanix.DisplayLink.Graphics.Templates
{
    /// <summary>
    /// Lets a template file name only what a template is made of: this library's types, a caller's
    /// own template items, and the framework types their fields hold. Any other type stops the load
    /// with a SerializationException before an object of it is made.
    /// </summary>
    internal sealed class TemplateSerializationBinder : SerializationBinder
    {
        private static readonly Type[] FrameworkTypes = { typeof(string), typeof(List<>), typeof(Nullable<>), typeof(Bitmap), typeof(Color), typeof(ContentAlignment), typeof(SolidBrush) };

        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Type.GetType(typeName + ", " + assemblyName);
            if (type == null || !IsTemplateType(type))
            {
                throw new SerializationException("A template file cannot hold " + typeName + ".");
            }

            return type;
        }

        private static bool IsTemplateType(Type type)
        {
            if (type.IsArray)
                return IsTemplateType(type.GetElementType());

            if (type.IsGenericType)
                return FrameworkTypes.Contains(type.GetGenericTypeDefinition()) && type.GetGenericArguments().All(IsTemplateType);

            return type.IsPrimitive || type.Assembly == typeof(Template).Assembly || typeof(TemplateItem).IsAssignableFrom(type) || FrameworkTypes.Contains(type);
        }
    }
}
