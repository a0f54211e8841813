// Stands in for the absent engine: a parsed dotted property path of game data, bound to a context object; the simulation here
// registers no dereference services, so no path is ever bound and the parse only keeps the text.
using System;
using Carbon.Core.Utility;

namespace Carbon.Core
{
    public delegate IDereferenceService DereferenceConverter(Type type);

    public enum SELRENEXContext
    {
        Root,
    }

    public sealed class SELRENEXContextValue
    {
        public object Value;
        public Type Type;
    }

    public sealed class SELRENEXPropertyPath
    {
        private string mPath;
        private SELRENEXContextValue mContext;

        public static SELRENEXPropertyPath Parse(string path, SELRENEXContext context, DereferenceConverter converter)
        {
            return new SELRENEXPropertyPath { mPath = path };
        }

        public void SetContext(SELRENEXContextValue context)
        {
            mContext = context;
        }

        public override string ToString() => mPath;
    }
}
