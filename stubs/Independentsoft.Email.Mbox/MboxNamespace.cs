// Stand-in for Independentsoft.Email.Mbox (an mbox library), which no registry serves. The
// product's code imports the namespace but calls nothing in it; this type only makes the
// namespace exist.
namespace Independentsoft.Email.Mbox
{
    internal static class MboxNamespace
    {
    }
}
