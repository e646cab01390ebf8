using System;
using System.Windows.Input;
using Brarovo.Framework.Attributes.JetBrains;

namespace Brarovo.UpdateLoader.MVVM {
    /// <summary>
    /// Поддерживаемые команды для работы с диалогом.
    /// </summary>
    public static class DialogCommands {
        #region Public Static Properties

        /// <summary>
        /// Команда <b>Cancel</b> в диалоге.
        /// </summary>
        public static RoutedUICommand Cancel {
            get {
                // Lazy creates the command on first use and every later call returns that same
                // instance, so all bindings and handlers see one command object.
                return cmdCancel.Value;
            }
        }

        #endregion

        #region Private Static Methods

        /// <summary>
        /// The bare name becomes the command text and gets a "Command" suffix for its name:
        /// "Cancel" yields text "Cancel" and name "CancelCommand", owned by DialogCommands.
        /// </summary>
        private static RoutedUICommand EnsureCommand([NotNull] string name) {
            if( name == null ) {
                throw new ArgumentNullException("name");
            }
            return new RoutedUICommand(name, name + "Command", typeof(DialogCommands));
        }
        #endregion

        /// <summary>
        /// Команда <b>Cancel</b> в диалоге.
        /// </summary>
        private static readonly Lazy<RoutedUICommand> cmdCancel = new Lazy<RoutedUICommand>(() => EnsureCommand("Cancel"));
    }
}
