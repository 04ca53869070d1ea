/*
 * Tests the data layer's schema model and its driver listing. The first two tests build a task
 * schema from the inline Schemata XML, through SchemaFactory or the ScrumTableV1Schema
 * constructor, and check how its names, types, allowed values and properties come out. The third
 * puts a non-driver assembly and a non-assembly file into a Drivers subfolder and checks that only
 * the three real drivers are listed while the current directory points elsewhere.
 */
using System;
using System.IO;
using System.Linq;
using ScrumTable.Common.Collections;
using ScrumTable.DL.Data;
using ScrumTable.DL.Data.Schema;
using ScrumTable.DL.Data.Schema.ScrumTableV1;
using ScrumTable.DL.Data.Schema.Serialization;
using Xunit;

namespace ScrumTable.Tests.Data
{
    [Collection("Working folder")]
    public class DataCoreTests
    {
        /// <summary>
        /// RemainingWork and Risk carry mapped names, State lists its allowed values and default,
        /// Risk is an integer field of length at most 3, and StrictWorkflow is a schema property.
        /// </summary>
        private const string Schemata =
            @"<Schemata Name='Agile' Version='1.0' Driver='Test'>
                <Schema Name='Task' MappedName='Microsoft.Task'>
                  <Schema Name='RemainingWork' MappedName='Microsoft.RemainingWork' DisplayName='Remaining Work' />
                  <Schema Name='State' DefaultValue='Active'><AllowedValue>Active</AllowedValue><AllowedValue>Closed</AllowedValue></Schema>
                  <Schema Name='Risk' MappedName='Custom.Risk' DataType='Integer' MaxLength='3' />
                  <Property Name='StrictWorkflow' Value='true' />
                </Schema>
              </Schemata>";

        [Fact]
        public void SchemataXmlGivesTheSchemaWithItsMappedNames()
        {
            ScrumTableV1Schema schema = SchemaFactory.CreateSchema(SchemataRoot.Deserialize(Schemata));
            TaskSchema task = schema.TaskSchema;

            Assert.Equal("Agile", schema.Name);
            Assert.Equal("Microsoft.Task", task.SchemaMappedName);
            Assert.Equal("Microsoft.RemainingWork", task.RemainingWork.SchemaMappedName);
            Assert.Equal("Remaining Work", task.RemainingWork.SchemaDisplayName);
            Assert.Equal("Task.RemainingWork", task.RemainingWork.SchemaFullName);
            // RemainingWork declares no DataType in the XML, yet its type is double.
            Assert.Equal(typeof(double), task.RemainingWork.SchemaType);
            // StoryPoints is absent from the XML and keeps its own name as its mapped name.
            Assert.Equal("StoryPoints", schema.UserStorySchema.StoryPoints.SchemaMappedName);
            Assert.Equal(new object[] { "Active", "Closed" }, task.State.SchemaAllowedValues);
            Assert.Equal("Active", task.State.SchemaDefaultValue);
            // The stored 'true' of StrictWorkflow reads as the bool true, and a missing property
            // gives back the default, here 3.
            Assert.True(task.TryGetProperty("StrictWorkflow", false));
            Assert.Equal(3, task.TryGetProperty("Missing", 3));
        }

        [Fact]
        public void SchemaRulesFindFieldsByEitherNameAndTellCustomAndReferenceFields()
        {
            TaskSchema task = new ScrumTableV1Schema(SchemataRoot.Deserialize(Schemata)).TaskSchema;

            // With true, the indexer looks a field up by its mapped name; without it, by its
            // schema name, and both give the same object.
            SchemaBase risk = task["Custom.Risk", true];
            Assert.Same(risk, task["Risk"]);
            Assert.True(risk.IsCustomSchema);
            Assert.Equal(typeof(int), risk.SchemaType);
            Assert.Equal(3, risk.SchemaMaxLength);
            Assert.False(task.RemainingWork.IsCustomSchema);
            Assert.True(task.ContainsSchema("Microsoft.RemainingWork", true));
            // Without the flag only schema names match, so the mapped name is not found.
            Assert.False(task.ContainsSchema("Microsoft.RemainingWork"));
            Assert.Throws<ArgumentException>(() => task["Unknown"]);
            Assert.Equal(new[] { task.MemberId }, task.SchemaReferences.ToArray());
            Assert.Equal(typeof(ValueChain<string>), task.MemberId.SchemaType);
            // A schema converts implicitly to its schema name.
            string name = task.RemainingWork;
            Assert.Equal("RemainingWork", name);
        }

        [Fact]
        public void ListingTheDriversSkipsFilesThatAreNoDriverAndIgnoresTheWorkingFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string drivers = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Drivers", "Other");
            Directory.CreateDirectory(folder);
            Directory.CreateDirectory(drivers);
            File.Copy(typeof(ValueChain<>).Assembly.Location, Path.Combine(drivers, "Helper.dll"));
            File.WriteAllText(Path.Combine(drivers, "Broken.dll"), "no assembly");
            string current = Directory.GetCurrentDirectory();
            try
            {
                // An empty temp folder as the current directory shows that the listing follows the
                // base directory, not the working folder.
                Directory.SetCurrentDirectory(folder);
                Assert.Equal(new[] { "Excel workbook", "ScrumTable - Local XML data storage assembly.", "Team Foundation Server" },
                    DataConnectionFactory.AvailableDataAssemblies.Select(driver => driver.Description).OrderBy(name => name));
            }
            finally
            {
                Directory.SetCurrentDirectory(current);
                Directory.Delete(folder, true);
                Directory.Delete(drivers, true);
            }
        }
    }
}
