// Stand-in for the xCAD host framework's attributes (Xarial.XCad.Base.Attributes); the framework that loads
// the add-in is not available here. The host reads them to title and decorate the add-in and its panes.
namespace Xarial.XCad.Base.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TitleAttribute(string title) : Attribute
    {
        public string Title { get; } = title;
    }

    /// <summary>Names the static property of <see cref="ResourceType"/> that returns the icon.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class IconAttribute(Type resourceType, string resourceName) : Attribute
    {
        public Type ResourceType { get; } = resourceType;
        public string ResourceName { get; } = resourceName;
    }
}
