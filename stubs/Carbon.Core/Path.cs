// Stands in for the absent engine: a file path tagged with the file system it belongs to.
namespace Carbon.Core
{
    public readonly struct Path<TPathSystem>
    {
        public Path(TPathSystem system, string value)
        {
            Value = value;
        }

        public string Value { get; }

        public Path<TPathSystem> Combine(string relative) => new Path<TPathSystem>(default, System.IO.Path.Combine(Value ?? string.Empty, relative));

        public Path<TPathSystem> Combine(Path<TPathSystem> relative) => Combine(relative.Value);

        public override string ToString() => Value ?? string.Empty;
    }
}
