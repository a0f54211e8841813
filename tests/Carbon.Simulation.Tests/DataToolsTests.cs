using System.Collections.Generic;
using System.Linq;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Simulation.Data;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    public class DataToolsTests
    {
        private static List<ValidationResult> Validate(string json)
        {
            var database = new AttributeDatabase("test", typeof(EntityBlueprint).Assembly);
            database.LoadJson(json);
            var service = new ValidationService();
            SimulationValidation.RegisterValidators(service);
            return service.Validate(database);
        }

        // The blueprint validator SimulationValidation registers rejects a projectile
        // blueprint without target filters; in this version the filters come through the
        // blueprint's TargetingAttributes element, so a projectile that carries them passes.
        [Fact]
        public void ProjectileBlueprintNeedsTargetFiltersThroughItsTargetingElement()
        {
            const string json = @"[
                { ""type"": ""TargetFilterAttributes"", ""id"": 1 },
                { ""type"": ""TargetingAttributes"", ""id"": 2, ""TargetFilters"": 1 },
                { ""type"": ""ProjectileAttributes"", ""id"": 3 },
                { ""type"": ""ProjectileAttributes"", ""id"": 4 },
                { ""type"": ""EntityBlueprint"", ""id"": 10, ""name"": ""shell"", ""ElementsArray"": [ 3, 2 ] },
                { ""type"": ""EntityBlueprint"", ""id"": 11, ""name"": ""unfiltered"", ""ElementsArray"": [ 4 ] }
            ]";

            List<ValidationResult> blueprintFailures = Validate(json).Where(r => r.Object is EntityBlueprint).ToList();

            ValidationResult failure = Assert.Single(blueprintFailures);
            Assert.Equal("unfiltered", ((EntityBlueprint)failure.Object).Name);
            Assert.Contains("target filter", failure.Message);
        }
    }
}
