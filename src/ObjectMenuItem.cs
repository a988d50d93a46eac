/// <summary>
/// Holds a menu entry's kind, id and display name; two entries are equal only when all three fields
/// match.
/// </summary>
public class ObjectMenuItem : System.IEquatable<ObjectMenuItem>
{
    public enum Type
    {
        Folder,
        Object,
        Opening
    }

    public Type type;
    public string id;
    public string name;

    public ObjectMenuItem(Type _type, string _id, string _name = "")
    {
        type = _type;
        id = _id;
        // An omitted or empty name falls back to the id, so (Object, "a") displays "a".
        if (_name == "")
        {
            name = _id;
        }
        else
        {
            name = _name;
        }
    }
    public bool Equals(ObjectMenuItem other)
    {
        return id == other.id && name == other.name && type == other.type;

    }
}
