/*
 * Exercises CommandLineParser through xunit facts. Each fact registers options with a collection
 * initializer, Add or Add<T>, parses an argument array, and then checks one of three things: the
 * values the option actions received, the CommandLineException or ArgumentException thrown, or the
 * exact help text. The Help helper captures help output by pointing Console.Out at a StringWriter
 * for one help parse, and Lines builds the expected text in the same line-ending form.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Brarovo.Front.Api.Host.ConsoleUtils;
using Brarovo.UpdateLoader.ConsoleUtils;
using Xunit;

namespace Brarovo.UpdateLoader.Tests.ConsoleUtils {
    /// <summary>
    /// Проверки разбора командной строки и вывода справки в <see cref="CommandLineParser" />.
    /// </summary>
    public class CommandLineParserTests {
        #region Tests

        [Fact]
        public void ParseRunsTheActionOfEachGivenOption() {
            string name = null;
            bool verbose = false;
            int count = 0;
            var parser = new CommandLineParser {
                {"n|name=", "the {NAME} to greet", v => name = v},
                {"v|verbose", "print more", v => verbose = v != null}
            };
            parser.Add<int>("c|count:", "how many times", v => count = v);

            // Covers the long form with a separate value, a plain short flag, and a short option
            // with an inline "=value" in a single call.
            Assert.True(parser.Parse(new[] {"--name", "World", "-v", "-c=3"}));

            Assert.Equal("World", name);
            Assert.True(verbose);
            Assert.Equal(3, count);
        }

        [Fact]
        public void HelpWritesTheOptionTableAndParseReturnsFalse() {
            var parser = new CommandLineParser {
                {"n|name=", "the {NAME} to greet", v => {}},
                {"v|verbose", "print more", v => {}}
            };

            // The value name in braces is printed after "=" and without braces in the description.
            // The help entry is appended after every registered option.
            Assert.Equal(Lines(
                "  -n, --name=NAME            the NAME to greet",
                "  -v, --verbose              print more",
                "  -h, -?, --help             show this message and exit"), Help(parser, "--help"));
        }

        [Fact]
        public void ValuesAreTakenInlineFromTheNextArgumentAndAfterSlash() {
            var values = new List<string>();
            var parser = new CommandLineParser {{"o|output=", "", values.Add}};

            // Trace: "--output=a" gives a, "-o:b" gives b, "-o c" gives c, "/output d" gives d,
            // and "/o=" gives an empty string. The required value after the last "-o" is taken
            // from the next argument even though "-v" starts with a dash.
            parser.Parse(new[] {"--output=a", "-o:b", "-o", "c", "/output", "d", "/o=", "-o", "-v"});

            Assert.Equal(new[] {"a", "b", "c", "d", "", "-v"}, values);
        }

        [Fact]
        public void TypedValuesAreConverted() {
            int count = 0;
            int? limit = 0;
            var parser = new CommandLineParser();
            parser.Add<int>("c|count=", "", v => count = v);
            parser.Add<int?>("l|limit:", "", v => limit = v);

            parser.Parse(new[] {"-c", "42", "--limit=7"});
            Assert.Equal(42, count);
            Assert.Equal(7, limit);

            // A trailing '-' on an option with a nullable type clears it to null instead of
            // converting a value.
            parser.Parse(new[] {"-c", "1", "--limit-"});
            Assert.Null(limit);

            // A failed conversion is wrapped in CommandLineException, which keeps the conversion
            // error as its inner exception.
            var exception = Assert.Throws<CommandLineException>(() => parser.Parse(new[] {"-c", "abc"}));
            Assert.Equal("Could not convert string 'abc' to type Int32.", exception.Message);
            Assert.NotNull(exception.InnerException);
        }

        [Fact]
        public void BundlesRunEachOptionAndGiveTheRestToAValue() {
            var seen = new List<string>();
            var parser = new CommandLineParser {
                {"v", "", v => seen.Add("v:" + v)},
                {"x", "", v => seen.Add("x:" + v)},
                {"o=", "", v => seen.Add("o:" + v)}
            };

            // "-vx" runs v and x, each receiving the bundle text without its dash. In "-vofile", o
            // takes the rest, "file", as its value. In "-xo", o ends the bundle, so it takes the
            // next argument.
            parser.Parse(new[] {"-vx", "-vofile", "-xo", "next"});

            Assert.Equal(new[] {"v:vx", "x:vx", "v:vofile", "o:file", "x:xo", "o:next"}, seen);
            var exception = Assert.Throws<CommandLineException>(() => parser.Parse(new[] {"-vz"}));
            Assert.Equal("Cannot use unregistered option 'z' in bundle '-vz'.", exception.Message);
            // A double dash turns off bundling, so "--vx" is looked up as one unknown name and
            // fails.
            Assert.Throws<CommandLineException>(() => parser.Parse(new[] {"--vx"}));
        }

        [Fact]
        public void PlusAndMinusSuffixesSetAndClearAnOption() {
            var values = new List<string>();
            var parser = new CommandLineParser {{"d|debug", "", values.Add}};

            // With '+', the flag action receives the whole argument text; with '-', it receives
            // null.
            parser.Parse(new[] {"--debug+", "-d-"});

            Assert.Equal(new[] {"--debug+", null}, values);
        }

        [Fact]
        public void UnknownAndMissingOptionsAreErrors() {
            var parser = new CommandLineParser {{"n|name=", "", v => {}}};

            Assert.Equal("Unrecognized option '--nope'",
                Assert.Throws<CommandLineException>(() => parser.Parse(new[] {"--nope"})).Message);
            // A bare argument is also rejected as an unrecognized option, so the parser accepts no
            // positional arguments.
            Assert.Equal("Unrecognized option 'World'",
                Assert.Throws<CommandLineException>(() => parser.Parse(new[] {"World"})).Message);
            // "-n" needs a value, and no argument follows it, so the option is reported as
            // missing.
            Assert.Equal("Missing required option 'n|name'",
                Assert.Throws<CommandLineException>(() => parser.Parse(new[] {"-n"})).Message);
            // With an empty description, the option column is still padded to 29 characters, which
            // is where descriptions start.
            Assert.Equal(Lines(
                "  -n, --name=VALUE".PadRight(29),
                "  -h, -?, --help             show this message and exit"), Help(parser, "-h"));
        }

        [Fact]
        public void MalformedPrototypesAreRejected() {
            var parser = new CommandLineParser {{"a", "", v => {}}};

            // Each add is rejected: the name 'a' is already registered, '=' and ':' are mixed in
            // one prototype, and '||' leaves an empty name.
            Assert.Throws<ArgumentException>(() => parser.Add("b|a", "", v => {}));
            Assert.Throws<ArgumentException>(() => parser.Add("c=|cc:", "", v => {}));
            Assert.Throws<ArgumentException>(() => parser.Add("c||cc", "", v => {}));
        }

        [Fact]
        public void HelpFormatsValueNamesBracesAndLongDescriptions() {
            var parser = new CommandLineParser {
                {"l|level:", "verbosity", v => {}},
                {"o|output=", "write to {0:FILE}", v => {}},
                {"b", "a {{literal}} brace", v => {}},
                {"a-very-long-option-name=", "x", v => {}},
                {"w", new string('a', 60) + " " + new string('b', 60), v => {}}
            };

            // An option text longer than the 29-column indent puts its description on the next
            // line. The test expects 80-column lines: 60 a's exceed the 51 columns left, so they
            // are cut at 50 plus a hyphen. Continuation lines are indented 31, leaving 49 columns,
            // which fit 48 b's plus a hyphen.
            Assert.Equal(Lines(
                "  -l, --level[=VALUE]        verbosity",
                "  -o, --output=FILE          write to FILE",
                "  -b                         a {literal} brace",
                "      --a-very-long-option-name=VALUE",
                "                             x",
                "  -w                         " + new string('a', 50) + "-",
                "                               " + new string('a', 10),
                "                               " + new string('b', 48) + "-",
                "                               " + new string('b', 12),
                "  -h, -?, --help             show this message and exit"), Help(parser, "/?"));

            parser.Add("z", "a lone } brace", v => {});
            // A single unmatched '}' in a description makes help output throw, unlike the escaped
            // "{{" above.
            Assert.Throws<InvalidOperationException>(() => Help(parser, "-?"));
        }

        #endregion

        #region Private Static Methods

        private static string Lines(params string[] lines) {
            // Help output ends its last line with a newline too, so the expected text gets one.
            return string.Join(Environment.NewLine, lines) + Environment.NewLine;
        }

        private static string Help(CommandLineParser parser, string helpOption) {
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try {
                // Parse returns false when it handles a help option.
                Assert.False(parser.Parse(new[] {helpOption}));
            }
            finally {
                // Console.Out is restored in finally, so a failed assertion does not leave later
                // tests writing to this StringWriter.
                Console.SetOut(console);
            }
            return output.ToString();
        }

        #endregion
    }
}
