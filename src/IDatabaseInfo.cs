/*
 * Read-only contract giving a database's scheme name, server Uri, description, segment, profile
 * and Version.
 */
using System;

namespace Domino
{
    public interface IDatabaseInfo
    {
        string SchemeName{ get; }
        Uri Server { get; }
        string Description { get; }
        int Segment { get; }
        string Profile { get; }
        Version Version { get; }
    }
}
