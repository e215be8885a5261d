// Stand-in for CSLA .NET 5, written from its callers in 003/004: two files import Csla.Configuration and
// use nothing from it; the namespace has to exist.
namespace Csla.Configuration
{
    public static class CslaConfiguration
    {
    }
}
