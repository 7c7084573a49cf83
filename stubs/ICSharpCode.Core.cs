// Replacement for the parts of SharpDevelop's ICSharpCode.Core that the plug-in calls:
// LoggingService<T>, ResourceService and StringParser.
using System;
using System.Collections.Generic;
using System.Resources;
using System.Text.RegularExpressions;

namespace ICSharpCode.Core
{
    public static class LoggingService<T>
    {
        public static void Error(string message)
        {
            Console.Error.WriteLine("[{0}] {1}", typeof(T).Name, message);
        }

        public static void Error(string message, Exception ex)
        {
            Console.Error.WriteLine("[{0}] {1} {2}", typeof(T).Name, message, ex.Message);
        }
    }

    public static class ResourceService
    {
        private static List<ResourceManager> managers = new List<ResourceManager>();

        public static void RegisterResources(ResourceManager manager)
        {
            managers.Add(manager);
        }

        public static string GetString(string name)
        {
            foreach (ResourceManager manager in managers)
            {
                string text = manager.GetString(name);
                if (text != null)
                    return text;
            }
            return name;
        }
    }

    public static class StringParser
    {
        public static string Parse(string input)
        {
            return Regex.Replace(input, @"\$\{res:([^}]+)\}", m => ResourceService.GetString(m.Groups[1].Value));
        }
    }
}
