// Stands in for the absent engine: loads game data from JSON into ObjectBase entries keyed by id,
// resolves their references and runs their post-load hooks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Carbon.Core.Collections;
using LitJson;

namespace Carbon.Attributes
{
    // JSON form: an array of objects, each with "type" (the class name), "id", "name" and its
    // properties. A property's key is its name or its [JsonElement] name; [JsonIgnore] members are
    // skipped; a Reference<T> is the target's id; an inline object may carry its own "type".
    public class AttributeDatabase : Carbon.Core.Pipeline.Attributes.IEditableAttributeDatabase
    {
        private const string kTypeKey = "type";
        private const BindingFlags kMembers = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private readonly SortedDictionary<Suid, ObjectBase> mEntries = new SortedDictionary<Suid, ObjectBase>();
        private readonly List<object> mUnkeyed = new List<object>();
        private readonly List<IReference> mReferences = new List<IReference>();
        private readonly Dictionary<string, object> mSettings = new Dictionary<string, object>();
        private readonly Dictionary<string, Type> mTypes = new Dictionary<string, Type>();

        public AttributeDatabase(string name, params Assembly[] dataAssemblies)
        {
            Name = name;
            foreach (Assembly assembly in dataAssemblies)
            {
                foreach (Type type in assembly.GetTypes())
                {
                    if (!type.IsAbstract && !type.IsGenericTypeDefinition)
                    {
                        mTypes.TryAdd(type.Name, type);
                        mTypes.TryAdd(type.FullName, type);
                    }
                }
            }
        }

        public string Name { get; }

        public List<AttributeIDWithName> AttributeIDsWithNames =>
            mEntries.Values.Where(e => e.Name != null)
                .Select(e => new AttributeIDWithName { Key = e.Name, Value = e.ID.Value }).ToList();

        public IEnumerable<ObjectBase> Entries => mEntries.Values;

        public void SetAttribute(string name, object value)
        {
            mSettings[name] = value;
        }

        // Loads every entry of the JSON text, then resolves references and runs the post-load hooks.
        public void LoadJson(string json)
        {
            JsonData root = JsonMapper.ToObject(json);
            var loaded = new List<object>();
            for (int i = 0; i < root.Count; ++i)
            {
                JsonData entry = root[i];
                if (!TryGetType((string)entry[kTypeKey], out Type type))
                {
                    throw new MalformedAttributeException($"[{i}]", (string)entry[kTypeKey], "Unknown type.");
                }

                object value = Read(entry, type);
                if (value is ObjectBase objectBase)
                {
                    mEntries.Add(objectBase.ID, objectBase);
                }
                else
                {
                    mUnkeyed.Add(value);
                }

                loaded.Add(value);
            }

            foreach (IReference reference in mReferences)
            {
                mEntries.TryGetValue(reference.EntryId, out ObjectBase target);
                reference.Resolve(target);
            }

            mReferences.Clear();
            foreach (IPostProcessed postProcessed in loaded.OfType<IPostProcessed>())
            {
                postProcessed.OnLoad(this);
            }
        }

        public T GetEntry<T>(T fallback) where T : class
        {
            return mEntries.Values.OfType<T>().Concat(mUnkeyed.OfType<T>()).FirstOrDefault() ?? fallback;
        }

        public ObjectBase GetObject(Suid id)
        {
            mEntries.TryGetValue(id, out ObjectBase entry);
            return entry;
        }

        public T GetObject<T>(Suid id) where T : ObjectBase => GetObject(id) as T;

        public T GetObject<T>(string name) where T : ObjectBase => mEntries.Values.OfType<T>().FirstOrDefault(e => e.Name == name);

        public Collection<T> GetAll<T>(bool includeDerived = true) where T : class
        {
            var all = new Collection<T>();
            foreach (object entry in mEntries.Values.Concat(mUnkeyed))
            {
                if (entry is T typed && (includeDerived || entry.GetType() == typeof(T)))
                {
                    all.Add(typed);
                }
            }

            return all;
        }

        public IEnumerable<T> GetObjectsWhere<T>(Func<T, bool> predicate) where T : class
        {
            return GetAll<T>().Where(predicate);
        }

        public T GetAttribute<T>(string name)
        {
            return mSettings.TryGetValue(name, out object value) ? (T)value : default;
        }

        public ObjectBase ResolveReference(Suid id, bool throwIfMissing)
        {
            ObjectBase entry = GetObject(id);
            if (entry == null && throwIfMissing)
            {
                throw new KeyNotFoundException($"No entry with id {id} in {Name}.");
            }

            return entry;
        }

        public ObjectBase FindObjectByName(string name)
        {
            return mEntries.Values.FirstOrDefault(e => e.Name == name);
        }

        // A handle is an entry or a reference to one.
        public T ResolveAtrributeHandle<T>(object handle, bool throwIfMissing) where T : class
        {
            object target = handle is IReference reference ? ResolveReference(reference.EntryId, throwIfMissing) : handle;
            return target as T;
        }

        // Every entry is loaded and resolved up front, so no chain is left to load.
        public void ForceAttributeChain<T>()
        {
        }

        public bool TryGetType(string typeName, out Type type)
        {
            if (typeName != null && mTypes.TryGetValue(typeName, out type))
            {
                return true;
            }

            type = typeName == null ? null : Type.GetType(typeName);
            return type != null;
        }

        private object Read(JsonData data, Type type)
        {
            if (data == null)
            {
                return null;
            }

