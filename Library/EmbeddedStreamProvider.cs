/*
 * Provides a lazily created host and, when that host is first created, feeds it a stream that
 * StreamDecoder.agi builds from a manifest resource. GetInstance creates the shared ResourceHost
 * once under a lock and wraps it in a new DelegateHost on every call. On the first call only, it
 * hands that wrapper and the stream to dnz through InvokeWithStream. The built stream is cached
 * per thread, so each thread builds its own.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

internal static class EmbeddedStreamProvider
{
    private static readonly byte[] StreamKeyPlaceholder = new byte[128];

    private static ResourceHost s_resourceHost;
    [ThreadStatic]
    private static Stream s_managedStream;

    public static string GetStreamKey() {
        return StringResolver.GetString(1588491228);
    }

    public static Stream GetEmbeddedStream() {
        if (s_managedStream == null) {
            s_managedStream = StreamDecoder.agi(typeof(EmbeddedStreamProvider).Assembly.GetManifestResourceStream("dd3cce2f2cf14df0a872c904fe0d82bf"), StreamKeyPlaceholder, GetStreamKey());
        }
        return s_managedStream;
    }

    internal static void InvokeWithStream(DelegateHost host)
    {
        object[] obj = new object[] { host };
        GetInstance().dnz(GetEmbeddedStream(), "(SRRuUnsrc", obj);
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    public static DelegateHost GetInstance()
    {
        bool load = false;
        if (s_resourceHost is null) {
            s_resourceHost = new ResourceHost();
            load = true;
        }
        DelegateHost host = new DelegateHost(s_resourceHost);
        if (load) {
            // InvokeWithStream calls GetInstance again on this thread. The lock is reentrant and
            // s_resourceHost is already set, so that inner call only wraps the host and does not
            // load a second time.
            InvokeWithStream(host);
        }
        return host;
    }
}
