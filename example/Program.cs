/*
 * Wires command-line options to a view model and then greets. Each registered option's action sets
 * one GreetingViewModel property, and a PropertyChanged handler echoes every change to the console
 * as "name = value". When Parse succeeds, the greeting is printed Count times using Name; when
 * Parse prints help, nothing is greeted. A CommandLineException becomes a message on standard
 * error and exit code 1.
 */
using System;
using Brarovo.Front.Api.Host.ConsoleUtils;
using Brarovo.UpdateLoader.ConsoleUtils;
using Brarovo.UpdateLoader.MVVM;

namespace Brarovo.UpdateLoader.Example {
    /// <summary>
    /// Пример: разбирает параметры командной строки и передает их значения модели представления.
    /// </summary>
    internal static class Program {
        #region Nested Types

        /// <summary>
        /// Модель представления со значениями параметров.
        /// </summary>
        private sealed class GreetingViewModel : ViewModelBase {
            private string name, level;
            private bool verbose;
            private int count;

            public string Name { get { return name; } set { SetPropertyValue(ref name, value); } }
            public string Level { get { return level; } set { SetPropertyValue(ref level, value); } }
            public bool Verbose { get { return verbose; } set { SetPropertyValue(ref verbose, value); } }
            public int Count { get { return count; } set { SetPropertyValue(ref count, value); } }
        }

        #endregion

        #region Private Static Methods

        private static int Main(string[] args) {
            var viewModel = new GreetingViewModel();
            // The handler finds the changed property by reflection from the event's property name,
            // so it prints the value the setter has just stored.
            viewModel.PropertyChanged += (sender, e) =>
                Console.WriteLine("{0} = {1}", e.PropertyName, sender.GetType().GetProperty(e.PropertyName).GetValue(sender));

            var parser = new CommandLineParser {
                {"n|name=", "the {NAME} to greet", v => viewModel.Name = v},
                {"l|level:", "the greeting's {LEVEL}", v => viewModel.Level = v},
                {"v|verbose", "print more", v => viewModel.Verbose = v != null}
            };
            parser.Add<int>("c|count:", "how many {0:TIMES} to greet", v => viewModel.Count = v);

            try {
                // Parse returns false when it printed help instead.
                if (parser.Parse(args)) {
                    // Count stays 0 until a count value is parsed, so with no -c option no
                    // greeting is printed.
                    for (int i = 0; i < viewModel.Count; i++)
                        Console.WriteLine("Hello, {0}!", viewModel.Name);
                }
                return 0;
            }
            catch (CommandLineException exception) {
                Console.Error.WriteLine(exception.Message);
                return 1;
            }
        }

        #endregion
    }
}
