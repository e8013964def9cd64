using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace DictionaryManager
{
    /// <summary>
    /// One level of a dictionary's table of contents. An item with child items has a sub page
    /// and an empty url; a leaf has no page and a url relative to the dictionary, e.g.
    /// "?phrase=house".
    /// </summary>
    public sealed class TOCPage
    {
        private readonly List<XElement> items;
        private readonly List<TOCPage> pages;

        internal TOCPage(XElement element)
        {
            items = element == null ? new List<XElement>() : element.Elements("item").ToList();
            pages = items.Select(i => i.Elements("item").Any() ? new TOCPage(i) : null).ToList();
        }

        public uint size() { return (uint)items.Count; }
        public string title(uint index) { return (string)items[(int)index].Attribute("title") ?? ""; }
        public string url(uint index) { return pages[(int)index] != null ? "" : (string)items[(int)index].Attribute("url") ?? ""; }
        public TOCPage page(uint index) { return pages[(int)index]; }
    }
}
