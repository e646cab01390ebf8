using System;

namespace Brarovo.Framework.Attributes.JetBrains {
    /// <summary>
    /// Указывает, что метод не имеет побочных эффектов и только возвращает результат.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class PureAttribute : Attribute {
    }
}
