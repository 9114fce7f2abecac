// Stand-in for the care platform (Virtualis.PatientManager): the parameters that the practitioner
// sets, the results the game sends, the game's texts, and the platform's connection events.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine.Events;

namespace Virtualis
{
    public static class PatientManager
    {
        /// <summary>
        /// A new session: no parameters, no results, no listeners, not connected.
        /// </summary>
        public static void Reset()
        {
            GPv3.Parameters.Clear();
            GPv3.Results.Clear();
            Communication.OnInitialization = new UnityEvent();
            Communication.OnPause = new UnityEvent();
            Communication.OnPlay = new UnityEvent();
            Communication.CommunicationEtablished = false;
        }

        public static class GPv3
        {
            public static readonly Dictionary<string, object> Parameters = new Dictionary<string, object>();
            public static readonly SortedDictionary<string, object> Results = new SortedDictionary<string, object>(StringComparer.Ordinal);
            static Dictionary<string, string> texts;

            /// <summary>
            /// The game's text file, one "key = text" a line, beside the program.
            /// </summary>
            public static string TextFile = Path.Combine(AppContext.BaseDirectory, "Texts.txt");

            public static T TryGetParameter<T>(string name, T defaultValue)
            {
                if (!Parameters.TryGetValue(name, out object value))
                {
                    return defaultValue;
                }
                try
                {
                    return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
                }
                catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
                {
                    return defaultValue;
                }
            }

            public static bool TrySetParameter<T>(string name, T value)
            {
                Parameters[name] = value;
                return true;
            }

            public static bool TrySetResult<T>(string name, T value)
            {
                Results[name] = value;
                return true;
            }

            public static string GetTranslation(string key, params object[] args)
            {
                texts ??= File.ReadLines(TextFile).Select(line => line.Split('=', 2))
                    .Where(parts => parts.Length == 2).ToDictionary(parts => parts[0].Trim(), parts => parts[1].Trim());
                if (!texts.TryGetValue(key, out string text))
                {
                    return key;
                }
                return args.Length > 0 ? string.Format(CultureInfo.InvariantCulture, text, args) : text;
            }
        }

        public static class Communication
        {
            public static UnityEvent OnInitialization = new UnityEvent();
            public static UnityEvent OnPause = new UnityEvent();
            public static UnityEvent OnPlay = new UnityEvent();
            public static bool CommunicationEtablished;

            public static void UpdateAllParameters() => Send(GPv3.Parameters.OrderBy(p => p.Key, StringComparer.Ordinal));

            public static void UpdateAllResults() => Send(GPv3.Results);

            static void Send(IEnumerable<KeyValuePair<string, object>> values)
            {
                foreach (var pair in values)
                {
                    Console.WriteLine($"{pair.Key} = {Format(pair.Value)}");
                }
            }

            public static string Format(object value) => Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
