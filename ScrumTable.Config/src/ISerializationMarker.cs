/*
 * Lets a config class hold a ConfigSerializer typed to itself.
 */
namespace ScrumTable.Config
{
    /// <summary>
    /// The self-referencing constraint requires T to implement this interface and have a
    /// parameterless constructor.
    /// </summary>
    public interface ISerializationMarker<T> where T : class, ISerializationMarker<T>, new()
    {
        ConfigSerializer<T> Serializer { get; set; }
    }
}