            Type nullable = Nullable.GetUnderlyingType(type);
            if (nullable != null)
            {
                type = nullable;
            }

            if (type == typeof(string))
            {
                return data.IsString ? (string)data : data.ToString();
            }

            if (type == typeof(bool))
            {
                return (bool)data;
            }

            if (type.IsEnum)
            {
                return data.IsString ? Enum.Parse(type, (string)data) : Enum.ToObject(type, Number(data));
            }

            if (type.IsPrimitive || type == typeof(decimal))
            {
                return Convert.ChangeType(data.IsDouble ? (object)(double)data : Number(data), type);
            }

            if (type == typeof(Suid))
            {
                return new Suid((uint)Number(data));
            }

            if (typeof(IReference).IsAssignableFrom(type))
            {
                var reference = (IReference)Activator.CreateInstance(type, new Suid((uint)Number(data)));
                mReferences.Add(reference);
                return reference;
            }

            // An entry named by its id where a field holds the entry itself (a spawn payload's
            // blueprint, say): the entry must come before the one that names it.
            if (typeof(ObjectBase).IsAssignableFrom(type) && (data.IsInt || data.IsLong))
            {
                if (!mEntries.TryGetValue(new Suid((uint)Number(data)), out ObjectBase entry) || !type.IsInstanceOfType(entry))
                {
                    throw new MalformedAttributeException(type.Name, type.Name, $"No earlier {type.Name} has the id {Number(data)}.");
                }
                return entry;
            }

            if (data.IsArray)
            {
                return ReadList(data, type);
            }

            if (data.IsDouble || data.IsInt || data.IsLong)
            {
                return FromNumber(data, type);
            }

            if (data.IsObject)
            {
                if (((IDictionary)data).Contains(kTypeKey) && TryGetType((string)data[kTypeKey], out Type concrete))
                {
                    type = concrete;
                }

                return ReadObject(data, type);
            }

            throw new MalformedAttributeException(type.Name, type.Name, $"Cannot read '{data.ToJson()}'.");
        }

        private static long Number(JsonData data)
        {
            return data.IsLong ? (long)data : data.IsInt ? (int)data : (long)(double)data;
        }

        // A number for a non-primitive type (a fixed-point scalar, say) goes through the type's own
        // conversion operator from double or long.
        private static object FromNumber(JsonData data, Type type)
        {
            foreach (MethodInfo op in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
            {
                if ((op.Name == "op_Explicit" || op.Name == "op_Implicit") && op.ReturnType == type)
                {
                    Type from = op.GetParameters()[0].ParameterType;
                    if (from == typeof(double))
                    {
                        return op.Invoke(null, new object[] { data.IsDouble ? (double)data : Number(data) });
                    }

                    if (from == typeof(long) && !data.IsDouble)
                    {
                        return op.Invoke(null, new object[] { Number(data) });
                    }
                }
            }

            throw new MalformedAttributeException(type.Name, type.Name, "A number cannot be read into this type.");
        }

        private object ReadList(JsonData data, Type type)
        {
            // The element type comes from the list's IEnumerable<T>, which a keyed or derived
            // collection inherits from its base class.
            Type enumerable = type.IsArray ? null : type.GetInterfaces().Append(type).FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            Type element = type.IsArray ? type.GetElementType() : enumerable?.GetGenericArguments()[0] ?? typeof(object);
            var items = Array.CreateInstance(element, data.Count);
            for (int i = 0; i < data.Count; ++i)
            {
                items.SetValue(Read(data[i], element), i);
            }

            if (type.IsArray)
            {
                return items;
            }

            object list = Activator.CreateInstance(type);
            MethodInfo add = type.GetMethod("Add", new[] { element });
            foreach (object item in items)
            {
                add.Invoke(list, new[] { item });
            }

            return list;
        }

        private object ReadObject(JsonData data, Type type)
        {
            object target = type.GetConstructor(kMembers, Type.EmptyTypes) != null
                ? Activator.CreateInstance(type, true)
                : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            var keys = (IDictionary)data;
            for (Type level = type; level != null && level != typeof(object); level = level.BaseType)
            {
                foreach (MemberInfo member in level.GetMembers(kMembers | BindingFlags.DeclaredOnly))
                {
                    var ignore = member.GetCustomAttribute<JsonIgnoreAttribute>();
                    if (ignore != null && (ignore.When & JsonIgnoreWhen.Reading) != 0)
                    {
                        continue;
                    }

                    string key = member.GetCustomAttribute<JsonElementAttribute>()?.Name ?? member.Name;
                    if (key == "ID")
                    {
                        key = keys.Contains("id") ? "id" : key;
                    }
                    else if (key == "Name" && member.DeclaringType == typeof(ObjectBase))
                    {
                        key = keys.Contains("name") ? "name" : key;
                    }

                    if (!keys.Contains(key))
                    {
                        continue;
                    }

                    if (member is PropertyInfo property && property.GetIndexParameters().Length == 0)
                    {
                        MethodInfo setter = property.GetSetMethod(true);
                        if (setter != null)
                        {
                            setter.Invoke(target, new[] { Read(data[key], property.PropertyType) });
                        }
                    }
                    else if (member is FieldInfo field && !field.IsStatic && !field.Name.Contains('<') && (field.IsPublic || keys.Contains(key)))
                    {
                        field.SetValue(target, Read(data[key], field.FieldType));
                    }
                }
            }

            return target;
        }
    }
}
