/*
 * Tests the plug-in's nine IMath feeding functions by finding each one through reflection and
 * calling Execute with a flat buffer of boxed 16-bit PLC words, which Row, Text, FloatWords and
 * Int32Words build here. The static constructor fills a temporary SQLite file once and points both
 * database types at it through the environment variables that the DataSourceFactory stub reads.
 * UseDatabase also clears the lookup keys from the shared CacheFactory, so names are loaded again
 * from whatever database is set. The cache, the equipment registry of the Factory stub and the
 * step counter are static and shared by every test. Each test therefore takes fresh step numbers
 * from NewStep and registers equipment under its own name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Xml.Serialization;
using ICSharpCode.Core;
using Microsoft.Data.Sqlite;
using Xunit;
using Zenrolor.Basic;
using Zenrolor.Equips;
using Zenrolor.Maths;

namespace Zenrolor.Math.Feeding.Tests
{
    /// <summary>
    /// The functions keep static state and share cache keys, so every test is in this one class (one collection).
    /// </summary>
    public class FeedingTests
    {
        /// <summary>
        /// The plug-in assembly is found through one of its types; AllMath scans its types, and the
        /// static constructor loads its string resources from it.
        /// </summary>
        private static readonly Assembly Plugin = typeof(MixStepList).Assembly;
        /// <summary>
        /// A new file in the temp folder with a fresh Guid in its name, so no tables or rows from
        /// an earlier run are met.
        /// </summary>
        private static readonly string Database = "Data Source=" + Path.Combine(Path.GetTempPath(), "feeding-tests-" + Guid.NewGuid() + ".db");
        /// <summary>
        /// UseDatabase clears these keys so that no lookup loaded under an earlier database setting
        /// is read back from CacheFactory.
        /// </summary>
        private static readonly string[] CacheKeys = { "MixTerm", "MixAction", "PlanState", "MillActionAddress", "MixActionAddress" };
        /// <summary>
        /// Shared by every test; NewStep decrements it before use, so the first step it hands out
        /// is -2.
        /// </summary>
        private static int step = -1;

        /// <summary>
        /// Runs once, before the first test: it registers resources, builds the schema and seed
        /// rows, then sets the database.
        /// </summary>
        static FeedingTests()
        {
            // Without this, the ResourceService stub has no manager and gives back each resource
            // name itself instead of its text.
            ResourceService.RegisterResources(new ResourceManager("Zenrolor.Math.Feeding.StringResources", Plugin));
            using (SqliteConnection connection = new SqliteConnection(Database))
            {
                connection.Open();
                SqliteCommand command = connection.CreateCommand();
                // Feeding.sql must sit beside the test binaries; the seed rows are appended so
                // that one command creates and fills the tables. Term 4 has '1' in its last column
                // and is expected to give no name. Term 65539 does not fit in one 16-bit word, so
                // decoding it checks that both words of a term are joined.
                command.CommandText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Feeding.sql"))
                    + "INSERT INTO PmtMixTerm VALUES (3, 'T3', '温度到', '0'), (65539, 'T65539', '能量到', '0'), (4, 'T4', '已删除', '1');"
                    + "INSERT INTO PmtMixAction VALUES (5, 'A5', '加炭黑', '0'), (6, 'A6', '提压砣', '0');"
                    + "INSERT INTO PmtMillAction VALUES (2, '翻胶');"
                    + "INSERT INTO SysCode VALUES ('PlanState', '1', '运行'), ('Other', '2', '别的');";
                // SQLite runs every statement of the text in this one call.
                command.ExecuteNonQuery();
            }
            // Set only after the file is filled, so the first lookup already finds every seed row.
            UseDatabase(Database);
        }

        /// <summary>
        /// Points both MCDbType variables at connectionString; null deletes them, and the
        /// DataSourceFactory stub then gives no DbHelper. The cache keys are cleared afterwards
        /// because names loaded under the old setting would otherwise be served from CacheFactory.
        /// </summary>
        private static void UseDatabase(string connectionString)
        {
            Environment.SetEnvironmentVariable("ZENROLOR_DB_Localhost", connectionString);
            Environment.SetEnvironmentVariable("ZENROLOR_DB_Conn_TmpData", connectionString);
            foreach (string key in CacheKeys)
                CacheFactory.Instance.ClearByKey(key);
        }

        /// <summary>A step number no earlier call has used, below 1 so that no reorder takes place.</summary>
        private static string NewStep()
        {
            // Example: the first call gives "-2", the next "-3"; the values only fall, so no two
            // calls share a step.
            return (--step).ToString();
        }

        /// <summary>Finds the function by its Name among the plug-in's types and runs it, as the runtime does.</summary>
        private static object Run(string name, string equipBrand, object[] buff, params string[] parameters)
        {
            // Execute takes parameters first and buff second, while Run takes the parameters last
            // so they can be listed as params; with none given, the function gets an empty array.
            return FindMath(name).Execute(parameters, buff, equipBrand);
        }

        private static IMath FindMath(string name)
        {
            // Single throws unless exactly one function carries the name, so a misspelled or
            // duplicated Name fails the test at once.
            return AllMath().Single(m => m.Name == name);
        }

        private static List<IMath> AllMath()
        {
            // Creates a new instance of every concrete IMath type on each call, so two Run calls
            // never share an instance; the caching the tests expect across calls cannot rest on
            // instance fields.
            return Plugin.GetTypes().Where(t => typeof(IMath).IsAssignableFrom(t) && !t.IsAbstract)
                .Select(t => (IMath)Activator.CreateInstance(t)).ToList();
        }

        private static short[] Int32Words(int value, bool siemens)
        {
            // Example: 65539 is 0x00010003, so high is 1 and low is 3; Siemens order gives {1, 3}
            // and any other brand {3, 1}, the orders that DataProcessor.ToSiemensInt32 and ToInt32
            // read back.
            short high = (short)(value >> 16), low = (short)value;
            return siemens ? new[] { high, low } : new[] { low, high };
        }

        private static short[] FloatWords(float value, bool siemens = true)
        {
            // The float's IEEE 754 bits are split like an Int32, in Siemens order unless told
            // otherwise.
            return Int32Words(BitConverter.SingleToInt32Bits(value), siemens);
        }

        private static short[] Text(string text, int length = 22)
        {
            // Unused words stay 0, which ends the text when DataProcessor.ToString reads it; the
            // text must be no longer than length, or the loop runs past the array.
            short[] words = new short[length];
            for (int i = 0; i < text.Length; i++)
                words[i] = (short)text[i];
            return words;
        }

        /// <summary>One row of boxed words: numbers and word arrays in order, padded with 0 to the row length.</summary>
        private static object[] Row(int length, params object[] parts)
        {
            List<object> words = new List<object>();
            foreach (object part in parts)
                words.AddRange(part is short[] ? ((short[])part).Cast<object>() : new object[] { Convert.ToInt16(part) });
            // A negative count throws, so the parts may not exceed length words. Example: Row(2,
            // 2) gives {2, 0}, and Row(1, 2) gives {2}.
            words.AddRange(Enumerable.Repeat((object)(short)0, length - words.Count));
            return words.ToArray();
        }

        private static object[] Rows(params object[][] rows)
        {
            // Joins the rows into the one flat buffer the functions receive.
            return rows.SelectMany(r => r).ToArray();
        }

        private static short[] Weights(bool siemens, params float[] values)
        {
            // Two words per float in the given order; false puts the low word first.
            return values.SelectMany(v => FloatWords(v, siemens)).ToArray();
        }

        private static object[] WeightInfoRow(string material, float setWeight)
        {
            // 22 text words and five floats of two words each make 32 words, padded to 40; only
            // the material and the set weight vary.
            return Row(40, Text(material), FloatWords(setWeight), FloatWords(0.5f), FloatWords(0.25f), FloatWords(12.25f), FloatWords(-0.25f));
        }

        private static object[] MixStep(int term, int time, float temp, int action, bool siemens = true)
        {
            // Adds up to exactly 24 words: the term, the action and each float take two words, and
            // time, 300, 30 and 50 take one each; siemens sets the word order of every two-word
            // value.
            return Row(24, Int32Words(term, siemens), time, 300, FloatWords(temp, siemens), FloatWords(160, siemens), FloatWords(500, siemens),
                FloatWords(900, siemens), 30, 50, Int32Words(action, siemens), FloatWords(8, siemens), FloatWords(40, siemens), FloatWords(3, siemens), FloatWords(200, siemens));
        }

        private static string[] Column(DataTable table, string column)
        {
            // Convert.ToString turns DBNull into an empty string, so missing values compare as "".
            return table.Rows.Cast<DataRow>().Select(r => Convert.ToString(r[column])).ToArray();
        }

        [Fact]
        public void MixStepList_DecodesStepsWithNamesAndLeavesOutStepsWithoutAction()
        {
            // Each 15-word row is a two-word term, four single words, a two-word action and seven
            // single words; the second row has action 0 and is expected to be left out.
            object[] buff = Rows(
                Row(15, Int32Words(3, true), 10, 120, 500, 30, Int32Words(5, true), 8, 40, 3, 200, 160, 300, 900),
                Row(15, Int32Words(3, true), 20, 130, 600, 40, Int32Words(0, true), 9, 50, 4, 210, 170, 310, 910));

            DataTable table = (DataTable)Run("Feeding_MixStepList", "Siemens", buff, NewStep());

            DataRow row = Assert.Single(table.Rows.Cast<DataRow>());
            // The row is expected to start with 1, then the term with its name from PmtMixTerm,
            // and further on the action with its name from PmtMixAction.
            Assert.Equal(new object[] { 1, 3, "温度到", 10, 120, 500, 30, 5, "加炭黑", 8, 40, 3, 200, 160, 300, 900 }, row.ItemArray);
        }

        [Fact]
        public void PlcPlanList_DecodesPlansWithStateNamesAndLeavesOutEmptyPlans()
        {
            // Rows of 72 words: texts of 22, 22 and 12 words, six numbers, then zero padding; the
            // all-zero middle row stands for an empty plan.
            object[] buff = Rows(
                Row(72, Text("P001"), Text("胶料A"), Text("V1", 12), 1, 10, 4, 5, 0, 2),
                Row(72),
                Row(72, Text("P003"), Text("胶料C"), Text("V3", 12), 2, 20, 0, 1, 0, 3));

            // The parameter here is "Mix", not a step number.
            DataTable table = (DataTable)Run("Feeding_PlcPlanList", "Siemens", buff, "Mix");

            Assert.Equal(new object[] { "P001", "胶料A", "V1", 1, 10, 4, 5, "运行", 2 }, table.Rows[0].ItemArray);
            Assert.Equal(new object[] { "P003", "胶料C", "V3", 2, 20, 0, 1, "", 3 }, table.Rows[1].ItemArray);
            Assert.Equal(2, table.Rows.Count);
            // 216 words make three whole rows; one word fewer is expected to give no rows at all.
            Assert.Equal(0, ((DataTable)Run("Feeding_PlcPlanList", "Siemens", buff.Take(215).ToArray(), "Mix")).Rows.Count);
        }

        [Fact]
        public void WeightDataTable_DecodesRowsWithWeightsAsText()
        {
            // One 40-word row: a single word, the material text and five floats.
            object[] buff = Row(40, 1, Text("炭黑"), FloatWords(12.5f), FloatWords(0.5f), FloatWords(0.25f), FloatWords(12.25f), FloatWords(-0.25f));

            DataTable table = (DataTable)Run("Feeding_WeightDataTable", "Siemens", buff, NewStep());

            // The five weights are expected as text with three decimals, and the first two columns
            // are expected to be empty.
            Assert.Equal(new object[] { DBNull.Value, DBNull.Value, "炭黑", "12.500", "0.500", "0.250", "12.250", "-0.250" }, Assert.Single(table.Rows.Cast<DataRow>()).ItemArray);
        }

        [Fact]
        public void MillActionName_GivesTheMillActionShowName()
        {
            Assert.Equal("翻胶", Run("Feeding_MillActionName", "Siemens", Row(1, 2)));
            // Row(2, 2) is the buffer {2, 0}: with two words instead of one, the text "NULL" is
            // expected rather than the name.
            Assert.Equal("NULL", Run("Feeding_MillActionName", "Siemens", Row(2, 2)));
        }

        [Fact]
        public void MixActionName_GivesTheMixActionShowName()
        {
            Assert.Equal("提压砣", Run("Feeding_MixActionName", "Siemens", Row(1, 6)));
            // An empty buffer is also expected to give "NULL".
            Assert.Equal("NULL", Run("Feeding_MixActionName", "Siemens", new object[0]));
        }

        [Theory]
        [InlineData("Siemens", true)]
        [InlineData("SIEMENS", true)]
        [InlineData("Omron", false)]
        public void MixStepDataTable_DecodesStepsInTheBrandsWordOrder(string brand, bool siemens)
        {
            // Example: 65539 read in the wrong order becomes 0x00030001, which is 196609, and no
            // such term exists, so a wrong word order would lose "能量到". The "SIEMENS" case expects
            // the brand to match regardless of case.
            DataTable table = (DataTable)Run("Feeding_MixStepDataTable", brand, MixStep(65539, 10, 123.5f, 6, siemens), NewStep());

            Assert.Equal(new object[] { "能量到", 10, 300f, "123.500", "160.000", "500.000", "900.000", 30, 50, "提压砣", "8.000", "40.000", "3.000", "200.000" },
                Assert.Single(table.Rows.Cast<DataRow>()).ItemArray);
        }

        [Fact]
        public void WeightInfo_DecodesMaterialWeights()
        {
            object[] buff = Rows(WeightInfoRow("炭黑", 12.5f), WeightInfoRow("油", 3f));

            DataTable table = (DataTable)Run("Feeding_WeightInfo", "Siemens", buff, NewStep());

            Assert.Equal(new object[] { "炭黑", 12.5f, 0.5f, 0.25f, 12.25f, -0.25f }, table.Rows[0].ItemArray);
            Assert.Equal(new[] { "炭黑", "油" }, Column(table, "MaterialName"));
        }

        [Fact]
        public void WeightInfoList_GivesTheSerializedTableOfAKnownEquipment()
        {
            // XmlSerializer refuses a DataTable without a TableName, so the table is given one.
            DataTable sent = new DataTable("WeightInfo");
            sent.Columns.Add("MaterialName", typeof(string));
            sent.Columns.Add("SetWeight", typeof(float));
            sent.Rows.Add("炭黑", 12.5f);
            StringWriter xml = new StringWriter();
            new XmlSerializer(typeof(DataTable)).Serialize(xml, sent);
            // The parameter names an equipment in the Factory stub; this entry stays registered
            // for the rest of the run.
            Factory.Instance.AllEquips["Weigher"] = new BaseEquip();

            DataTable table = (DataTable)Run("Feeding_WeightInfoList", "Siemens", new object[] { xml.ToString() }, "Weigher");

            Assert.Equal(new object[] { "炭黑", 12.5f }, Assert.Single(table.Rows.Cast<DataRow>()).ItemArray);
            // An unknown equipment and an empty buffer are each expected to give an empty table
            // rather than an error.
            Assert.Equal(0, ((DataTable)Run("Feeding_WeightInfoList", "Siemens", new object[] { xml.ToString() }, "NoSuchEquip")).Rows.Count);
            Assert.Equal(0, ((DataTable)Run("Feeding_WeightInfoList", "Siemens", new object[0], "Weigher")).Rows.Count);
        }

        [Fact]
        public void WeightList_KeepsTheRowsWhoseActCodeIsOne()
        {
            // Omron order puts the weights' low word first. Only the rows whose first word is 1
            // are expected to be kept.
            object[] buff = Rows(
                Row(40, 1, 2, Text("炭黑"), Weights(false, 12.5f, 0.5f, 0.25f, 12.25f, -0.25f), 1, 3),
                Row(40, 0, 1, Text("空")),
                Row(40, 1, 3, Text("油"), Weights(false, 3f, 0.1f, 0.1f, 2.5f, -0.5f), 2, 4));

            DataTable table = (DataTable)Run("Feeding_WeightList", "Omron", buff, NewStep());

            Assert.Equal(new object[] { 1, 1, DBNull.Value, 2, "炭黑", 12.5f, 0.5f, 0.25f, 12.25f, -0.25f, 1, 3 }, table.Rows[0].ItemArray);
            Assert.Equal(new[] { "1", "3" }, Column(table, "WeightID"));
        }

        [Fact]
        public void Captions_HoldEachFunctionsHelpTextAndName()
        {
            List<IMath> functions = AllMath();

            // Adding or removing an IMath type in the plug-in changes this count.
            Assert.Equal(9, functions.Count);
            foreach (IMath function in functions)
            {
                // Split(string) splits on the whole newline sequence; every Caption needs at least
                // three lines for these checks.
                string[] lines = function.Caption.Split(Environment.NewLine);
                Assert.Matches(@"^\t.*\p{IsCJKUnifiedIdeographs}", lines[0]);
                Assert.Equal("示例：", lines[1]);
                Assert.StartsWith("    " + function.Name, lines[2]);
            }
        }

        [Fact]
        public void Lookups_GiveCodesAndShowNamesOrEmptyWhenUnknown()
        {
            MixStepList mix = new MixStepList();
            PlcPlanList plan = new PlcPlanList();

            // Term 4 is flagged '1' in the seed rows, 99 has no row, and state 2 exists only under
            // the code type 'Other', so each of these is expected to give an empty name.
            Assert.Equal("T3", mix.GetMixTermCode(3));
            Assert.Equal("温度到", mix.GetMixTermShowName(3));
            Assert.Equal("", mix.GetMixTermShowName(4));
            Assert.Equal("A5", mix.GetMixActionCode(5));
            Assert.Equal("提压砣", mix.GetMixActionShowName(6));
            Assert.Equal("", mix.GetMixActionShowName(99));
            Assert.Equal("运行", plan.GetPlanStateName(1));
            Assert.Equal("", plan.GetPlanStateName(2));
        }

        [Fact]
        public void NoDatabaseConfigured_GivesNoNamesUntilItIs()
        {
            try
            {
                UseDatabase(null);
                // With no connection string set, every name is expected to be empty, not "NULL".
                Assert.Equal("", Run("Feeding_MixActionName", "Siemens", Row(1, 6)));
                Assert.Equal("", Run("Feeding_MillActionName", "Siemens", Row(1, 2)));
                Assert.Equal("", new MixStepList().GetMixTermShowName(3));
                Assert.Equal("", new MixStepList().GetMixActionShowName(6));
                Assert.Equal("", new PlcPlanList().GetPlanStateName(1));
                Assert.Equal(new[] { "" }, Column((DataTable)Run("Feeding_MixStepDataTable", "Siemens", MixStep(3, 1, 0, 5), NewStep()), "TermShowName"));
                IMath weights = FindMath("Feeding_WeightDataTable");
                // GetMixActionShowName is not part of IMath, so reflection reaches it on the
                // weight function's own type.
                MethodInfo actionShowName = weights.GetType().GetMethod("GetMixActionShowName");
                Assert.Equal("", actionShowName.Invoke(weights, new object[] { 5 }));

                // The database comes back: the names are loaded then, not left empty.
                Environment.SetEnvironmentVariable("ZENROLOR_DB_Localhost", Database);
                // Only the variables are set again here, and no cache is cleared, so the names
                // below can appear only if the empty results above were not kept.
                Environment.SetEnvironmentVariable("ZENROLOR_DB_Conn_TmpData", Database);
                Assert.Equal("加炭黑", actionShowName.Invoke(weights, new object[] { 5 }));
                Assert.Equal("温度到", new MixStepList().GetMixTermShowName(3));
                Assert.Equal("运行", new PlcPlanList().GetPlanStateName(1));
                Assert.Equal("提压砣", Run("Feeding_MixActionName", "Siemens", Row(1, 6)));
                Assert.Equal("翻胶", Run("Feeding_MillActionName", "Siemens", Row(1, 2)));
            }
            finally
            {
                // Runs even when an assertion fails, because the rest of the class needs the
                // seeded database and cleared caches.
                UseDatabase(Database);
            }
        }

        [Fact]
        public void Step_IsReadFromThePlcByDataName()
        {
            // The stub's Read splits "Mixer.WeightStep" at the first '.' into equipment and data
            // name and returns the stored words; -901 and -902 are steps below 1 that no other
            // call uses.
            Factory.Instance.AllEquips["Mixer"] = new BaseEquip();
            Factory.Instance.AllEquips["Mixer"].Data["WeightStep"] = new[] { -901 };
            Run("Feeding_WeightInfo", "Siemens", WeightInfoRow("炭黑", 1f), "Mixer.WeightStep");
            Factory.Instance.AllEquips["Mixer"].Data["WeightStep"] = new[] { -902 };

            // The new step read from the PLC is expected to decode the new buffer.
            DataTable table = (DataTable)Run("Feeding_WeightInfo", "Siemens", WeightInfoRow("油", 2f), "Mixer.WeightStep");
            Assert.Equal(new[] { "油" }, Column(table, "MaterialName"));

            // When the data name cannot be read, the table is expected to stay that of the last
            // decoded step, not the new buffer.
            table = (DataTable)Run("Feeding_WeightInfo", "Siemens", WeightInfoRow("硫磺", 3f), "Mixer.NoSuchData");
            Assert.Equal(new[] { "油" }, Column(table, "MaterialName"));
        }

        [Theory]
        [InlineData("Feeding_MixStepList", 15)]
        [InlineData("Feeding_WeightDataTable", 40)]
        [InlineData("Feeding_WeightInfo", 40)]
        [InlineData("Feeding_WeightList", 40)]
        public void Step_ReadFromThePlc_LogsAFailureOnlyWhenTheReadFails(string name, int rowLength)
        {
            Factory.Instance.AllEquips["Plc"] = new BaseEquip();
            // A fresh step, so the successful read gives a value no other call has used.
            Factory.Instance.AllEquips["Plc"].Data["Step"] = new[] { int.Parse(NewStep()) };
            TextWriter error = Console.Error;
            StringWriter log = new StringWriter();
            // The LoggingService stub writes to Console.Error, so redirecting it captures what the
            // functions log.
            Console.SetError(log);
            try
            {
                Run(name, "Siemens", Row(rowLength), "Plc.Step");
                Run(name, "Siemens", Row(rowLength), "Plc.NoSuchStep");
            }
            finally
            {
                // Restored in finally, so a failure here does not leave later output going to the
                // StringWriter.
                Console.SetError(error);
            }
            // A failed read is expected to be logged with its data name in brackets, and a
            // successful one not at all.
            Assert.DoesNotContain("[Plc.Step]", log.ToString());
            Assert.Contains("[Plc.NoSuchStep]", log.ToString());
        }

        [Theory]
        [InlineData("Feeding_MixStepList", 15)]
        [InlineData("Feeding_WeightDataTable", 40)]
        [InlineData("Feeding_MixStepDataTable", 24)]
        [InlineData("Feeding_WeightInfo", 40)]
        [InlineData("Feeding_WeightList", 40)]
        public void StepTables_RefuseABufferThatIsNotWholeRows(string name, int rowLength)
        {
            string refusedStep = NewStep();
            // One word more than a row means the buffer is not whole rows; it is expected to give
            // a table with neither rows nor columns.
            DataTable partial = (DataTable)Run(name, "Siemens", Row(rowLength + 1, 1), refusedStep);
            // A refused step is not kept as decoded: a whole buffer at that step is decoded next.
            DataTable whole = (DataTable)Run(name, "Siemens", Row(rowLength, Enumerable.Repeat((short)1, rowLength).ToArray()), refusedStep);
            // An empty buffer at a new step is expected to give the same empty table.
            DataTable empty = (DataTable)Run(name, "Siemens", new object[0], NewStep());

            Assert.Equal(0, partial.Rows.Count + partial.Columns.Count);
            Assert.Equal(1, whole.Rows.Count);
            Assert.Equal(0, empty.Rows.Count + empty.Columns.Count);
        }

        [Theory]
        [InlineData("Feeding_MixStepList")]
        [InlineData("Feeding_MixStepDataTable")]
        [InlineData("Feeding_PlcPlanList")]
        [InlineData("Feeding_WeightInfoList")]
        public void Functions_WithoutParameters_GiveAnEmptyTable(string name)
        {
            // Run passes no parameters here, so each function gets an empty parameters array.
            DataTable table = (DataTable)Run(name, "Siemens", Row(216, 1));

            Assert.Equal(0, table.Rows.Count);
        }

        [Fact]
        public void SameStepOrBuffer_GivesTheCachedTable()
        {
            string sameStep = NewStep();
            // The same step with a different material: the second call is expected to return the
            // table of the first.
            Run("Feeding_WeightList", "Siemens", Row(40, 1, 1, Text("炭黑")), sameStep);
            DataTable table = (DataTable)Run("Feeding_WeightList", "Siemens", Row(40, 1, 1, Text("油")), sameStep);
            Assert.Equal(new[] { "炭黑" }, Column(table, "MaterialName"));

            object[] plans = Row(216, Text("P001"));
            string tableName = ((DataTable)Run("Feeding_PlcPlanList", "Siemens", plans, "Mill")).TableName;
            // ToArray makes a separate array with equal contents, and the same TableName is
            // expected, so buffers are compared by value; different contents are expected to give
            // a new name.
            Assert.Equal(tableName, ((DataTable)Run("Feeding_PlcPlanList", "Siemens", plans.ToArray(), "Mill")).TableName);
            Assert.NotEqual(tableName, ((DataTable)Run("Feeding_PlcPlanList", "Siemens", Row(216, Text("P002")), "Mill")).TableName);
        }

        [Fact]
        public void CurrentStep_TakesTheLiveRows()
        {
            object[] weights = Rows(Row(40, 1, Text("A")), Row(40, 1, Text("B")), Row(40, 1, Text("C")), Row(40, 1, Text("Live")));
            // Four 40-word rows at step "2": the last, live row is expected to take position 2 in
            // place of B and not to be kept at the end.
            DataTable weightTable = (DataTable)Run("Feeding_WeightDataTable", "Siemens", weights, "2");
            Assert.Equal(new[] { "A", "Live", "C" }, Column(weightTable, "MaterialName"));
            // At the last step the live row already stands in its place: no row is lost.
            weightTable = (DataTable)Run("Feeding_WeightDataTable", "Siemens", weights, "4");
            Assert.Equal(new[] { "A", "B", "C", "Live" }, Column(weightTable, "MaterialName"));

            object[] steps = Rows(MixStep(3, 1, 0, 5), MixStep(3, 2, 0, 5), MixStep(3, 3, 0, 5), MixStep(3, 4, 0, 5), MixStep(3, 5, 0, 5));
            // Five mix steps with times 1 to 5; at step "1" the MixTime column is expected as 4,
            // 5, 3, and at the last step all five are expected in order.
            DataTable stepTable = (DataTable)Run("Feeding_MixStepDataTable", "Siemens", steps, "1");
            Assert.Equal(new[] { "4", "5", "3" }, Column(stepTable, "MixTime"));
            stepTable = (DataTable)Run("Feeding_MixStepDataTable", "Siemens", steps, "5");
            Assert.Equal(new[] { "1", "2", "3", "4", "5" }, Column(stepTable, "MixTime"));
        }
    }
}
