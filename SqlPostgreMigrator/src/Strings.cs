/// <summary>
/// Hidden-string stand-in for the migrator's string table, whose resource is not in the
/// repository. It decodes nothing: each member returns its own name (the source switch is
/// "SourceSwitch").
/// </summary>
internal static class Strings
{
    internal static string LoggerName() => nameof(LoggerName);

    internal static string MissingArguments() => nameof(MissingArguments);

    internal static string SourceSwitch() => nameof(SourceSwitch);

    internal static string TargetSwitch() => nameof(TargetSwitch);

    internal static string MissingSource() => nameof(MissingSource);

    internal static string MissingTarget() => nameof(MissingTarget);
}
