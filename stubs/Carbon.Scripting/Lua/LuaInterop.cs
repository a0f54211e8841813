// Stands in for the absent engine: turns C# values into Lua values and back. Numbers, strings,
// booleans and enums become Lua values; tables and closures keep their wrappers; any other C#
// object travels as userdata and comes back as the same object. A string passed for a type names it;
// an object passed for a type that is made from it (a target from an entity) is made so.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Globalization;
using System.Reflection;
using MoonSharp.Interpreter;

namespace Carbon.Scripting.Lua
{
    internal static class LuaInterop
    {
        static LuaInterop()
        {
            UserData.RegistrationPolicy = MoonSharp.Interpreter.Interop.InteropRegistrationPolicy.Automatic;
        }

        public static DynValue ToLua(object value)
        {
            switch (value)
            {
                case null:
                    return DynValue.Nil;
                case DynValue dynValue:
                    return dynValue;
                case LuaTable table:
                    return DynValue.NewTable(table.Table);
                case LuaClosure closure:
                    return DynValue.NewClosure(closure.Function);
                case LuaValue luaValue:
                    return luaValue.Value;
                case string text:
                    return DynValue.NewString(text);
                case bool flag:
                    return DynValue.NewBoolean(flag);
                case char character:
                    return DynValue.NewString(character.ToString());
                case Enum _:
                case IConvertible _ when value.GetType().IsPrimitive || value is decimal:
                    return DynValue.NewNumber(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                default:
                    return UserData.Create(value);
            }
        }

        public static object ToClr(DynValue value)
        {
            switch (value.Type)
            {
                case DataType.Boolean:
                    return value.Boolean;
                case DataType.Number:
                    return value.Number;
                case DataType.String:
                    return value.String;
                case DataType.Table:
                    return new LuaTable(value.Table);
                case DataType.Function:
                    return LuaState.Of(value.Function.OwnerScript).Wrap(value.Function);
                case DataType.UserData:
                    return value.UserData.Object;
                case DataType.Tuple:
                    return ToClr(value.ToScalar());
                default:
                    return null;
            }
        }

        public static object ToClr(DynValue value, Type type)
        {
            if (type == typeof(LuaValue))
            {
                return new LuaValue(value);
            }
            var clr = ToClr(value);
            if (clr == null)
            {
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            }
            if (type.IsInstanceOfType(clr))
            {
                return clr;
            }
            if (clr is double number)
            {
                if (type.IsEnum)
                {
                    return Enum.ToObject(type, (long)number);
                }
                if (type.IsPrimitive || type == typeof(decimal))
                {
                    return Convert.ChangeType(number, type, CultureInfo.InvariantCulture);
                }
                // A fixed-point or other numeric struct that converts from double.
                var conversion = FindConversion(type, "op_Explicit") ?? FindConversion(type, "op_Implicit");
                if (conversion != null)
                {
                    return conversion.Invoke(null, new object[] { number });
                }
            }
            if (type == typeof(Type) && clr is string typeName)
            {
                // A script names a C# type by its name, as the bindings export the types.
                return FindType(typeName) ?? throw new ScriptRuntimeException($"no type is named {typeName}");
            }
            if (type == typeof(string))
            {
                return value.CastToString();
            }
            // An object passed for a type made from it goes through the type's static Create (an
            // entity passed for a target becomes the target of that entity).
            var create = type.GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(m => m.Name == "Create" && m.ReturnType == type
                && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == clr.GetType());
            if (create != null)
            {
                return create.Invoke(null, new[] { clr });
            }
            throw new ScriptRuntimeException($"cannot pass a Lua {value.Type.ToLuaTypeString()} as {type.Name}");
        }

        // By full name, else by name; the assemblies are searched in the order of their names, so
        // every peer finds the same type.
        private static Type FindType(string name)
        {
            return sTypes.GetOrAdd(name, typeName =>
            {
                var assemblies = AppDomain.CurrentDomain.GetAssemblies().OrderBy(a => a.FullName, StringComparer.Ordinal).ToArray();
                foreach (var byFullName in new[] { true, false })
                {
                    foreach (var assembly in assemblies)
                    {
                        Type[] types;
                        try
                        {
                            types = assembly.GetTypes();
                        }
                        catch (ReflectionTypeLoadException e)
                        {
                            types = e.Types.Where(t => t != null).ToArray();
                        }
                        var found = types.FirstOrDefault(t => t.IsPublic && (byFullName ? t.FullName == typeName : t.Name == typeName));
                        if (found != null)
                        {
                            return found;
                        }
                    }
                }
                return null;
            });
        }

        private static readonly ConcurrentDictionary<string, Type> sTypes = new ConcurrentDictionary<string, Type>();

        private static MethodInfo FindConversion(Type type, string name)
        {
            var method = type.GetMethod(name, BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(double) }, null);
            return method != null && method.ReturnType == type ? method : null;
        }
    }
}
