// Stands in for the absent engine: CSV export of game data through registered exporters.
using System;
using System.Collections.Generic;
using System.Text;
using Carbon.Attributes;

namespace Carbon.Core.Pipeline.Attributes
{
    public interface IEditableAttributeDatabase : IAttributeDatabase
    {
    }

    public interface IAttributeCSVEntry
    {
        string GetCSVHeader();

        string ToCSVString();
    }

    public interface IAttributeCSVEntry<T> : IAttributeCSVEntry
    {
    }

    public abstract class AttributeCSVExporterBase
    {
        public abstract Type TargetType { get; }

        public virtual void Initialize(IEditableAttributeDatabase db)
        {
        }

        public abstract IAttributeCSVEntry GetEntryOf(AttributeCSVExporterService service, object obj);
    }

    public abstract class AttributeCSVExporterBase<T> : AttributeCSVExporterBase where T : class
    {
        public override Type TargetType => typeof(T);

        public abstract IAttributeCSVEntry<T> GetCSVEntry(AttributeCSVExporterService service, T obj);

        public override IAttributeCSVEntry GetEntryOf(AttributeCSVExporterService service, object obj) => GetCSVEntry(service, (T)obj);
    }

    public class AttributeCSVExporterService
    {
        private readonly Dictionary<Type, AttributeCSVExporterBase> mExporters = new Dictionary<Type, AttributeCSVExporterBase>();

        public void RegisterOrReplaceCSVExporter<T, TExporter>()
            where T : class
            where TExporter : AttributeCSVExporterBase<T>, new()
        {
            mExporters[typeof(T)] = new TExporter();
        }

        public TExporter GetAttributeCSVExporter<TExporter>() where TExporter : AttributeCSVExporterBase
        {
            foreach (AttributeCSVExporterBase exporter in mExporters.Values)
            {
                if (exporter is TExporter typed)
                {
                    return typed;
                }
            }

            return null;
        }

        // One CSV text per registered data type: the header of the first entry, then one line per entry.
        public Dictionary<Type, string> Export(IEditableAttributeDatabase db)
        {
            var tables = new Dictionary<Type, string>();
            foreach (KeyValuePair<Type, AttributeCSVExporterBase> pair in mExporters)
            {
                pair.Value.Initialize(db);
                var text = new StringBuilder();
                foreach (object obj in db.GetAll<object>())
                {
                    if (!pair.Key.IsInstanceOfType(obj))
                    {
                        continue;
                    }

                    IAttributeCSVEntry entry = pair.Value.GetEntryOf(this, obj);
                    if (text.Length == 0)
                    {
                        text.AppendLine(entry.GetCSVHeader());
                    }

                    text.AppendLine(entry.ToCSVString());
                }

                tables[pair.Key] = text.ToString();
            }

            return tables;
        }
    }
}
