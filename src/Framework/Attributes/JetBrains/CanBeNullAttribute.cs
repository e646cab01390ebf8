using System;

namespace Brarovo.Framework.Attributes.JetBrains {
    /// <summary>
    /// Указывает, что значение параметра может быть null.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    internal sealed class CanBeNullAttribute : Attribute {
    }
}
