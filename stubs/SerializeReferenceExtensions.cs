// Stand-in for SerializeReferenceExtensions: an attribute for Unity's inspector only.
namespace MackySoft.SerializeReferenceExtensions
{
    public class SubclassSelectorAttribute : Attribute
    {
    }
}
