// Plain stand-in for the host (GH_IO), written from GlassHopper's calls: the key-value archive of Write/Read.
namespace GH_IO.Serialization
{
    public interface GH_IWriter
    {
        void SetString(string itemName, string itemValue);
    }

    public interface GH_IReader
    {
        /// <summary>The value, or null when the item is missing.</summary>
        string GetString(string itemName);
        bool TryGetString(string itemName, ref string value);
    }

    /// <summary>An archive node: pass it to Write, then to Read.</summary>
    public class GH_Chunk : GH_IWriter, GH_IReader
    {
        private readonly Dictionary<string, string> _items = new();

        public GH_Chunk(string name) { Name = name; }

        public string Name { get; }

        public void SetString(string itemName, string itemValue) => _items[itemName] = itemValue;
        public string GetString(string itemName) => _items.TryGetValue(itemName, out var v) ? v : null;

        public bool TryGetString(string itemName, ref string value)
        {
            if (!_items.TryGetValue(itemName, out var v)) return false;
            value = v;
            return true;
        }
    }
}
