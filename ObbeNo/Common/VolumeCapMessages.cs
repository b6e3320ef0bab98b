namespace ObbeNo.Common;

/// <summary>
/// The texts shown about a licence's volume cap; the figures come formatted (for example "10 GB").
/// </summary>
public static class VolumeCapMessages
{
    public static string VolumeCapProgressMessage(string capSize, string usedSize)
        => $"{usedSize} of the {capSize} volume cap used.";

    public static (string CapAllocatedMessage, string ContactTechnicalSupportMessage) VolumeCapExceededMessage(string capScope, string remainingCapScope)
        => ($"The documents to migrate ({capScope}) exceed what remains of the volume cap ({remainingCapScope}).",
            "Please contact technical support to raise the volume cap.");
}
