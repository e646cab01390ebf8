/*
 * Parses command-line arguments against options registered through the Add overloads, runs each
 * option's callback with its value, and prints a help screen. Each Add call builds an Option from
 * a prototype string and indexes it by every name, so all Add calls must come before Parse. Parse
 * reads the arguments in order and shares one ParsingContext across them. The context holds an
 * option that is still waiting for its value, so the next argument becomes that value. After all
 * arguments are read, Parse checks for help and then for unparsed required options; the help text
 * is laid out by StringCoda.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Brarovo.Front.Api.Host.ConsoleUtils;
using Brarovo.Framework.Attributes.JetBrains;
using Brarovo.Framework.Common;

namespace Brarovo.UpdateLoader.ConsoleUtils
{
    /// <summary>
    /// Представляет средства для обработки параметров командной строки.
    /// </summary>
    internal sealed class CommandLineParser : IEnumerable<bool> {
        #region Enums

        /// <summary>
        /// Возможные варианты указания значения опции.
        /// </summary>
        private enum OptionNecessity {
            /// <summary>
            /// Значение для опции не требуется.
            /// </summary>
            None,
            /// <summary>
            /// Значение для опции необязательно.
            /// </summary>
            Optional,
            /// <summary>
            /// Значение для опции обязательно.
            /// </summary>
            Required
        }
        #endregion

        #region Private Static Classes

        /// <summary>
        /// Реализация строк с переносами.
        /// </summary>
        private static class StringCoda {
            #region Public Static Methods

            /// <summary>
            /// Создание строки с переносами.
            /// </summary>
            /// <param name="self">Входная строка.</param>
            /// <param name="widths">Порядок переноса.</param>
            /// <returns>Строка с переносами.</returns>
            /// <exception cref="ArgumentNullException"><paramref name="widths"/> равен null.</exception>
            public static IEnumerable<string> WrappedLines(string self, params int[] widths) {
                // The check sits outside the iterator because iterator bodies run only when
                // enumerated, so a null would otherwise surface late.
                if (widths == null)
                    throw new ArgumentNullException("widths");
                return CreateWrappedLinesIterator(self, widths);
            }

            #endregion

            #region Private Static Methods

            /// <summary>
            /// Each pass cuts one line at the current width, preferring to break after a
            /// non-alphanumeric character. It hyphenates a word only when none fits, and the last
            /// width keeps being reused for all further lines.
            /// </summary>
            private static IEnumerable<string> CreateWrappedLinesIterator(string self, IEnumerable<int> widths) {
                if (string.IsNullOrEmpty(self)) {
                    yield return string.Empty;
                }
                else {
                    using (IEnumerator<int> ewidths = widths.GetEnumerator())
                    {
                        // Null means the enumerator has not been advanced yet, true means widths
                        // remain, and false means the list is exhausted and the current width is
                        // kept.
                        bool? hw = default(bool?);
                        // With an empty widths list, int.MaxValue stays the width, so the whole
                        // text comes back as a single line.
                        int width = GetNextWidth(ewidths, int.MaxValue, ref hw);
                        int start = 0;
                        do {
                            // Example: "abc def ghi" at width 6 gives end 4, after the space; c is
                            // that space, so end drops to 3 and the line is "abc".
                            int end = GetLineEnd(start, width, self);
                            char c = self[end - 1];
                            if (char.IsWhiteSpace(c))
                                --end;
                            // A hyphen is added only when the cut falls between two word
                            // characters and is not at the end of the text. Example: "abcdefgh" at
                            // width 4 gives end 4 on 'd', which becomes end 3 and the line "abc-".
                            bool needContinuation = end != self.Length && !IsEolChar(c);
                            var continuation = "";
                            if (needContinuation) {
                                --end;

                                continuation = "-";
                            }

                            // In the hyphen case the line length, including "-", still equals the
                            // width.
                            string line = self.Substring(start, end - start) + continuation;
                            yield return line;
                            start = end;
                            // The trailing space or newline dropped above is skipped so the next
                            // line does not start with it.
                            if (char.IsWhiteSpace(c)) {
                                ++start;
                            }
                            // Example: widths (51, 49) give 51 for the first line, 49 for the
                            // second, and 49 for every line after, once MoveNext returns false.
                            width = GetNextWidth(ewidths, width, ref hw);
                        } while (start < self.Length);
                    }
                }
            }

            /// <summary>
            /// Once eValid is false, MoveNext is never called again and the last width is returned
            /// unchanged.
            /// </summary>
            private static int GetNextWidth(IEnumerator<int> widths, int curWidth, ref bool? eValid) {
                if (eValid != null && !(bool) eValid) {
                    return curWidth;
                }

                eValid = widths.MoveNext();
                curWidth = eValid.Value ? widths.Current : curWidth;
                // '.' is any character, - is for a continuation
                const string minWidth = ".-";
                // At least two columns are needed, one character plus the hyphen. With width 1 a
                // hyphenated line would hold no character and start would never advance.
                if (curWidth < minWidth.Length) {
                    throw new ArgumentOutOfRangeException("widths",
                        $"Element must be >= {minWidth.Length}, was {curWidth}.");
                }
                return curWidth;
            }

            /// <summary>
            /// Any character that is not a letter or digit, including spaces, punctuation and '\n',
            /// counts as a place where a line may end.
            /// </summary>
            private static bool IsEolChar(char c) {
                return !char.IsLetterOrDigit(c);
            }

            /// <summary>
            /// Returns the exclusive end of the next line. A newline ends the line right after it;
            /// otherwise the line ends after the last break character in the window, or at the full
            /// window if there is none or the text ends inside it.
            /// </summary>
            private static int GetLineEnd(int start, int length, string description) {
                int end = Math.Min(start + length, description.Length);
                int sep = -1;
                for (int i = start; i < end; ++i) {
                    if (description[i] == '\n')
                        return i + 1;
                    if (IsEolChar(description[i]))
                        sep = i + 1;
                }
                if (sep == -1 || end == description.Length)
                    return end;
                return sep;
            }

            #endregion
        }
        #endregion

        #region Nested Types

        /// <summary>
        /// Представляет контекст обработки параметров, передаваемых через командную строку.
        /// </summary>
        private sealed class ParsingContext {
            #region Public Properties and Indexers
            /// <summary>
            /// Текущая обрабатываемая команда.
            /// </summary>
            public Option CurrentOption { get; set; }
            #endregion

            #region Public Methods and Operators
            /// <summary>
            /// Обрабатывает значения опций в строке.
            /// </summary>
            /// <param name="value">Строка со значением параметра.</param>
            /// <exception cref="InvalidOperationException"><see cref="CurrentOption"/> пустой.</exception>
            public void ProcessValue(string value) {
                // ProcessValue is only reached after Parse, ParseBool or ParseBundledValue has set
                // CurrentOption to the option that owns the value.
                if (CurrentOption == null) {
                    throw new InvalidOperationException("ParsingContext.Option is null.");
                }
                // The callback runs before the option is recorded, so if the callback throws, the
                // option is not counted as parsed.
                CurrentOption.Invoke(value);
                // ParsedOptions is a set, so an option given several times is recorded once,
                // though its callback runs each time.
                ParsedOptions.Add(CurrentOption);
                // Clearing the option here tells the next argument that it is not a pending value.
                CurrentOption = null;
            }

            #endregion

            #region Public Fields

            /// <summary>
            /// Все обработанные параметры.
            /// </summary>
            public readonly HashSet<Option> ParsedOptions = new HashSet<Option>();
            #endregion
        }

        /// <summary>
        /// Представляет параметр из командной строки.
        /// </summary>
        private sealed class Option {
            #region Private Fields
            /// <summary>
            /// Описание параметра.
            /// </summary>
            private readonly string description;
            /// <summary>
            /// Возможные наименования параметра.
            /// </summary>
            private readonly ICollection<string> names;
            /// <summary>
            /// Тип параметра.
            /// </summary>
            private readonly OptionNecessity type;

            /// <summary>
            /// The callback that receives the option value; the constructor rejects null for it.
            /// </summary>
            private readonly Action<string> action;

            #endregion

            #region Private Static Fields

            /// <summary>
            /// '=' marks a required value and ':' an optional one, as mapped by GetOptionValueType.
            /// </summary>
            private static readonly char[] NameTerminator = new char[] {'=', ':'};

            #endregion

            #region Constructors

            /// <summary>
            /// Создает экземпляр класса <see cref="Option" /> с указанными свойствами.
            /// </summary>
            /// <param name="prototype">Строка с возможными вариантами ввода параметра.</param>
            /// <param name="description">Описание возможности.</param>
            /// <param name="action">Действие для параметра.</param>
            /// <exception cref="ArgumentNullException">Один из параметров <paramref name="prototype"/> или <paramref name="action"/> равен null</exception>
            /// <exception cref="ArgumentException"><paramref name="prototype"/> пустой, имеет пустые варианты или конфликтующие типы значения.</exception>
            public Option(string prototype, string description, Action<string> action) {
                if (prototype == null) 
                    throw new ArgumentNullException("prototype");
                if (prototype.Length == 0) 
                    throw new ArgumentException("Cannot be the empty string.", "prototype");
                if (action == null)
                    throw new ArgumentNullException("action");

                this.description = description;
                this.action = action;
                names = new List<string>();
                // Example: "o|output=" gives the names "o" and "output" with type Required, and
                // "v|verbose" gives type None.
                string[] parts = prototype.Split('|');
                foreach (var part in parts)
                {
                    if (string.IsNullOrWhiteSpace(part))
                        throw new ArgumentException("Empty option names are not supported.", "prototype");
                    int separatorIndex = part.IndexOfAny(NameTerminator);
                    // A name part with no separator does not change the option type.
                    if (separatorIndex == -1) {
                        names.Add(part);
                        continue;
                    }

                    // Only the text before the first '=' or ':' becomes a name; anything after the
                    // separator is ignored.
                    names.Add(part.Substring(0, separatorIndex));

                    OptionNecessity currentOptionType = GetOptionValueType(part[separatorIndex]);
                    // Every part that has a separator must use the same one: "a:|b=" throws, while
                    // "a|b=" is Required.
                    if (type == OptionNecessity.None) {
                        type = currentOptionType;
                    }
                    else if (type != currentOptionType) {
                        throw new ArgumentException($"Conflicting option types: '{type}' vs. '{currentOptionType}'.", "prototype");
                    }
                }
            }

            #endregion

            #region Public Properties and Indexers

            /// <summary>
            /// Описание параметра.
            /// </summary>
            public string Description {
                get { return description; }
            }
            /// <summary>
            /// Тип параметра.
            /// </summary>
            public OptionNecessity OptionNecessity {
                get { return type; }
            }
            /// <summary>
            /// Возможные варианты написания.
            /// </summary>
            internal IEnumerable<string> Names {
                get { return names; }
            }

            #endregion
            #region Public Methods and Operators

            /// <summary>
            /// Выполяет действие для заданного значения параметра.
            /// </summary>
            /// <param name="value">Значение параметра.</param>
            public void Invoke([NotNull] string value) {
                action.Invoke(value);
            }

            #endregion
            #region Private Static Methods

            /// <summary>
            /// Определяет тип значения опции по разделителю.
            /// </summary>
            /// <param name="separator">Разделитель имени и значения.</param>
            /// <returns>Тип значения опции.</returns>
            [Pure]
            private static OptionNecessity GetOptionValueType(char separator) {
                // Any character other than ':' or '=' throws, although the constructor only passes
                // characters from NameTerminator.
                switch (separator) {
                    case ':':
                        return OptionNecessity.Optional;
                    case '=':
                        return OptionNecessity.Required;
                    default:
                        throw new ArgumentOutOfRangeException("separator", separator, "Unsupported separator.");
                }
            }
            #endregion
        }
        #endregion

        #region Private Fields

        /// <summary>
        /// Option names and their value placeholder fill the first 29 columns of each help line.
        /// </summary>
        private const int OptionWidth = 29;
        /// <summary>
        /// The first description line starts at column 29 and may use 51 columns, ending at 80.
        /// </summary>
        private const int DescriptionFirstWidth = (80 - OptionWidth);
        /// <summary>
        /// Later description lines are indented by 31 spaces (OptionWidth + 2) and hold 49 columns,
        /// again ending at 80.
        /// </summary>
        private const int DescriptionRemWidth = (80 - OptionWidth - 2);
        /// <summary>
        /// Example: "--out=file.txt" gives flag "--", name "out", sep "=", value "file.txt". "-abc"
        /// gives flag "-" and name "abc", and "/x" is accepted too.
        /// </summary>
        private readonly Regex optionPattern = new Regex(@"^(?<flag>--|-|/)(?<name>[^:=]+)((?<sep>[:=])(?<value>.*))?$");
        /// <summary>
        /// Help takes no value and its callback does nothing; Parse detects it through
        /// ParsedOptions.
        /// </summary>
        private readonly Option help = new Option("h|?|help", "show this message and exit", text => {});
        private readonly IList<Option> options = new List<Option>();
        /// <summary>
        /// Maps every name of every option, help included, to its Option; Dictionary.Add throws on
        /// a repeated name.
        /// </summary>
        private readonly Dictionary<string, Option> optionsByName = new Dictionary<string, Option>();

        #endregion

        #region Constructors

        /// <summary>
        /// Создает экземпляр класса <see cref="CommandLineParser" />.
        /// </summary>
        public CommandLineParser() {
            // Help is indexed by name but kept out of the options list, so the required-option
            // check never looks at it.
            foreach (var name in help.Names) {
                optionsByName.Add(name, help);
            }
        }

        #endregion

        #region Interface Implementations

        /// <summary>
        /// Implementing IEnumerable lets the Add overloads be used in a collection initializer;
        /// enumeration itself yields no items.
        /// </summary>
        IEnumerator<bool> IEnumerable<bool>.GetEnumerator() {
            yield break;
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return ((IEnumerable<bool>) this).GetEnumerator();
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Добавляет <paramref name="action"/> в список команд.
        /// </summary>
        /// <param name="prototype">Описание возможных вариантов написания параметра.</param>
        /// <param name="description">Описание параметра.</param>
        /// <param name="action">Действие, которое надо выполнить при встрече параметра.</param>
        /// <exception cref="ArgumentNullException">Один из параметров равен null.</exception>
        public void Add([NotNull] string prototype, [NotNull] string description, [NotNull] Action<string> action) {
            if (prototype == null) {
                throw new ArgumentNullException("prototype");
            }
            if (description == null) {
                throw new ArgumentNullException("description");
            }
            if (action == null) {
                throw new ArgumentNullException("action");
            }
            // The Option constructor rejects an empty prototype, empty names and conflicting
            // separators.
            var option = new Option(prototype, description, action);
            options.Add(option);
            // A name that is already registered, such as "h", "?" or "help", makes Dictionary.Add
            // throw ArgumentException.
            foreach (var name in option.Names)
                optionsByName.Add(name, option);
        }

        /// <summary>
        /// Добавляет <paramref name="action"/> в список команд и приводит значения параметра к указанному типу.
        /// </summary>
        /// <typeparam name="T">Тип значения.</typeparam>
        /// <param name="prototype">Описание возможных вариантов написания параметра.</param>
        /// <param name="description">Описание параметра.</param>
        /// <param name="action">Действие, которое надо выполнить при встрече параметра.</param>
        /// <exception cref="ArgumentNullException">Один из параметров равен null.</exception>
        /// <exception cref="CommandLineException">При невозможности конвертации строки к нужному типу.</exception>
        public void Add<T>([NotNull] string prototype, [NotNull] string description, [NotNull] Action<T> action) {
            if (prototype == null) {
                throw new ArgumentNullException("prototype");
            }
            if (description == null) {
                throw new ArgumentNullException("description");
            }
            if (action == null) {
                throw new ArgumentNullException("action");
            }
            // Wraps the typed callback in a string callback, so conversion happens only when the
            // option is actually matched.
            Add(prototype, description, s => {
                Type tType = typeof (T);
                // For a Nullable type such as int?, the converter of the underlying type (int) is
                // used.
                Type tUnderlyingType = (tType.IsGenericType && tType.GetGenericTypeDefinition() == typeof (Nullable<>)
                    ? tType.GetGenericArguments()[0]
                    : tType);
                TypeConverter converter = TypeDescriptor.GetConverter(tUnderlyingType);
                T value;
                try {
                    // A null value, as ParseBool passes for a trailing '-', becomes default(T):
                    // false for bool and null for bool?.
                    value = (s == null ? default(T) : (T) converter.ConvertFromString(s));
                }
                catch (Exception exception) {
                    // Any converter failure is rethrown as CommandLineException with the original
                    // kept as the inner exception.
                    throw new CommandLineException($"Could not convert string '{s}' to type {tUnderlyingType.Name}.", exception);
                }
                action(value);
            });
        }

        /// <summary>
        /// Анализирует все переданные аргументы и выполняет действия для найденных параметров.
        /// </summary>
        /// <param name="arguments">Аргументы.</param>
        /// <returns>false, если запрошена справка (она выводится на консоль), иначе true.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="arguments"/> равен null.</exception>
        /// <exception cref="CommandLineException">При неизвестной или пропущенной обязательной опции.</exception>
        public bool Parse([NotNull] IEnumerable<string> arguments) {
            if (arguments == null)
                throw new ArgumentNullException("arguments");

            // A fresh context per call keeps pending options and parsed sets from leaking between
            // Parse calls.
            var context = new ParsingContext();

            foreach (var argument in arguments)
            {
                // An argument that neither matches the option pattern nor serves as a pending
                // value fails here. This includes plain words such as "file.txt".
                if (!Parse(argument, context))
                {
                    throw new CommandLineException($"Unrecognized option '{argument}'");
                }
            }

            // By this point the callbacks of every other option have already run. When help is
            // present, the required-option check is skipped.
            if (context.ParsedOptions.Contains(help)) {
                WriteOptionDescriptions(Console.Out);
                return false;
            }

            // An option whose value was expected from the next argument but never arrived is not
            // in ParsedOptions, so a Required one fails here.
            Option o = options.FirstOrDefault(option => option.OptionNecessity == OptionNecessity.Required && !context.ParsedOptions.Contains(option));
            if (o != null) {
                throw new CommandLineException($"Missing required option '{string.Join("|", o.Names)}'");
            }

            return true;
        }

        #endregion

        #region Private Methods
        #region Parse

        /// <summary>
        /// Returns false when the argument has no leading "--", "-" or "/" or no name. Otherwise it
        /// fills flag and name, and fills separator and value only when a separator is present.
        /// </summary>
        private bool GetOptionParts(string argument, out string flag, out string name, [CanBeNull] out string separator, [CanBeNull] out string value)
        {
            if (argument == null)
                throw new ArgumentNullException("argument");
            flag = name = separator = value = null;

            Match m = optionPattern.Match(argument);
            if (!m.Success) {
                return false;
            }
            flag      = m.Groups["flag"]     .Value;
            name      = m.Groups["name"]     .Value;
            // The value group can match an empty string, so "--out=" gives value "" rather than
            // null.
            if (m.Groups["sep"].Success && m.Groups["value"].Success)
            {
                separator = m.Groups["sep"].Value;
                value     = m.Groups["value"].Value;
            }
            return true;
        }

        /// <summary>
        /// Осуществляет разбор аргумента командной строки.
        /// </summary>
        /// <param name="argument">Аргумент.</param>
        /// <param name="context">Контекст комадной строки.</param>
        /// <returns>True, если удалось обработать опцию, false, если опция не найдена и ее не получилось обработать каким-н. другим способом.</returns>
        /// <exception cref="ArgumentNullException">Один из параметров <paramref name="argument"/> или <paramref name="context"/> равен null.</exception>
        /// <exception cref="CommandLineException">При неизвестной опции или пропущенном обязательном параметре.</exception>
        /// <exception cref="InvalidOperationException">При неизвестном типе опции.</exception>
        private bool Parse([NotNull] string argument, [NotNull] ParsingContext context) {
            if (argument == null)
                throw new ArgumentNullException("argument");
            if (context == null)
                throw new ArgumentNullException("context");

            // A pending option takes the whole argument as its value, even if it looks like an
            // option: "-o" "-x" passes "-x" to o.
            if (context.CurrentOption != null) {
                context.ProcessValue(argument);
                return true;
            }

            string flag, name, separator, value;
            // Not matching the pattern is reported as false, which the public Parse turns into
            // "Unrecognized option".
            if (!GetOptionParts(argument, out flag, out name, out separator, out value)) {
                return false;
            }

            Option option;

            // An exact name match wins before the boolean and bundle forms are tried.
            if (optionsByName.TryGetValue(name, out option)) {
                context.CurrentOption = option;
                switch (context.CurrentOption.OptionNecessity) {
                    case OptionNecessity.None:
                        // An option without a value receives its own name as the callback
                        // argument, for example "verbose".
                        context.ProcessValue(name);
                        break;
                    // With no inline value, CurrentOption stays set and the next argument becomes
                    // the value. This also applies to Optional options.
                    case OptionNecessity.Optional:
                    case OptionNecessity.Required:
                    // Parameter requires a value
                        if (value != null)
                            context.ProcessValue(value);
                        break;
                }
                return true;
            }

            // Example: "--debug-" with "debug" registered is handled here.
            if (ParseBool(argument, name, context)) {
                return true;
            }
            // A missing separator or value concatenates as empty, so "-vo=x" passes the bundle
            // "vo=x".
            if (ParseBundledValue(flag, name + separator + value, context)) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Accepts a registered name followed by '+' or '-', whatever the option's value type. It
        /// sets it as the current option and passes the value straight to it.
        /// </summary>
        private bool ParseBool(string option, string name, ParsingContext context) {
            string rname;
            if (name.Length < 1 || (name[name.Length - 1] != '+' && name[name.Length - 1] != '-') || !optionsByName.ContainsKey(rname = name.Substring(0, name.Length-1))) {
                return false;
            }

            // A '+' passes the whole argument text, such as "--debug+", and a '-' passes null.
            string optionValue = name[name.Length-1] == '+' ? option : null; 
            context.CurrentOption = optionsByName[rname];
            context.ProcessValue(optionValue);
            return true;
        }

        /// <summary>
        /// Осуществляет разбор пакета с аргументами.
        /// </summary>
        /// <param name="context">Контекст.</param>
        /// <param name="optionsBundle">Строка с опциями.</param>
        /// <param name="flag">Флаг, с которого начинается проверка.</param>
        /// <returns>True, если удалось обработать аргументы, false иначе.</returns>
        private bool ParseBundledValue(string flag, string optionsBundle, ParsingContext context) {
            // Only a single dash allows bundling; "--" and "/" arguments fall through to failure.
            if (flag != "-") {
                return false;
            }

            // Each character is looked up as a one-letter option name.
            for (var i = 0; i < optionsBundle.Length; ++i) {
                char c = optionsBundle[i];
                string opt = c.ToString();
                context.CurrentOption = optionsByName.GetOrDefault(opt);
                if (context.CurrentOption == null) {
                    // An unknown first character means the argument is not a bundle, so false lets
                    // the caller report it. An unknown later character is an error inside a bundle
                    // and throws.
                    if (i == 0) {
                        return false;
                    }
                    throw new CommandLineException($"Cannot use unregistered option '{opt}' in bundle '{flag}{optionsBundle}'.");
                }
                switch (context.CurrentOption.OptionNecessity) {
                    case OptionNecessity.None:
                        // Value-less options in a bundle each receive the whole bundle string and
                        // scanning goes on.
                        context.ProcessValue(optionsBundle);
                        continue;
                    case OptionNecessity.Optional:
                    case OptionNecessity.Required:
                        // Parameter requires a value
                        if (i + 1 < optionsBundle.Length) {
                            // Example: with "v" and "o=" registered, "-vofile" runs v with
                            // "vofile" and o with "file".
                            context.ProcessValue(optionsBundle.Substring(i + 1));
                        }
                        // If the value-taking letter is last, as in "-vo", CurrentOption stays set
                        // and the next argument is its value. Letters after it are never treated
                        // as options.
                        return true;
                    default:
                        throw new InvalidOperationException("Unknown OptionNecessity: " + context.CurrentOption.OptionNecessity);
                }
            }
            return true;
        }
        #endregion
        #region WriteDescriptions

        /// <summary>
        /// Выводит описание аргументов.
        /// </summary>
        /// <param name="o">Поток вывода, куда выводятся строки.</param>
        private void WriteOptionDescriptions(TextWriter o) {
            // Each option is printed as its names and placeholder, padded to OptionWidth, followed
            // by the wrapped description.
            foreach (var opt in this.options.ContinueWith(this.help)) {
                int written = 0;

                WriteOptionPrototype(o, opt, out written);

                // A prototype of 29 or more characters gets a line of its own, and the description
                // starts on the next line at column 29.
                if (written < OptionWidth)
                    o.Write(new string(' ', OptionWidth - written));
                else {
                    o.WriteLine();
                    o.Write(new string(' ', OptionWidth));
                }

                // The first wrapped line continues the current line, and later lines are indented
                // by 31 spaces.
                WriteDescription(o, opt.Description, new string(' ', OptionWidth + 2), DescriptionFirstWidth, DescriptionRemWidth);
            }
        }

        private static void WriteDescription(TextWriter o, string value, string prefix, int firstWidth, int remWidth)
        {
            // The first line gets no prefix because the cursor already sits after the option
            // column.
            bool indent = false;
            foreach (string line in GetLines(GetDescription(value), firstWidth, remWidth))
            {
                if (indent)
                    o.Write(prefix);
                o.WriteLine(line);
                indent = true;
            }
        }

        /// <summary>
        /// Выводит возможные варианты написания <paramref name="option"/>.
        /// </summary>
        /// <param name="o">Поток вывода, куда записываются строки.</param>
        /// <param name="option">Вариант опции, про который надо вывести в выходной поток.</param>
        /// <param name="written">Длина строки, которая была выведена.</param>
        private static void WriteOptionPrototype(TextWriter o, Option option, out int written) {
            // written counts the characters output so the caller can pad to OptionWidth.
            written = 0;

            bool indent = true;
            foreach (string name in option.Names) {
                if (indent) {
                    // Single-letter names get "  -" and longer ones "      --", both ending at
                    // column 8 so long names line up. Example: "o|output=" with "{FILE}" in its
                    // description prints "  -o, --output=FILE", 19 characters.
                    Write(o, ref written, name.Length == 1 ? "  -" : "      --");
                    Write(o, ref written, name);
                    indent = false;
                }
                else {
                    Write(o, ref written, ", ");
                    Write(o, ref written, name.Length == 1 ? "-" : "--");
                    Write(o, ref written, name);
                }
            }

            // Only options that take a value show a placeholder, and an optional value is wrapped
            // in brackets, as in "[=FILE]".
            if (option.OptionNecessity.In(OptionNecessity.Optional, OptionNecessity.Required)) {
                if (option.OptionNecessity == OptionNecessity.Optional) {
                    Write(o, ref written, "[");
                }
                Write(o, ref written, "=" + GetArgumentName(option.Description));
                if (option.OptionNecessity == OptionNecessity.Optional) {
                    Write(o, ref written, "]");
                }
            }
        }

        private static void Write(TextWriter o, ref int n, string s) {
            n += s.Length;
            o.Write(s);
        }

        /// <summary>
        /// Picks the placeholder name shown after '=' from the first braced part of the
        /// description, and falls back to "VALUE".
        /// </summary>
        private static string GetArgumentName(string description)
        {
            if (description == null)
                return "VALUE";

            // "{0:" is searched first, so "level {0:N}" gives "N"; otherwise the first "{", so
            // "Write to {FILE}" gives "FILE".
            foreach (string pattern in new[] { @"{0:", "{" })
            {
                int start, j = 0;
                do
                {
                    start = description.IndexOf(pattern, j, StringComparison.Ordinal);
                }
                while (start >= 0 && j != 0 && description[j++ - 1] == '{');
                if (start == -1)
                    continue;

                // If the brace is never closed, the next pattern is tried and, failing that,
                // "VALUE" is returned.
                int end = description.IndexOf("}", start, StringComparison.Ordinal);
                if (end == -1)
                    continue;

                return description.Substring(start + pattern.Length, end - start - pattern.Length);
            }

            return "VALUE";
        }

        /// <summary>
        /// Фильтрует строку, форматируя ее для дальнейшего вывода в поток.
        /// </summary>
        /// <param name="description">Строка, которую надо отформатировать.</param>
        /// <exception cref="InvalidOperationException">При неверном формате строки.</exception>
        private static string GetDescription(string description) {
            // Removes the brace markup so that "{FILE}" prints as "FILE", "{0:N}" as "N", "{{" as
            // "{" and "}}" as "}".
            if (description == null)
                return string.Empty;
            var sb = new StringBuilder(description.Length);
            // current is -1 outside braces; inside braces it is the index where the kept text
            // begins.
            int current = -1;
            for (int i = 0; i < description.Length; i++) {
                switch (description[i]) {
                    case '{':
                        // A second '{' right after an opening one is an escaped brace and is
                        // written as a literal '{'.
                        if (i == current) {
                            sb.Append('{');
                            current = -1;
                        }
                        else if (current < 0)
                            current = i + 1;
                        continue;
                    case '}':
                        // A '}' outside braces must be doubled; a lone one, or one at the very
                        // end, throws InvalidOperationException.
                        if (current < 0) {
                            if (i + 1 == description.Length || description[++i] != '}')
                                throw new InvalidOperationException("Invalid option description: " + description);
                            sb.Append("}");
                        }
                        else {
                            sb.Append(description.Substring(current, i-current));
                            current = -1;
                        }
                        continue;
                    // Inside braces only the text after the last ':' is kept, so "{0:N}" yields
                    // "N".
                    case ':':
                        if (current >= 0) {
                            current = i + 1;
                            continue;
                        }
                        break;
                }
                // Characters inside braces are not copied here; they are added in one piece when
                // the closing '}' arrives. Text after an unclosed '{' is dropped.
                if (current < 0) {
                    sb.Append(description[i]);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// The first width applies to the first line, and the second is reused for all remaining
        /// lines.
        /// </summary>
        private static IEnumerable<string> GetLines(string description, int firstWidth, int remWidth) {
            return StringCoda.WrappedLines(description, firstWidth, remWidth);
        }

        #endregion
        #endregion
    }
}
