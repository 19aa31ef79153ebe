// Stands in for the Archimedes.Patterns.Extensions namespace: the game imports it but calls none of its
// extension methods, so it only needs to exist.
namespace Archimedes.Patterns.Extensions
{
    static class Extensions { }
}
