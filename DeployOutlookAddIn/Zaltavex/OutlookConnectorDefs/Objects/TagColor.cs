/*
 * Plain holder of three strings; the parameterless constructor sets Id, Name and Color to empty
 * strings instead of null.
 */
namespace Zaltavex.OutlookConnectorDefs.Objects
{
    public class TagColor
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Color { get; set; }

        public TagColor() : this(string.Empty, string.Empty, string.Empty)
        {
        }

        public TagColor(string id, string name, string color)
        {
            Id = id;
            Name = name;
            Color = color;
        }
    }
}
