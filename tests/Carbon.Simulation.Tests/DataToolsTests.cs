/*
 * Checks the simulation's data tools against JSON data: validation through the validators
 * SimulationValidation registers, and CSV export through the exporters SimulationAttributeExport
 * registers. Validate loads JSON into a fresh AttributeDatabase, registers the validators and
 * returns every result. DataCopy writes a copy of the shipped data with one change applied, reads
 * back its game.json and removes the copy. Each test keeps only the results for the types it
 * covers, so results for other objects cannot make it fail.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Pipeline.Attributes;
using Carbon.Simulation.Data;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    public class DataToolsTests
    {
        private static List<ValidationResult> Validate(string json)
        {
            // A new database and service are built on each call, so no test sees another test's
            // data or results.
            var database = new AttributeDatabase("test", typeof(EntityBlueprint).Assembly);
            database.LoadJson(json);
            var service = new ValidationService();
            SimulationValidation.RegisterValidators(service);
            // This returns results for the whole database, and callers filter them by the reported
            // object's type.
            return service.Validate(database);
        }

        // The shipped data as the change leaves it, loaded from a data copy.
        private static string DataCopy(Action<JsonArray> change)
        {
            string folder = SessionSteps.WriteData(change);
            try
            {
                return File.ReadAllText(System.IO.Path.Combine(folder, "game.json"));
            }
            finally
            {
                // This runs after the text is already in memory, and also when the read throws, so
                // no copy is left behind.
                Directory.Delete(folder, true);
            }
        }

        // The tags and entity activation validators SimulationValidation registers report the
        // scout's tags listing a tag twice and the shrine's activation allowing 0 activations.
        [Fact]
        public void ValidationReportsARepeatedTagAndZeroMaximumActivations()
        {
            string json = DataCopy(data =>
            {
                // This appends an ID the scout's BaseTags already lists, which gives the repeated
                // tag.
                data.First(e => (string)e["name"] == "Scout tags")["BaseTags"].AsArray().Add(5301);
                JsonNode activation = data.First(e => (string)e["name"] == "Shrine activation");
                activation["UseMaximumActivations"] = true;
                activation["MaximumActivations"] = 0;
            });

            // Only these two types are kept, so results for any other object in the shipped data
            // are ignored.
            List<ValidationResult> failures = Validate(json).Where(r => r.Object is TagsAttributes || r.Object is EntityActivationAttributes).ToList();

            // The names are sorted, so the order of the results doesn't matter. Exactly two names
            // means each object is reported once.
            Assert.Equal(new[] { "Scout tags", "Shrine activation" }, failures.Select(r => ((ObjectBase)r.Object).Name).OrderBy(n => n));
        }

        // The exporters SimulationAttributeExport registers write the shipped shapes' radii.
        [Fact]
        public void ExportWritesTheShapeAttributes()
        {
            var database = new AttributeDatabase("test", typeof(EntityBlueprint).Assembly);
            // DataCopy gets no change here.
            database.LoadJson(DataCopy(null));
            var service = new AttributeCSVExporterService();
            SimulationAttributeExport.RegisterExporters(service);

            string table = service.Export(database)[typeof(ShapeAttributes)];

            // Empty entries are dropped, so a trailing newline adds nothing. That leaves the
            // header, then one radius per shipped shape: 0.5, 0 and 0.
            Assert.Equal(new[] { "Radius", "0.5", "0", "0" }, table.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
        }

        // The blueprint validator SimulationValidation registers rejects a projectile
        // blueprint without target filters; in this version the filters come through the
        // blueprint's TargetingAttributes element, so a projectile that carries them passes.
        [Fact]
        public void ProjectileBlueprintNeedsTargetFiltersThroughItsTargetingElement()
        {
            // "shell" refers to projectile 3 and to targeting 2, which points at filter 1.
            // "unfiltered" refers only to projectile 4.
            const string json = @"[
                { ""type"": ""TargetFilterAttributes"", ""id"": 1 },
                { ""type"": ""TargetingAttributes"", ""id"": 2, ""TargetFilters"": 1 },
                { ""type"": ""ProjectileAttributes"", ""id"": 3 },
                { ""type"": ""ProjectileAttributes"", ""id"": 4 },
                { ""type"": ""EntityBlueprint"", ""id"": 10, ""name"": ""shell"", ""ElementsArray"": [ 3, 2 ] },
                { ""type"": ""EntityBlueprint"", ""id"": 11, ""name"": ""unfiltered"", ""ElementsArray"": [ 4 ] }
            ]";

            List<ValidationResult> blueprintFailures = Validate(json).Where(r => r.Object is EntityBlueprint).ToList();

            // Exactly one blueprint fails, so "shell" passes.
            ValidationResult failure = Assert.Single(blueprintFailures);
            Assert.Equal("unfiltered", ((EntityBlueprint)failure.Object).Name);
            Assert.Contains("target filter", failure.Message);
        }
    }
}
