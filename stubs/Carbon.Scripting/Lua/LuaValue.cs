// Stands in for the absent engine: one Lua value seen from C#.
using MoonSharp.Interpreter;

namespace Carbon.Scripting.Lua
{
    public enum LuaValueType
    {
        Nil,
        Boolean,
        Number,
        String,
        Table,
        Function,
        UserData,
        Other
    }

    public sealed class LuaValue
    {
        internal LuaValue(DynValue value)
        {
            Value = value ?? DynValue.Nil;
        }

        internal DynValue Value { get; }

        public LuaValueType ValueType
        {
            get
            {
                switch (Value.Type)
                {
                    case DataType.Nil:
                    case DataType.Void:
                        return LuaValueType.Nil;
                    case DataType.Boolean:
                        return LuaValueType.Boolean;
                    case DataType.Number:
                        return LuaValueType.Number;
                    case DataType.String:
                        return LuaValueType.String;
                    case DataType.Table:
                        return LuaValueType.Table;
                    case DataType.Function:
                    case DataType.ClrFunction:
                        return LuaValueType.Function;
                    case DataType.UserData:
                        return LuaValueType.UserData;
                    default:
                        return LuaValueType.Other;
                }
            }
        }

        public T CastValue<T>()
        {
            return (T)LuaInterop.ToClr(Value, typeof(T));
        }

        // Calls the value as a function in protected mode: a Lua error is printed, not thrown.
        // Returns the first result as text, or null.
        public string CallSafe(object[] arguments)
        {
            if (Value.Type != DataType.Function)
            {
                return null;
            }
            var state = LuaState.Of(Value.Function.OwnerScript);
            try
            {
                var result = state.Wrap(Value.Function).Invoke(arguments);
                return result is string || result is double ? LuaInterop.ToLua(result).CastToString() : null;
            }
            catch (LuaInterpreterException e)
            {
                state.Print(e.Message);
                return null;
            }
        }
    }
}
