/*
 * Nests a private readiness flag and a callback delegate that receives the container and a
 * processing context.
 */
using System.Threading;

internal sealed partial class CngInteropContainer
{
    private struct ReadyState
    {
        public bool IsReady;
    }

    private delegate void ContextCallback(CngInteropContainer container, ProcessingContext context);
}
