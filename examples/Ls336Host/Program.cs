/*
 * Runs a text script against one driver from the command line. Main parses the arguments, builds
 * the host, creates the driver and attaches a printer to its events, then feeds each trimmed line
 * to Run. Run handles a few built-in words itself and sends any other line to Call. Call finds a
 * public member by reflection, converts the words into its parameters with Convert, and returns
 * the result for Format to print. A failing line prints its error, and the loop continues with the
 * next line.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using MCSPlatformCommon.Settings;
using PrisaDex;
using PrisaDex.MLInfrastructure;
using PrisaDex.MLInfrastructure.Enums;

namespace Ls336Host
{
    /// <summary>
    /// Usage: Ls336Host [--settings FILE.json] [SCRIPT]. Runs the script (or standard input) a line
    /// at a time against one driver: connect, disconnect, channels, finish, or "Member arg...".
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Shared by every call. Once Ctrl+C cancels it, it stays cancelled for the rest of the
        /// run, so every later operation given this token sees cancellation.
        /// </summary>
        private static readonly CancellationTokenSource HostCancellation = new CancellationTokenSource();

        public static int Main(string[] args)
        {
            // Invariant culture makes the numbers typed in scripts and the printed results
            // independent of the machine's locale.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            var settingsIndex = Array.IndexOf(args, "--settings");
            var settingsFile = settingsIndex >= 0 ? args[settingsIndex + 1] : null;
            // The script is the first argument that is neither "--settings" nor the file after it;
            // e.g. "--settings s.json run.txt" gives run.txt.
            var script = args.Where((arg, index) => settingsIndex < 0 || (index != settingsIndex && index != settingsIndex + 1)).FirstOrDefault();
            Console.CancelKeyPress += (sender, e) =>
            {
                // Keeps the process alive. Only the token is cancelled, so a running operation can
                // stop while the script loop goes on.
                e.Cancel = true;
                HostCancellation.Cancel();
            };

            var host = new HostPlatform();
            // Without a settings file the driver gets default settings.
            var settings = settingsFile == null ? new Ls336Settings() : JsonSerializer<Ls336Settings>.CreateFromFile(settingsFile);
            var driver = host.CreateDriver(settings);
            PrintEvents(driver);
            var lines = script == null ? ReadLines(Console.In) : File.ReadAllLines(script);
            // Each line is trimmed, and blank lines and lines beginning with # are skipped.
            foreach (var line in lines.Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
            {
                Console.WriteLine($"> {line}");
                try
                {
                    Run(host, driver, line);
                }
                catch (Exception exception)
                {
                    // Reflection wraps a member's exception in TargetInvocationException, so the
                    // wrappers are peeled off to print the inner message.
                    while (exception is TargetInvocationException or AggregateException && exception.InnerException != null)
                    {
                        exception = exception.InnerException;
                    }
                    Console.WriteLine($"error: {exception.Message}");
                    // Any value of HOST_DEBUG, even an empty one, adds the full exception with its
                    // stack trace.
                    if (Environment.GetEnvironmentVariable("HOST_DEBUG") != null) Console.WriteLine(exception);
                }
            }
            // The driver is disconnected once the input ends.
            driver.Connected = false;
            return 0;
        }

        /// <summary>
        /// Lazy, so each standard-input line runs as soon as it is typed rather than after end of
        /// input.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<string> ReadLines(TextReader reader)
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                yield return line;
            }
        }

        private static void Run(HostPlatform host, Ls336Driver driver, string line)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // words always has at least one entry, because blank lines never reach here. The
            // built-in words take precedence over driver members of the same name.
            switch (words[0])
            {
                case "connect":
                    driver.Connected = true;
                    Console.WriteLine($"connected: {driver.LastIdQueryResponse}");
                    return;
                case "disconnect":
                    driver.Connected = false;
                    Console.WriteLine("disconnected");
                    return;
                case "channels":
                    foreach (var channel in host.DataFeedEngine.Channels)
                    {
                        Console.WriteLine($"{channel.FullName} = {Format(channel.CurrentValue)}");
                    }
                    return;
                case "finish":
                    var finish = driver.GetFinishOperation();
                    Console.WriteLine(finish.Description);
                    // Runs synchronously on this thread, with the host token.
                    finish.Operation(HostCancellation.Token);
                    Console.WriteLine("finished");
                    return;
            }
            Console.WriteLine(Format(Call(driver, words[0], words.Skip(1).ToArray())));
        }

        /// <summary>
        /// Calls the public member of that name whose parameters take the arguments (a
        /// CancellationToken parameter gets the host's token); among several, the one with most
        /// parameters. A task is awaited.
        /// </summary>
        private static object Call(object target, string name, string[] arguments)
        {
            // Methods whose parameters cannot take the words are dropped, because Convert returns
            // null for them. The rest are ordered by parameter count, so the longest matching
            // overload wins.
            var candidates = target.GetType().GetMethods()
                .Where(method => method.Name == name)
                .Select(method => (method, values: Convert(method.GetParameters(), arguments)))
                .Where(candidate => candidate.values != null)
                .OrderByDescending(candidate => candidate.method.GetParameters().Length)
                .ToList();
            if (candidates.Count == 0)
            {
                // A property is read only when no method matched and no arguments were given; a
                // property can never be set from a script.
                var property = target.GetType().GetProperty(name);
                if (property != null && arguments.Length == 0)
                {
                    return property.GetValue(target);
                }
                throw new ArgumentException($"No member {name} takes ({string.Join(", ", arguments)}).");
            }
            var result = candidates[0].method.Invoke(target, candidates[0].values);
            if (result is Task task)
            {
                // Blocks until the task ends, so a failure inside the task surfaces here.
                task.GetAwaiter().GetResult();
                // A Task<T> exposes its value through Result, which is read by reflection since T
                // is not known here. A plain Task prints "done".
                return task.GetType().IsGenericType ? task.GetType().GetProperty("Result").GetValue(task) : "done";
            }
            return candidates[0].method.ReturnType == typeof(void) ? "done" : result;
        }

        private static object[] Convert(ParameterInfo[] parameters, string[] arguments)
        {
            // Only parameters the host does not supply need words; e.g. (string,
            // CancellationToken) needs one word.
            var count = parameters.Count(p => !IsHostSupplied(p.ParameterType));
            if (count > 0 && arguments.Length >= count && parameters[0].ParameterType == typeof(string))
            {
                // Raw instrument text takes the words left over: "Query KRDG? A 500". A number after
                // a bare mnemonic is its argument, not the timeout: "Query KRDG? A;SETP? 1".
                var extra = arguments.Length - count + 1;
                // Worked example: "Query KRDG? A 500" against (string, int) has count 2 and three
                // words. So extra is 2, the text is "KRDG? A", and the arguments become "KRDG? A"
                // and "500".
                var text = string.Join(" ", arguments.Take(extra));
                var last = text.Split(';').Last().Trim();
                // With "Query KRDG? A;SETP? 1", the last segment of "KRDG? A;SETP?" is a bare
                // query, so this candidate is rejected. A candidate needing one word, which takes
                // the whole text, can then win.
                if (count > 1 && !last.Contains(' ') && last.EndsWith("?"))
                {
                    return null;
                }
                arguments = new[] {text}.Concat(arguments.Skip(extra)).ToArray();
            }
            // Too few or too many words reject the candidate; without a leading string parameter,
            // words map to parameters one to one.
            if (count != arguments.Length)
            {
                return null;
            }
            var values = new object[parameters.Length];
            var next = 0;
            for (var i = 0; i < parameters.Length; i++)
            {
                var type = parameters[i].ParameterType;
                if (IsHostSupplied(type))
                {
                    // A progress reporter parameter gets null.
                    values[i] = type == typeof(CancellationToken) ? HostCancellation.Token : null;
                    continue;
                }
                // Words are consumed in order for the remaining parameters, and a word that cannot
                // be converted rejects the candidate.
                values[i] = Convert(type, arguments[next++]);
                if (values[i] == null)
                {
                    return null;
                }
            }
            return values;
        }

        /// <summary>The host gives its cancellation token, and no progress reporter.</summary>
        private static bool IsHostSupplied(Type type) =>
            type == typeof(CancellationToken) || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IProgress<>);

        private static object Convert(Type type, string text)
        {
            if (type == typeof(string))
            {
                return text;
            }
            if (type == typeof(Temperature))
            {
                // Only accepts a number joined to K or C, such as "4.2K" or "-10C"; "4.2 K" fails
                // because words are split on spaces.
                var match = Regex.Match(text, @"^(-?[0-9.]+)(K|C)$");
                return match.Success ? new Temperature(double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture), match.Groups[2].Value == "K" ? TemperatureUnits.Kelvin : TemperatureUnits.Celcius) : null;
            }
            if (type.IsEnum)
            {
                // Names match case-insensitively; numeric text such as "2" is refused even though
                // Enum.TryParse would accept it.
                return Enum.TryParse(type, text, true, out var value) && !int.TryParse(text, out _) ? value : null;
            }
            if (type == typeof(bool))
            {
                return bool.TryParse(text, out var value) ? value : null;
            }
            if (type == typeof(int))
            {
                return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : null;
            }
            if (type == typeof(double))
            {
                return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : null;
            }
            // Any other parameter type cannot be given from a script, so the candidate is
            // rejected.
            return null;
        }

        private static string Format(object value)
        {
            // string is tested before IEnumerable because a string enumerates its characters.
            // IDictionary is tested before IEnumerable so entries print as "key: value". Items are
            // formatted recursively.
            return value switch
            {
                null => "null",
                string text => text,
                IDictionary dictionary => string.Join(", ", dictionary.Keys.Cast<object>().Select(key => $"{key}: {Format(dictionary[key])}")),
                IEnumerable items => string.Join(", ", items.Cast<object>().Select(Format)),
                _ when value.ToString() == value.GetType().ToString() => Describe(value),
                _ => value.ToString()
            };
        }

        /// <summary>An object with no text of its own: its public properties.</summary>
        private static string Describe(object value) =>
            "{" + string.Join(", ", value.GetType().GetProperties().Where(property => property.GetIndexParameters().Length == 0)
                .Select(property => $"{property.Name}={property.GetValue(value)}")) + "}";

        /// <summary>Prints every event the driver raises, but the measurement updates (too many).</summary>
        private static void PrintEvents(Ls336Driver driver)
        {
            // PrintEvent is private, so the lookup needs NonPublic together with Static.
            var print = typeof(Program).GetMethod(nameof(PrintEvent), BindingFlags.NonPublic | BindingFlags.Static);
            foreach (var driverEvent in driver.GetType().GetEvents())
            {
                if (driverEvent.Name == nameof(Ls336Driver.TemperatureMeasurementsUpdated) || driverEvent.Name == "PropertyChanged")
                {
                    continue;
                }
                // One static method is bound to each event's own handler type, so a single
                // (object, EventArgs) handler serves events with different EventArgs subclasses.
                driverEvent.AddEventHandler(driver, Delegate.CreateDelegate(driverEvent.EventHandlerType, print));
            }
        }

        private static void PrintEvent(object sender, EventArgs e)
        {
            // A Message property wins; otherwise an ErrorEventArgs shows its exception's message;
            // otherwise all public properties are listed.
            var text = e.GetType().GetProperty("Message")?.GetValue(e) ?? (e is ErrorEventArgs error ? error.GetException().Message : Describe(e));
            Console.WriteLine($"event {e.GetType().Name}: {text}");
        }
    }
}
