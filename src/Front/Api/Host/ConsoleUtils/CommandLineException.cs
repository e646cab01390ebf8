using System;

namespace Brarovo.Front.Api.Host.ConsoleUtils {
    /// <summary>
    /// Исключение, возникающее при ошибке в параметрах командной строки.
    /// </summary>
    public class CommandLineException : Exception {
        #region Constructors

        /// <summary>
        /// Создает экземпляр класса <see cref="CommandLineException" /> с указанным сообщением.
        /// </summary>
        /// <param name="message">Сообщение об ошибке.</param>
        public CommandLineException(string message)
            : base(message) {
        }

        /// <summary>
        /// Создает экземпляр класса <see cref="CommandLineException" /> с указанным сообщением и исключением, вызвавшим его.
        /// </summary>
        /// <param name="message">Сообщение об ошибке.</param>
        /// <param name="innerException">Исключение, ставшее причиной ошибки.</param>
        public CommandLineException(string message, Exception innerException)
            : base(message, innerException) {
        }

        #endregion
    }
}
