using Carbon.Attributes;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    public class UnitStatsTests
    {
        // A loadout read from JSON keeps its inventories keyed by resource: the unit stat helper
        // finds the capacity of the loaded resource and zero for a resource the loadout lacks.
        [Fact]
        public void LoadedLoadoutGivesTheCapacityOfEachResource()
        {
            const string json = @"[
                { ""type"": ""InventoryAttributes"", ""id"": 1000, ""name"": ""gold"" },
                { ""type"": ""InventoryAttributes"", ""id"": 1001, ""name"": ""wood"" },
                { ""type"": ""InventoryLoadoutAttributes"", ""id"": 1002, ""Inventories"": [ { ""InventoryID"": 1001, ""Maximum"": 50 } ] },
                { ""type"": ""EntityBlueprint"", ""id"": 1003, ""name"": ""cart"", ""ElementsArray"": [ 1002 ] }
            ]";
            var database = new AttributeDatabase("test", typeof(EntityBlueprint).Assembly);
            database.LoadJson(json);
            EntityBlueprint cart = database.GetObject<EntityBlueprint>("cart");

            Assert.Equal((Real)50, UnitStatHelper.GetInventoryCapacity(cart, database.GetObject<InventoryAttributes>("wood")));
            Assert.Equal(Real.Zero, UnitStatHelper.GetInventoryCapacity(cart, database.GetObject<InventoryAttributes>("gold")));
        }
    }
}
