using Carbon.Attributes;
using Carbon.Core;
using Carbon.Simulation;
using Carbon.Simulation.Data;
using Xunit;

namespace Carbon.Simulation.Tests
{
    public class CoreDataTests
    {
        // The database keys entries by id and resolves each reference to the entry it names; an id
        // that names nothing stays unresolved, so the project's tag count skips it.
        [Fact]
        public void LoadedTagReferencesResolveToTheirEntry()
        {
            const string json = @"[
                { ""type"": ""Tag"", ""id"": 7, ""name"": ""armoured"", ""StringValue"": ""Armoured"" },
                { ""type"": ""TagCollectionAttributes"", ""id"": 8, ""Tags"": [ 7, 7, 999 ] }
            ]";
            var database = new AttributeDatabase("test", typeof(Tag).Assembly);
            database.LoadJson(json);

            Tag tag = database.GetObject<Tag>(new Suid(7));
            TagCollectionAttributes collection = database.GetAll<TagCollectionAttributes>()[0];

            Assert.Equal("armoured", tag.StringValue);
            Assert.Same(tag, collection.Tags[0].Value);
            Assert.Equal(2, TagValidatorHelper.CountOccurrences(collection.Tags, tag));
        }

        // Data validation rejects a tag loaded without its [RequiredString] value.
        [Fact]
        public void ValidationRejectsTagWithoutStringValue()
        {
            var database = new AttributeDatabase("test", typeof(Tag).Assembly);
            database.LoadJson(@"[ { ""type"": ""Tag"", ""id"": 3, ""name"": ""unnamed"" } ]");

            var failures = new ValidationService().Validate(database);

            ValidationResult failure = Assert.Single(failures);
            Assert.Same(database.GetObject(new Suid(3)), failure.Object);
            Assert.Contains("StringValue", failure.Message);
        }
    }
}
