/*
 * Declares an internal generic class with only a parameterless constructor.
 */
using System.Xml.XPath;

namespace ZendeTia.Tools {
    internal class TypeHolder<T> {
        public TypeHolder() {
        }
    }
}
