/*
 * Loads a small attribute set from JSON, registers the simulation's CSV exporters on an exporter
 * service, and exports one text table per attribute type. Lines splits a table into its header and
 * data rows. Each cell is then found by its header name, so the test does not depend on column
 * positions.
 */
using System;
using System.Collections.Generic;
using Carbon.Attributes;
using Carbon.Core.Pipeline.Attributes;
using Carbon.Simulation.Data;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    public class CsvExportTests
    {
        /// <summary>
        /// Empty entries are dropped, so a trailing newline does not produce an extra empty row.
        /// </summary>
        private static string[] Lines(Dictionary<Type, string> tables, Type type)
        {
            return tables[type].Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
        }

        // The exporters SimulationAttributeExport registers turn loaded data into rows: a mover's
        // speed, an armor's type by its name, and a unit's weapons with one damage-modifier column
        // group per armor type (in name order, an armor type the weapon has no modifier against
        // left unchanged) and columns for unused secondary weapons, so every row is as wide as
        // the header.
        [Fact]
        public void RegisteredExportersWriteMoverArmorAndWeaponRows()
        {
            // Ids 1000 and 1001 are the two armor types. The armor points at Heavy. The weapon has
            // a damage modifier against Heavy only. The primary weapon reaches the weapon through
            // the cannon blueprint's elements.
            const string json = @"[
                { ""type"": ""ArmorTypeAttributes"", ""id"": 1000, ""ArmorName"": ""Light"" },
                { ""type"": ""ArmorTypeAttributes"", ""id"": 1001, ""ArmorName"": ""Heavy"" },
                { ""type"": ""ArmorAttributes"", ""id"": 1002, ""ArmorType"": 1001, ""ArmorAmount"": 2.5 },
                { ""type"": ""MoverAttributes"", ""id"": 1003, ""MaximumSpeed"": 4.5 },
                { ""type"": ""WeaponAttributes"", ""id"": 1004, ""Amount"": 12, ""Operator"": ""Damage"", ""MaxRange"": 8,
                  ""Frequency"": 3, ""ShotsPerBurst"": 2,
                  ""DamageModifier"": [ { ""ArmorType"": 1001, ""DamageModifier"": 1.5, ""DamageOperator"": ""Multiply"" } ] },
                { ""type"": ""EntityBlueprint"", ""id"": 1005, ""name"": ""cannon"", ""ElementsArray"": [ 1004 ] },
                { ""type"": ""WeaponEntityArrayAttributes"", ""id"": 1006, ""PrimaryWeapon"": { ""Blueprint"": 1005 } }
            ]";
            var database = new AttributeDatabase("test", typeof(EntityBlueprint).Assembly);
            database.LoadJson(json);
            var service = new AttributeCSVExporterService();
            // The service only writes the tables once these exporters are registered on it.
            SimulationAttributeExport.RegisterExporters(service);

            Dictionary<Type, string> tables = service.Export(database);

            Assert.Equal(new[] { "MaximumSpeed", "4.5" }, Lines(tables, typeof(MoverAttributes)));
            // The armor's type is written as the name Heavy, not as its id 1001.
            Assert.Equal(new[] { "ArmorType, ArmorAmount", "Heavy, 2.5" }, Lines(tables, typeof(ArmorAttributes)));

            string[] weapons = Lines(tables, typeof(WeaponEntityArrayAttributes));
            // Cells are separated by a comma and a space, so the header and row split the same
            // way.
            string[] header = weapons[0].Split(", ");
            string[] row = weapons[1].Split(", ");
            Assert.Equal(header.Length, row.Length);
            Assert.Equal("1", row[Array.IndexOf(header, "WeaponCount")]);
            Assert.Equal("12", row[Array.IndexOf(header, "PrimaryWeapon Amount")]);
            Assert.Equal("Damage", row[Array.IndexOf(header, "PrimaryWeapon Operator")]);
            Assert.Equal("8", row[Array.IndexOf(header, "PrimaryWeapon MaxRange")]);
            Assert.Equal("2", row[Array.IndexOf(header, "PrimaryWeapon ShotsPerBurst")]);
            // Each armor type takes two columns, a modifier and then its operator. Heavy sorts
            // before Light by name, so Light's group starts at heavy + 2.
            int heavy = Array.IndexOf(header, "PrimaryWeapon Heavy DamageModifier");
            Assert.Equal(heavy + 2, Array.IndexOf(header, "PrimaryWeapon Light DamageModifier"));
            // Heavy shows the loaded 1.5 Multiply. Light shows 0 Add, the values that leave damage
            // unchanged.
            Assert.Equal(new[] { "1.5", "Multiply", "0", "Add" }, row[heavy..(heavy + 4)]);
            // The unused secondary weapon columns are still filled, with 0.
            Assert.Equal("0", row[Array.IndexOf(header, "SecondaryWeapon2 Heavy DamageModifier")]);
        }
    }
}
