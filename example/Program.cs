// Example host: does the Zenrolor runtime's part for one call of a Feeding function.
// dotnet run --project example -- <FunctionName> <EquipBrand> [parameter ...] [Equip.Data=v1,v2 ...] < buffer
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Resources;
using ICSharpCode.Core;
using Zenrolor.Equips;
using Zenrolor.Maths;

namespace Zenrolor.Math.Feeding.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Both the function name (args[0]) and the equip brand (args[1]) are used further
            // down, so fewer than two arguments stops the run here.
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: <FunctionName> <EquipBrand> [parameter ...] [Equip.Data=v1,v2 ...] < buffer");
                return 1;
            }
            Assembly plugin = typeof(MixStepList).Assembly;
            // Resources are registered before any IMath object is created or asked for its
            // Caption.
            ResourceService.RegisterResources(new ResourceManager("Zenrolor.Math.Feeding.StringResources", plugin));

            List<string> parameters = new List<string>();
            foreach (string arg in args.Skip(2))
            {
                int eq = arg.IndexOf('=');
                int dot = arg.IndexOf('.');
                // An argument counts as equip data only if it has a '=' with a '.' before it. For
                // example "Pump.Rates=1,2" sets key "Rates" of equip "Pump" to {1,2}, while
                // "a=b.c" stays a plain parameter.
                if (eq < 0 || dot < 0 || dot > eq)
                {
                    parameters.Add(arg);
                    continue;
                }
                string equipName = arg.Substring(0, dot);
                // The equip is created when first named, and later arguments for it add keys.
                // Repeating a key overwrites its values.
                if (!Factory.Instance.AllEquips.ContainsKey(equipName))
                    Factory.Instance.AllEquips.Add(equipName, new BaseEquip());
                Factory.Instance.AllEquips[equipName].Data[arg.Substring(dot + 1, eq - dot - 1)] = arg.Substring(eq + 1).Split(',').Select(int.Parse).ToArray();
            }

            string input = Console.In.ReadToEnd();
            // Null separators split on any whitespace.
            string[] words = input.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            short number;
            // If every word fits a short, e.g. "3 -4" giving {3,-4}, the buffer holds those
            // numbers. Otherwise, e.g. "3 x" or "40000", it holds the whole text as one string.
            // Empty input yields an empty buffer.
            object[] buff = words.All(w => short.TryParse(w, out number))
                ? words.Select(w => (object)short.Parse(w)).ToArray()
                : new object[] { input };

            // Every concrete IMath type is instantiated, then the first whose Name matches exactly
            // is chosen.
            IMath math = plugin.GetTypes().Where(t => typeof(IMath).IsAssignableFrom(t) && !t.IsAbstract)
                .Select(t => (IMath)Activator.CreateInstance(t)).FirstOrDefault(m => m.Name == args[0]);
            if (math == null)
            {
                Console.WriteLine("unknown function: " + args[0]);
                return 1;
            }
            Console.WriteLine(math.Caption);
            object result = math.Execute(parameters.ToArray(), buff, args[1]);
            DataTable table = result as DataTable;
            if (table == null)
            {
                Console.WriteLine(result);
                return 0;
            }
            // Prints a tab-separated header, then one line per row.
            Console.WriteLine(string.Join("\t", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
            foreach (DataRow row in table.Rows)
                Console.WriteLine(string.Join("\t", row.ItemArray));
            return 0;
        }
    }
}
