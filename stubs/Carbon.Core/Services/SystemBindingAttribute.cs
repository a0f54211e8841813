// Stands in for the absent engine: names where the host binds a system; no effect here.
using System;

namespace Carbon.Core.Services
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SystemBindingAttribute : Attribute
    {
        public SystemBindingAttribute(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}
