/*
 * Combines Drive I/O, a working-stream factory and the Word, Excel and PowerPoint rewriters into
 * one object that rewrites Google links in an OOXML file held in Drive. The first constructor
 * builds the production pieces from a service factory and configuration and passes them to the
 * second constructor, which rejects any null and stores them. RewriteLinks is the public entry
 * point and hands its arguments to Rewrite unchanged.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using NLog;

namespace MelveVia.Migrate.Migration.Google.LinkParser.Ooxml;

/// <summary>
/// Orchestrates rewriting Google URLs inside an OOXML binary stored in Google Drive, using the Drive
/// download/upload, a working stream, and the Word, Excel, and PowerPoint rewriters.
/// </summary>
public sealed partial class OoxmlBinaryRewriter
{
    private static readonly Logger logger = LogManager.GetLogger(nameof(OoxmlBinaryRewriter));
    private readonly IOoxmlDriveIo driveIo;
    private readonly IOoxmlWorkingStreamFactory streamFactory;
    private readonly OoxmlExcelRewriter excelRewriter;
    private readonly OoxmlPowerPointRewriter powerPointRewriter;
    private readonly OoxmlWordRewriter wordRewriter;

    /// <summary>
    /// Arguments are evaluated left to right, so CreateDriveIo's checks run before any rewriter is
    /// built; all three rewriters share the same scanner and provider instances.
    /// </summary>
    public OoxmlBinaryRewriter(GoogleServiceFactory serviceFactory, bool supportsTeamDrives, ILinkUrlScanner scanner, ILinkMappingProvider provider, Core.Configuration configuration)
        : this(CreateDriveIo(serviceFactory, supportsTeamDrives, configuration, scanner, provider), new OoxmlWorkingStreamFactory(configuration), new OoxmlWordRewriter(scanner, provider), new OoxmlExcelRewriter(scanner, provider), new OoxmlPowerPointRewriter(scanner, provider))
    {
    }

    public OoxmlBinaryRewriter(IOoxmlDriveIo driveIo, IOoxmlWorkingStreamFactory streamFactory, OoxmlWordRewriter wordRewriter, OoxmlExcelRewriter excelRewriter, OoxmlPowerPointRewriter powerPointRewriter)
    {
        ThrowIf.Argument.IsNull(driveIo);
        ThrowIf.Argument.IsNull(streamFactory);
        ThrowIf.Argument.IsNull(wordRewriter);
        ThrowIf.Argument.IsNull(excelRewriter);
        ThrowIf.Argument.IsNull(powerPointRewriter);
        this.driveIo = driveIo;
        this.streamFactory = streamFactory;
        this.wordRewriter = wordRewriter;
        this.excelRewriter = excelRewriter;
        this.powerPointRewriter = powerPointRewriter;
    }

    /// <summary>
    /// Also null-checks scanner and provider, so when either is null the convenience constructor
    /// throws here, in its first argument.
    /// </summary>
    private static GoogleDriveOoxmlIo CreateDriveIo(GoogleServiceFactory serviceFactory, bool supportsTeamDrives, Core.Configuration configuration, ILinkUrlScanner scanner, ILinkMappingProvider provider)
    {
        ThrowIf.Argument.IsNull(serviceFactory);
        ThrowIf.Argument.IsNull(configuration);
        ThrowIf.Argument.IsNull(scanner);
        ThrowIf.Argument.IsNull(provider);

        return new GoogleDriveOoxmlIo(serviceFactory, supportsTeamDrives, configuration);
    }

    /// <summary>
    /// fileSize is nullable and is forwarded as given.
    /// </summary>
    public LinkUpdateResult RewriteLinks(string fileId, string mimeType, string serviceEmail, long? fileSize)
    {
        return Rewrite(fileId, mimeType, serviceEmail, fileSize);
    }
}
