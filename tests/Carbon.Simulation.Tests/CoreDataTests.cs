using Carbon.Attributes;
using Carbon.Core;
using Carbon.Simulation.Data;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    public class CoreDataTests
    {
        // The database keys entries by id and resolves each reference to the entry it names (an id
        // that names nothing stays unresolved, so the project's tag count skips it); data
        // validation rejects the tag loaded without its [RequiredString] value.
        [Fact]
        public void LoadedReferencesResolveAndValidationRejectsTagWithoutString()
        {
            const string json = @"[
                { ""type"": ""Tag"", ""id"": 7, ""name"": ""armoured"", ""StringValue"": ""Armoured"" },
                { ""type"": ""Tag"", ""id"": 9, ""name"": ""unnamed"" },
                { ""type"": ""TagCollectionAttributes"", ""id"": 8, ""Tags"": [ 7, 7, 999 ] }
            ]";
            var database = new AttributeDatabase("test", typeof(Tag).Assembly);
            database.LoadJson(json);

            Tag tag = database.GetObject<Tag>(new Suid(7));
            TagCollectionAttributes collection = database.GetAll<TagCollectionAttributes>()[0];
            Assert.Equal("armoured", tag.StringValue);
            Assert.Same(tag, collection.Tags[0].Value);
            Assert.Equal(2, TagValidatorHelper.CountOccurrences(collection.Tags, tag));

            ValidationResult failure = Assert.Single(new ValidationService().Validate(database));
            Assert.Same(database.GetObject(new Suid(9)), failure.Object);
            Assert.Contains("StringValue", failure.Message);
        }

        // A faction's own telemetry string for a tag is kept when an all-factions entry for the
        // same tag follows it; other factions get the all-factions string.
        [Fact]
        public void TelemetryStringOfAFactionIsNotReplacedByALaterAllFactionsEntry()
        {
            var tags = new TagsAttributes { ID = new Suid(1) };
            var faction = new FactionAttributes { ID = new Suid(2) };
            var telemetry = new TagsTelemetryKvpAttributes();
            telemetry.TagsKvps.Add(new TelemetryTagKvp { StructureTagsAttr = tags.CreateEntityReference(), SpecialFactionAttr = faction.CreateEntityReference(), TelemetryString = "faction" });
            telemetry.TagsKvps.Add(new TelemetryTagKvp { StructureTagsAttr = tags.CreateEntityReference(), SpecialFactionAttr = new Reference<FactionAttributes>(), TelemetryString = "all" });

            Assert.Equal("faction", telemetry.GetTelemetryString(faction.ID, tags.ID));
            Assert.Equal("all", telemetry.GetTelemetryString(new Suid(3), tags.ID));
        }

        // A composite blueprint validator whose slot names no entry fails that slot and labels
        // it as unnamed.
        [Fact]
        public void CompositeValidatorLabelsAnUnresolvedSlotAsUnnamed()
        {
            const string json = @"[
                { ""type"": ""EBPCompositeContextValidator"", ""id"": 5, ""ValidatorsArray"": [ 999 ] },
                { ""type"": ""EntityBlueprint"", ""id"": 6, ""name"": ""unit"", ""ElementsArray"": [] }
            ]";
            var database = new AttributeDatabase("test", typeof(Tag).Assembly);
            database.LoadJson(json);
            var errors = new System.Text.StringBuilder();

            Assert.False(database.GetObject<EBPCompositeContextValidator>(new Suid(5)).Validate(database.GetObject<EntityBlueprint>(new Suid(6)), errors));
            Assert.Equal("(Source : Unnamed Validator)\n", errors.ToString());
        }
    }
}
