// Stands in for the absent engine: the base of every game data entry, and the hook run after loading.
namespace Carbon.Attributes
{
    public class ObjectBase
    {
        public static readonly ObjectBase None = null;

        public Suid ID { get; set; }

        public Suid Id => ID;

        public Suid Suid => ID;

        public Suid UniqueID => ID;

        public string Name { get; set; }

        public string EditorDisplayName => Name ?? GetType().Name;

        public T RefParse<T>() where T : class => this as T;

        // Frees what a runtime-made entry holds; the stand-in's entries hold nothing.
        public void Release()
        {
        }
        // A data entry enters checksums by its id.
        public int GetChecksum() => (int)ID.ToUInt32();
        public string AssetPath => Name;

        // Tells an editor that a property changed; no editor watches here.
        protected void OnPropertyChanged(string propertyName)
        {
        }

        protected void SetField<T>(ref T field, T value)
        {
            field = value;
        }

        protected void Modify<T>(ref T field, T value) => SetField(ref field, value);
        // Set once an entry's references are resolved after loading; the stand-in's loader leaves entries editable.
        public bool IsHydrated { get; protected set; }

        protected void SetValueChanged(string propertyName) => OnPropertyChanged(propertyName);

        // A copy of the entry that keeps its id and shares what its fields reference.
        public ObjectBase Clone() => (ObjectBase)MemberwiseClone();

        // The entry itself or the entry held (at any depth) in one of its fields that has the
        // given id; null when none has it.
        public object GetMemberValueByIndex(Suid id) => Utilities.FindMember(this, id, 0);

        // Whether the entry is, or holds in its fields, the entry with the given id.
        public bool ContainsObject(Suid id) => GetMemberValueByIndex(id) != null;
    }

    public interface IPostProcessed
    {
        void OnLoad(IAttributeDatabase attributeDB);
    }
}
