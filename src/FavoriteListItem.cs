/*
 * Holds one favorites entry for display: its text, its icon address and its Favorites node.
 */
using System;

namespace RenraFen
{
    public class FavoriteListItem
    {
        public string text { get; set; }
        public Uri icon { get; set; }

        public Favorites.FavoriteItems node { get; set; }
        public FavoriteListItem(string _text,string _icon,Favorites.FavoriteItems _node)
        {
            this.text = _text;
            // _icon must be an absolute URI string, because the Uri(string) constructor throws
            // UriFormatException on relative or malformed input.
            this.icon = new Uri(_icon);
            this.node = _node;


        }
    }
}
