/*
 * Holds one row of the ContentPage list: its title, its position and a flag for its font weight.
 */
namespace RenraFen
{
    public class ListItem
    {

        public string item { get; set; }
        public int index { get; set; }
        public bool fontWeight { get; set; }
        public ListItem( string _item,int _index,bool _fontWeight = false)
        {
            this.item = _item;
            // ContentPage sets this to the row's position in the list, counting from 0.
            this.index = _index;
            this.fontWeight = _fontWeight;
        }
    }
}
