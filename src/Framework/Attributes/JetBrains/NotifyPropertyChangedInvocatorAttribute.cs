using System;

namespace Brarovo.Framework.Attributes.JetBrains {
    /// <summary>
    /// Указывает, что метод инициирует событие <see cref="System.ComponentModel.INotifyPropertyChanged.PropertyChanged"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class NotifyPropertyChangedInvocatorAttribute : Attribute {
    }
}
