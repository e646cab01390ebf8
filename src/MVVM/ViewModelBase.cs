using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;
using System.Runtime.CompilerServices;
using Brarovo.Framework.Attributes.JetBrains;

namespace Brarovo.UpdateLoader.MVVM
{
    /// <summary>
    /// Базовый класс для любых ViewModel'ей, связанных с элементами представления.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged {
        #region Public Events

        /// <summary>
        /// Событие, инициируемое при изменении значения любого из свойств.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Protected Methods

        /// <summary>
        /// Устанавливает значение текущего свойства, и при изменении этого значения, инициирует событие
        /// <see cref="PropertyChanged">PropertyChanged</see>, уведомляя таким образом об его изменении.
        /// </summary>
        /// <typeparam name="T">Тип устанавливаемого свойства.</typeparam>
        /// <param name="field">Поле со значением, которое необходимо установить.</param>
        /// <param name="value">Значение, которое необходимо установить.</param>
        /// <param name="propertyName">Наименование устанавливаемого свойства.</param>
        protected virtual bool SetPropertyValue<T>(ref T field, T value, [CallerMemberName]string propertyName = null) {
            // Compared with the default equality comparer for T. When the values are equal, the
            // field is left alone, no event is raised and false is returned.
            if( EqualityComparer<T>.Default.Equals(field, value) ) {
                return false;
            }
            // The field is written before the event, so handlers that read the property see the
            // new value.
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Инициирует событие <see cref="PropertyChanged">PropertyChanged</see> по выражению для свойства <paramref name="expression"/>.
        /// </summary>
        /// <typeparam name="TProperty">Тип свойства.</typeparam>
        /// <param name="expression">Выражение вида <b>"() =&gt; MyProperty"</b>.</param> 
        /// <exception cref="ArgumentNullException">Параметр <paramref name="expression"/> не указан (null).</exception>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged<TProperty>([NotNull]Expression<Func<TProperty>> expression) {
            if( expression == null ) {
                throw new ArgumentNullException("expression");
            }
            // The body must be a plain member access such as () => Title. Any other shape,
            // including a boxing conversion of a value-type property, fails this cast with
            // InvalidCastException.
            var memberExpression = (MemberExpression)expression.Body;
            OnPropertyChanged(memberExpression.Member.Name);
        }

        /// <summary>
        /// Инициирует событие <see cref="PropertyChanged">PropertyChanged</see> для указанного свойства. Если оно не указано,
        /// инициируется для свойства, которое вызвало этот метод.
        /// </summary>
        /// <param name="propertyName">Наименование свойства, для которого инициируется событие <see cref="PropertyChanged">PropertyChanged</see>. </param>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            // The event is raised only when someone is subscribed.
            if( PropertyChanged != null ) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Возвращает true, если ViewModel используется в дизайнере.
        /// </summary>
        public static bool IsInDesignTime {
            get {
                // Computed on first access from the default value of IsInDesignModeProperty as
                // registered for FrameworkElement, then cached by the Lazy.
                return isInDesignMode.Value;
            }
        }
        #endregion
        
        #region Constructors

        /// <summary>
        /// Создает экземпляр класса <see cref="ViewModelBase" />.
        /// </summary>
        public ViewModelBase() {
        }

        #endregion

        /// <summary>
        /// Возвращает true, если ViewModel используется в дизайнере.
        /// </summary>
        private static readonly Lazy<bool> isInDesignMode = new Lazy<bool>(() => (bool)DependencyPropertyDescriptor.FromProperty(DesignerProperties.IsInDesignModeProperty, typeof(FrameworkElement)).Metadata.DefaultValue);
    }

}
