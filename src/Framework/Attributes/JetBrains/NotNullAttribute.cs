using System;

namespace Brarovo.Framework.Attributes.JetBrains {
    /// <summary>
    /// Указывает, что значение параметра не может быть null.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    internal sealed class NotNullAttribute : Attribute {
    }
}
