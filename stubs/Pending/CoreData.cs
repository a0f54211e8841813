// temporary; replaced by the collections part at merge
namespace Carbon.Core.Collections
{
    public class Collection<T> : System.Collections.Generic.List<T>
    {
    }
}
