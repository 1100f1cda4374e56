/*
 * Enumerations naming resource, product and version kinds; the first member of each is its zero
 * default.
 */
namespace Domino
{
    public enum ResourceType 
    { 
        Parent, 
        Hasp, 
        Server, 
        Host, 
        Database 
    }

    public enum ProductType
    {
       Other, Domino8Product, Domino77Product
    }

    public enum VersionType { Unknown, Release, Draft, Project }
}
