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
        private readonly Dictionary<Type, AttributeCSVExporterBase> mHelpers = new Dictionary<Type, AttributeCSVExporterBase>();
        private IEditableAttributeDatabase mDatabase;

        public void RegisterOrReplaceCSVExporter<T, TExporter>()
            where T : class
            where TExporter : AttributeCSVExporterBase<T>, new()
        {
            mExporters[typeof(T)] = new TExporter();
        }

        // An exporter that is not registered (one that only serves others, e.g. fixing column order)
        // is made on first request and initialized over the database being exported.
        public TExporter GetAttributeCSVExporter<TExporter>() where TExporter : AttributeCSVExporterBase, new()
        {
            foreach (AttributeCSVExporterBase exporter in mExporters.Values)
            {
                if (exporter is TExporter typed)
                {
                    return typed;
                }
            }

            if (!mHelpers.TryGetValue(typeof(TExporter), out AttributeCSVExporterBase helper))
            {
                helper = new TExporter();
                helper.Initialize(mDatabase);
                mHelpers.Add(typeof(TExporter), helper);
            }

            return (TExporter)helper;
        }

        // One CSV text per registered data type: the header of the first entry, then one line per entry.
        // Every exporter is initialized first, so one exporter's entries may use another's.
        public Dictionary<Type, string> Export(IEditableAttributeDatabase db)
        {
            mDatabase = db;
            mHelpers.Clear();
            foreach (AttributeCSVExporterBase exporter in mExporters.Values)
            {
                exporter.Initialize(db);
            }

            var tables = new Dictionary<Type, string>();
            foreach (KeyValuePair<Type, AttributeCSVExporterBase> pair in mExporters)
            {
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
